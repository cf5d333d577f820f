/*
 * Links a UI element to one actor by guid and, while the inn game mode is active, answers actor
 * transform queries for that actor. Populate sets the guid; entering the inn mode subscribes to
 * QueryActorTransform events and leaving it unsubscribes.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.Queries;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Presentation;
using UnityEngine;

namespace Assets.Code.UI
{
    public class InnActorUiBhv : Assets.Code.UI.Elements.UiBaseBhv, IGameModeEnterStart, IGameModeExitStart
    {
        [SerializeField]
        private PartyPresentationBhv m_innPartyPresentation;
        private uint m_actorGuid;

        public uint ActorGuid => m_actorGuid;

        private void AddListeners()
        {
            EventManager.AddListener(new System.Action<QueryActorTransform>(HandleQueryActorTransform), false, 0);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener(new System.Action<QueryActorTransform>(HandleQueryActorTransform));
        }

        private void HandleQueryActorTransform(QueryActorTransform actorTransformQuery)
        {
            // Every subscribed element sees every query, so only the one whose guid matches
            // answers.
            if (m_actorGuid != actorTransformQuery.m_ActorGuid)
            {
                return;
            }

            ActorBhv actorBhv = m_innPartyPresentation.GetActorBhv(m_actorGuid);

            // The query is left unchanged when the party presentation has no behaviour for the
            // actor.
            if (actorBhv != null)
            {
                actorTransformQuery.SetFromActor(actorBhv);
            }
        }

        public void Populate(uint actorGuid)
        {
            m_actorGuid = actorGuid;
        }

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            // Other game modes are ignored, so the listener only exists between an inn enter and
            // an inn exit.
            if (enteringGameMode == GameModeType.INN)
            {
                AddListeners();
            }
        }

        public void OnGameModeExitStart(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.INN)
            {
                RemoveListeners();
            }
        }
    }
}

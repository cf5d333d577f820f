/*
 * Points the FollowTargetBhv base at a named bone on the combat actor that contains a given actor
 * resource. Combat start finds the actor, sets the bone as the target and listens for zoom-in
 * events; a preview load only sets the target; the start of any game-mode exit stops listening.
 * When m_followDuringZoomIn is false, zoom-in events for the tracked actor disable this component
 * on zoom in and enable it again on the matching removal.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Events;
using Assets.Code.Game;
using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
    public class FollowCombatActorBoneBhv : FollowTargetBhv, IOnCombatPresentationStart, IGameModeExitStart, CombatPreview.ICombatPreviewLoaded
    {
        [SerializeField]
        private ResourceActor m_targetActor;
        [SerializeField]
        private string m_bonePath;
        [SerializeField]
        private bool m_followDuringZoomIn = true;

        private bool m_Subscribed;

        private CombatActorBhv m_combatActor;

        private void Subscribe()
        {
            EventManager.AddListener<EventActorZoomIn>(HandleEventActorZoomIn);
            m_Subscribed = true;
        }

        private void Unsubscribe()
        {
            EventManager.RemoveListener<EventActorZoomIn>(HandleEventActorZoomIn);
            m_Subscribed = false;
        }

        private void HandleEventActorZoomIn(EventActorZoomIn evt)
        {
            if (m_followDuringZoomIn)
            {
                return;
            }

            if (evt.Actor == m_combatActor)
            {
                // IsAdd true stops following until an event for the same actor with IsAdd false
                // turns it back on.
                m_Subscribed = !evt.IsAdd;
                enabled = !evt.IsAdd;
            }
        }


        private void TrySetTarget(CombatPresentationBhv combatPresentationBhv, bool assertIfNotFound)
        {
            // Takes the first actor that contains the resource; if none does, m_combatActor keeps
            // whatever it held before.
            foreach (CombatActorBhv actor in combatPresentationBhv.AllActors)
            {
                if (actor.ContainResourceActor(m_targetActor))
                {
                    m_combatActor = actor;
                    break;
                }
            }

            // With assertIfNotFound false (the preview path), a missing actor simply returns. With
            // true, the bone lookup always runs, so the combat-start path expects the actor to be
            // found.
            if (assertIfNotFound == false && m_combatActor == null)
            {
                return;
            }

            Transform bone = m_combatActor.CachedActorBhv.GetAnimationBone(m_bonePath);

            SetTarget(bone);
        }

        public void OnCombatPresentationStart(CombatPresentationBhv combatPresentationBhv)
        {
            TrySetTarget(combatPresentationBhv, true);
            Subscribe();
        }

        public void OnGameModeExitStart(GameModeType exitingGameMode)
        {
            Unsubscribe();
        }

        public void OnLoadCombatPreview(CombatPresentationBhv combatPresentation)
        {
            TrySetTarget(combatPresentation, false);
        }
    }
}

/*
 * Keeps the FollowTargetBhv target on a named bone, hit_head by default, of the actor whose turn
 * it is. When enabled in play mode, it targets the currently selected actor, if there is one, and
 * listens for battle state changes; each change retargets to the event's current actor. Disabling
 * stops listening, and in edit mode enable and disable do nothing.
 */
using Assets.Code.Actor.Queries;
using Assets.Code.Combat.Events;
using Assets.Code.Events;
using Assets.Code.Game;
using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
    [AddComponentMenu("Blue Harbor/Combat/Follow Performer Bone")]
    public class FollowPerformerBoneBhv : FollowTargetBhv
    {
        #region Inspector

        [Header("Performer")]
        [SerializeField]
        private string m_BoneName = "hit_head";

        #endregion //Inspector

        /// <summary>
        /// The last actor guid targeted; it starts at zero, so a request for guid zero before any
        /// other is treated as already targeted.
        /// </summary>
        private uint m_currentActorGuid;

        private void AddListener()
        {

            EventManager.AddListener<EventBattleStateChanged>(Handle_BattleStateChanged);
        }

        private void RemoveListener()
        {
            EventManager.RemoveListener<EventBattleStateChanged>(Handle_BattleStateChanged);
        }

        private void Handle_BattleStateChanged(EventBattleStateChanged evt)
        {
            SetByActorGuid(evt.m_CurrentActorActorGuid);
        }

        private void OnEnable()
        {
            if (Application.isPlaying == false)
            {
                return;
            }

            QuerySelectedActor perfInfo = QuerySelectedActor.Trigger();
            if (perfInfo.SelectedActor != null)
            {
                SetByActorGuid(perfInfo.SelectedActor.m_ActorGuid);
            }

            AddListener();
        }

        private void OnDisable()
        {
            if (Application.isPlaying == false)
            {
                return;
            }

            RemoveListener();
        }

        private void SetByActorGuid(uint actorGuid)
        {
            // Skips the transform query when the actor has not changed, so repeated state events
            // for the same actor do nothing.
            if (m_currentActorGuid == actorGuid)
            {
                return;
            }

            m_currentActorGuid = actorGuid;

            // Finds the bone by actor guid and bone name; whatever transform the query returns
            // becomes the target.
            QueryActorTransform performerQT = QueryActorTransform.Trigger(actorGuid, m_BoneName);
            SetTarget(performerQT.Transform);
        }
    }
}

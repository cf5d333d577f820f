/*
 * Plays a timeline on this actor while, during turn selection, the current actor's selected skill
 * previewed against the hovered actor would reach this actor through its affinity connection.
 * Hover-change events re-evaluate that condition and start or stop the timeline. Skill-finalize
 * events and OnDisable stop it, and m_isAffected ensures only a timeline this component started is
 * cleared.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Combat;
using Assets.Code.Events;
using Assets.Code.Skill.Events;
using Assets.Code.Skill.Queries;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Debugging
{
	/// <summary>
	/// Sample behaviour: A component that automatically animates the timeline only when another actor is targeting its owner.
	/// Useful for testing purposes.
	/// </summary>
	public class DebugTimelineOnSkillSelectionBhv : MonoBehaviour
	{
		#region inspector configured fields
		
		[SerializeField]
		private TimelineAsset m_playOnTarget;

		[SerializeField]
		private DirectorWrapMode m_timelineWrapMode = DirectorWrapMode.Loop;

		#endregion

		#region private and protected members
		
		/// <summary>
		/// Cached in OnEnable before subscribing, because both handlers use it.
		/// </summary>
		private ActorBhv m_actorBhv;
		/// <summary>
		/// True only between ApplyEffect and ClearEffect. It keeps ClearEffect from stopping a
		/// timeline this component did not start.
		/// </summary>
		private bool m_isAffected;

		#endregion
		
		#region private methods

		private void Subscribe()
		{
			EventManager.AddListener<EventActorSelectionHoverChanged>(Handle_EventActorSelectionHoverChanged);
			EventManager.AddListener<EventSkillFinalizeResults>(Handle_EventSkillFinalizeResults); // Required if no hover off event is manually triggered.
		}

		private void Unsubscribe()
		{
			EventManager.RemoveListener<EventActorSelectionHoverChanged>(Handle_EventActorSelectionHoverChanged);
			EventManager.RemoveListener<EventSkillFinalizeResults>(Handle_EventSkillFinalizeResults);
		}

		#endregion

		#region unity lifecycle
		
		private void OnEnable()
		{
			// Throws if no CombatActorBhv exists in the parents.
			m_actorBhv = GetComponentInParent<CombatActorBhv>().CachedActorBhv;
			Subscribe();
		}

		private void OnDisable()
		{
			Unsubscribe();
			
			// Failsafe to prevent lingering effects.
			ClearEffect();
		}
		
		#endregion
		
		#region private methods

		/// <summary>
		/// Outside IN_TURN_SELECT, this does nothing and any playing timeline keeps running until a
		/// finalize event or OnDisable.
		/// </summary>
		private void Handle_EventActorSelectionHoverChanged(EventActorSelectionHoverChanged evt)
		{
			var shouldPlayEffect = false;
			if(CombatBhv.Instance.CurrentBattleState == BattleState.IN_TURN_SELECT)
			{
				var targetingActor = CombatBhv.Instance.GetCurrentActor();
				if (targetingActor != null)
				{
					if (!StringUtils.IsNullOrEmpty(targetingActor.GetSelectedSkillId()))
					{
						// Previews the skill as if aimed at the hovered actor, then checks whether
						// this actor's guid is among the actors the affinity tick trigger
						// connects.
						var query = QuerySkillPreview.Trigger(targetingActor.ActorGuid, targetingActor.GetSelectedSkillId(),
							evt.m_ActorBhv.GetActorGuid());
						if (query.m_AffinityTickTriggerInstance != null && ListUtils.Contains(query.m_AffinityTickTriggerInstance.m_Connection.ActorGuids, m_actorBhv.GetActorGuid() ) )
						{
							shouldPlayEffect = true;
						}
					}
				}

				// With no current actor or no selected skill, the flag stays false and the effect
				// is cleared.
				if (shouldPlayEffect)
				{
					ApplyEffect();
				}
				else
				{
					ClearEffect();
				}
			}
		}

		private void Handle_EventSkillFinalizeResults(EventSkillFinalizeResults evt)
		{
			ClearEffect();
		}
		
		private void ApplyEffect()
		{
			m_isAffected = true;

			// Called on every qualifying hover event, so the timeline is restarted even if it is
			// already playing.
			m_actorBhv.PlayTimelineAsset(m_playOnTarget, m_timelineWrapMode);
		}

		private void ClearEffect()
		{
			if (m_isAffected)
			{
				m_actorBhv.StopAndClearTimeline();
				m_isAffected = false;
			}
		}

		#endregion
	}
}

/*
 * Public entry points for a boss's presentation. One starts a chain death for every other current
 * actor on the same team as the parent combat actor, and the other two fire UI events that
 * deactivate the skill banner and play the boss end UI.
 */
using Assets.Code.Actor;
using Assets.Code.Combat.Events;
using Assets.Code.Combat.Queries;
using Assets.Code.UI.Events;
using Assets.Code.UI.Queries;
using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
	public class TriggerBossFeaturesBhv : MonoBehaviour
	{
		[ContextMenu("Trigger Death Chain")]
		public void TriggerDeathChain()
		{
			if ( !Application.IsPlaying(this))
			{
				return;
			}

			CombatActorBhv myCombatActor = GetComponentInParent<CombatActorBhv>();
			if (myCombatActor == null)
			{
				Debug.LogError($"{nameof(TriggerDeathChain)} expected to be a child of the CombatActorBhv triggering this", this);
				return;
			}

			var actorGuids = QueryCurrentActors.Trigger().m_CurrentActorGuids;
			foreach (uint guid in actorGuids)
			{
				CombatActorBhv actor = QueryGetCombatActorBhv.Trigger(guid).CombatActorBhv;
				if (actor != myCombatActor &&
				    actor.ActorInstance.TeamIndex == myCombatActor.ActorInstance.TeamIndex)
				{
					// The first argument tells StartKill whether this actor has a valid CHAIN
					// death class.
					actor.StartKill(actor.ActorInstance.GetIsDeathClassValid(DeathType.CHAIN), false, DeathType.CHAIN, null);
				}
			}
		}

		public void TriggerDeactivateSkillBanner()
		{
			EventDeactivateSkillBanner.Trigger();
		}

		public void TriggerBossUI()
		{
			EventPlayBossEndUI.Trigger();
		}
	}
}

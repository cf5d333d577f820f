/*
 * Shows or hides its own object to follow the life of a conjoined actor. When the art loads, it
 * finds the current same-team actor whose data id equals the conjoined resource actor's name,
 * binds to that guid once and subscribes to removal and class-change events. Removal hides the
 * object at once, while a class change hides it only after the actor's kill animation stops.
 * m_Invert flips every visibility request.
 */
using System.Collections;
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Combat.Queries;
using Assets.Code.Events;
using Assets.Code.Management;
using Assets.Code.UI.Queries;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
	/// <summary>
	/// This component will enable/disable the game object that it is attached to based on if the actor
	/// that is is set to is living/targeting able.
	/// </summary>
	public class ToggleActiveByConjoinedActorBhv : MonoBehaviour, IActorArtChanged
	{
		/// <summary>
		/// Guards Initialize so that the guid from the first match is kept and listeners are added
		/// once; later art loads can change visibility but never rebind to another actor.
		/// </summary>
		private bool m_isInitialized;
		private uint m_actorGuid;

		[SerializeField]
		[Tooltip("If true, will be activated when conjoined actor is dead or removed")]
		private bool m_Invert;
		[SerializeField]
		private bool m_playParticleSystemOnActivate;

		[SerializeField]
		private ResourceActor m_conjoinedResourceActor;
		private void Initialize(uint actorGuid)
		{
			if (m_isInitialized)
			{
				return;
			}

			m_actorGuid = actorGuid;

			AddListeners();

			m_isInitialized = true;
		}

		private void AddListeners()
		{
			EventManager.AddListener<EventActorRemove>(Handle_ActorRemoved, false, 0);
			EventManager.AddListener<EventActorChangeClass>(Handle_ActorDeath, false, 0);
		}

		private void RemoveListeners()
		{
			EventManager.RemoveListener<EventActorRemove>(Handle_ActorRemoved);
			EventManager.RemoveListener<EventActorChangeClass>(Handle_ActorDeath);
		}

		private void Handle_ActorRemoved(EventActorRemove actorRemove)
		{
			if (actorRemove.m_ActorGuid == m_actorGuid)
			{
				SetVisible(false);
			}
		}

		private void Handle_ActorDeath(EventActorChangeClass actorChangeClass)
		{
			if (actorChangeClass.m_ActorGuid == m_actorGuid)
			{
				CombatActorBhv dyingConjoinedActor = QueryGetCombatActorBhv.Trigger(m_actorGuid).CombatActorBhv;
				// Any class change of the bound actor, not only death, leads to hiding. The hide
				// is deferred by a coroutine on MonoBehaviourRunner until the kill animation ends.
				MonoBehaviourRunner.RunRoutine(WaitForActorToDie(dyingConjoinedActor));
			}
		}

		private void SetVisible(bool visible)
		{
			if (m_Invert)
			{
				visible = !visible;
			}

			this.gameObject.SetActive(visible);

			if (visible && m_playParticleSystemOnActivate)
			{
				ParticleSystem ps = this.GetComponent<ParticleSystem>();
				if (ps != null)
				{
					ps.Play();
				}
			}
		}

		private void OnDestroy()
		{
			if (m_isInitialized)
			{
				RemoveListeners();
			}
		}

		private IEnumerator WaitForActorToDie(CombatActorBhv dyingActor)
		{
			// If the actor is null or destroyed, the loop ends at once and the object is hidden
			// without waiting.
			while (dyingActor != null && dyingActor.GetIsKillAnimationPlaying())
			{
				yield return null;
			}

			SetVisible(false);
		}

		public void OnClassLoaded(ActorBhv actorBhv, ResourceActor resourceActor)
		{
			if (!Application.IsPlaying(this))
			{
				return;
			}

			// Without a conjoined resource actor the method leaves both visibility and binding
			// untouched.
			if (m_conjoinedResourceActor == null)
			{
				return;
			}

			var actorGuids = QueryCurrentActors.Trigger().m_CurrentActorGuids;
			foreach (var guid in actorGuids)
			{
				var actorInstance = SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(guid);
				// The first actor on the same team whose data id matches is used; if none matches,
				// the loop falls through and the object is hidden.
				if ((actorInstance.TeamIndex == actorBhv.ActorInstance.TeamIndex) &&
					(actorInstance.ActorDataId == m_conjoinedResourceActor.name))
				{
					Initialize(actorInstance.ActorGuid);
					SetVisible(actorInstance.IsLiving);
					return;
				}
			}

			// Couldn't find, turn off
			SetVisible(false);
		}
	}
}

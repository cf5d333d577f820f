/*
 * Keeps its object active only while a roster status condition holds for the actor whose art it
 * belongs to, with SelectionRosterStatus making that status choosable in the inspector.
 * OnClassLoaded caches the actor, starts hidden, subscribes once and evaluates the current roster,
 * and roster status events then update the state step by step. While the actor is zoomed in, the
 * object is forced hidden and status events are ignored; leaving zoom re-reads the roster.
 */
using System;
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Campaign;
using Assets.Code.Campaign.Events;
using Assets.Code.Events;
using Assets.Code.Management;
using Assets.Code.UI;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
	[Serializable]
	public class SelectionRosterStatus : SelectionCustomEnum<RosterStatusType>
	{
		public SelectionRosterStatus()
			: base(null) { }

		public SelectionRosterStatus(RosterStatusType defaultValue)
			: base(defaultValue) { }
	}

	public class ToggleActiveByRosterStatusBhv : MonoBehaviour, IActorArtChanged
	{
		/// <summary>
		/// SetByMe shows the object when any roster entry sourced by this actor has the chosen
		/// status; SetOnMe shows it when this actor's own entry has it.
		/// </summary>
		[Serializable]
		public enum EvaluationBehaviour
		{
			SetByMe = 0,
			SetOnMe = 1,
		}
		
		[SerializeField]
		private SelectionRosterStatus m_rosterStatusType = new SelectionRosterStatus(RosterStatusType.CAPTURED);

		[SerializeField]
		private EvaluationBehaviour m_evaluationBehaviour;

		[SerializeField]
		private bool m_PlayParticleSystemOnActivate = true;

		[SerializeField]
		private bool m_HideDuringZoomIn = true;

		/// <summary>
		/// Set in OnClassLoaded before listeners are added, so the refresh and every handler can
		/// read its guid.
		/// </summary>
		private ActorBhv m_CachedActorBhv;
		private bool m_IsSubscribed;
		private bool m_HiddenByZoomIn;

		#region IActorArtChanged
		public void OnClassLoaded(ActorBhv actorBhv, ResourceActor resourceActor)
		{
			if (!Application.IsPlaying(this))
			{
				return;
			}
			
			// Disable by default and then update status
			gameObject.SetActive(false);

			m_CachedActorBhv = actorBhv;

			AddListeners();
			RefreshByCurrentStatus();
		}
		#endregion

		private void OnDestroy()
		{
			RemoveListeners();
		}

		/// <summary>
		/// Acts only on a real change, so the particle system restarts on each hidden-to-shown
		/// transition and not on repeated shows.
		/// </summary>
		private void SetActive(bool active)
		{
			if (active != gameObject.activeSelf)
			{
				gameObject.SetActive(active);

				if (active)
				{
					ParticleSystem ps = GetComponent<ParticleSystem>();
					if (ps != null)
					{
						ps.Play();
					}
				}
			}
		}

		private void RefreshByCurrentStatus()
		{
			switch (m_evaluationBehaviour)
			{
				case EvaluationBehaviour.SetByMe:
				{
					foreach (var rosterEntry in
						SingletonMonoBehaviour<CampaignBhv>.Instance.Roster
							.GetReadOnlyRosterEntriesBySourceGuid(m_CachedActorBhv.GetActorGuid()))
					{
						if (rosterEntry.GetRosterStatus() == m_rosterStatusType.GetSelection())
						{
							SetActive(true);
							return;
						}
					}
					// With no matching entry the state is left as it is; after OnClassLoaded or a
					// zoom-in that means the object stays hidden.
					break;
				}
				case EvaluationBehaviour.SetOnMe:
				{
					var rosterEntry = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetReadOnlyRosterEntryByActorGuid(m_CachedActorBhv.GetActorGuid());
					
					// A false comparison hides the object, so this path always sets a definite
					// state.
					SetActive(rosterEntry.GetRosterStatus() == m_rosterStatusType.GetSelection());
					return;
				}
				default:
					Debug.LogError($"{m_evaluationBehaviour} not implemented in {nameof(ToggleActiveByConjoinedActorBhv)}", this);
					break;
			}
		}

		#region Event Handling
		private void AddListeners()
		{
			// Prevents a second subscription when the art is loaded more than once.
			if (m_IsSubscribed)
			{
				return;
			}
			
			EventManager.AddListener<EventRosterEntryStatusChanged>(Handle_EventRosterEntryStatusChanged, false, -1000);
			EventManager.AddListener<EventActorZoomIn>(Handle_AddedToZoomIn, false, -1000);
			m_IsSubscribed = true;
		}

		private void RemoveListeners()
		{
			if (!m_IsSubscribed)
			{
				return;
			}
			
			EventManager.RemoveListener<EventRosterEntryStatusChanged>(Handle_EventRosterEntryStatusChanged);
			EventManager.RemoveListener<EventActorZoomIn>(Handle_AddedToZoomIn);
			m_IsSubscribed = false;
		}
		
		private void Handle_EventRosterEntryStatusChanged(EventRosterEntryStatusChanged evt)
		{
			// Just return here, don't update the actor status while in zoom in
			// mode.  Out of zoom-in mode, it will revert back to the right
			// status
			if (m_HiddenByZoomIn)
				return;

			switch (m_evaluationBehaviour)
			{
				case EvaluationBehaviour.SetByMe:
				{
					if (evt.m_ActorGuid == m_CachedActorBhv.GetActorGuid())
					{
						// I can never show my own
						return;
					}

					// I was source and I was changing something on the outside
					if (evt.m_FromSourceActorGuid == m_CachedActorBhv.GetActorGuid() &&
					     evt.m_FromRosterStatus == m_rosterStatusType.GetSelection())
					{
						// An entry sourced by this actor left the chosen status, so the roster is
						// scanned again: if another sourced entry still has that status the object
						// stays shown, otherwise it hides.
						bool shouldShow = false;
						
						// We have to check if we can show because someone outside of us changed
						foreach (var rosterEntry in
							SingletonMonoBehaviour<CampaignBhv>.Instance.Roster
								.GetReadOnlyRosterEntriesBySourceGuid(m_CachedActorBhv.GetActorGuid()))
						{
							if (rosterEntry.GetRosterStatus() == m_rosterStatusType.GetSelection())
							{
								shouldShow = true;
								break;
							}
						}
						
						SetActive(shouldShow);
					}
					// I was sourced from
					else if (evt.m_ToSourceActorGuid == m_CachedActorBhv.GetActorGuid() &&
					         evt.m_ToRosterStatus == m_rosterStatusType.GetSelection())
					{
						// An entry newly sourced by this actor entered the chosen status, which is
						// enough to show the object without a scan.
						SetActive(true);
					}

					break;
				}
				case EvaluationBehaviour.SetOnMe:
				{
					if (evt.m_ActorGuid != m_CachedActorBhv.GetActorGuid())
					{
						// I wasn't the one that changed, ignore
						return;
					}

					SetActive(evt.m_ToRosterStatus == m_rosterStatusType.GetSelection());
					return;
				}
				default:
					Debug.LogError($"{m_evaluationBehaviour} not implemented in {nameof(ToggleActiveByConjoinedActorBhv)}", this);
					break;
			}
		}

		private void Handle_AddedToZoomIn(EventActorZoomIn evt)
		{
			if (!m_HideDuringZoomIn)
			{
				return;
			}

			// Only zoom events for this actor matter. Zooming in hides the object and blocks
			// status updates; zooming out clears the flag and re-reads the roster, so changes
			// missed in between are applied.
			if (evt.Actor.CachedActorBhv == m_CachedActorBhv)
			{
				if (evt.IsAdd)
				{
					m_HiddenByZoomIn = true;
					SetActive(false);
				}
				else
				{
					m_HiddenByZoomIn = false;
					RefreshByCurrentStatus();
				}
			}
		}
		
		#endregion
	}
}

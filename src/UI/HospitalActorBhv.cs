/*
 * Presents one actor as a UI card. Populate stores the actor and initialises its status bar. It
 * also sets the portrait from the top-most parent resource's normal attitude icon and shows a
 * disease marker if any quirk is tagged "disease". After that, the card answers
 * QueryActorTransform events for its actor with its pop-text anchor. A left click triggers
 * EventInspectActor for that actor.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Actor.Queries;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using static Assets.Code.Actor.ResourceActor;

namespace Assets.Code.UI
{
	public class HospitalActorBhv : MonoBehaviour, IPointerDownHandler
	{
		[SerializeField]
		private DataContextBhv m_dataContextBhv;
		[SerializeField]
		private ActorStatusUiBhv m_ActorStatusBhv;
		[SerializeField]
		private GameObject m_diseaseObj;
		[SerializeField]
		private GameObject m_selectedObj;

		[SerializeField]
		Transform m_popTextPosition;

		private ActorInstance m_actor;

		private void OnDestroy()
		{
			EventManager.RemoveListener<QueryActorTransform>(Handle_QueryActorTransform);
		}

		public void UpdateStatusBar()
		{
			m_ActorStatusBhv.UpdateValues(true);
		}

		public void Populate(ActorInstance actor)
		{
			m_actor = actor;

			m_ActorStatusBhv.Init(actor);

			var actorData = actor.ActorDataId;

			// If the lookup returns null, the null-conditional skips GetTopMostParent and the
			// portrait is left unchanged.
			ResourceActor parentActor = ResourceDatabaseActors.Instance.GetResource(actorData, true)?.GetTopMostParent();

			if (parentActor != null)
			{
				Sprite iconSprite = parentActor.GetAttitudeIcon(AttitudeIconType.Normal);
				m_dataContextBhv.SetSpriteValue("portrait_sprite", iconSprite);
			}
			// The marker is cleared before the scan so that a repeat Populate call does not keep
			// the previous actor's marker. The loop stops at the first matching quirk.
			SetDiseased(false);

			{
				int numQuirks = actor.QuirkContainer.GetNumberOfInstances();

				for (int index = 0; index < numQuirks; index++)
				{
					if (actor.QuirkContainer.GetInstanceAtIndex(index).Definition.Tags.Contains("disease"))
					{
						SetDiseased(true);
						break;
					}
				}
			}

			EventManager.AddListener<QueryActorTransform>(Handle_QueryActorTransform, false);
		}

		public void SetDiseased(bool active)
		{
			m_diseaseObj.SetActive(active);
		}

		public void SetSelected(bool active)
		{
			m_selectedObj.SetActive(active);
		}

		public ActorInstance GetActor()
		{
			return m_actor;
		}

		void Handle_QueryActorTransform(QueryActorTransform query)
		{
			if (m_actor == null)
				return;

			// Every listening card receives the same query. Only the card whose actor guid matches
			// fills in the transform and marks the result as UI.
			if (query.m_ActorGuid != m_actor.m_ActorGuid)
				return;

			query.SetTransform(m_popTextPosition);
			query.SetResult(QueryActorTransform.ResultType.UI);
		}

		public void OnPointerDown(PointerEventData pointerEventData)
		{
			if (pointerEventData.button == PointerEventData.InputButton.Left)
				EventInspectActor.Trigger(m_actor.m_ActorGuid);
		}
	}
}

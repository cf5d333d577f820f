/*
 * Builds one actor's row on the altar memory screen. Init looks up the actor by guid, fills in its
 * name and altar portrait, and clones the memory template once per memory inventory slot. Each
 * clone gets the actor, its slot index and the shared selection panel. The row passes refresh and
 * language changes on to every clone, refreshes them when the candles profile value changes, and
 * destroys them on recycle. The event listener is added in Start and removed in OnDestroy.
 */
using Assets.Code.Actor;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Item;
using Assets.Code.Profile;
using Assets.Code.Profile.Events;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.UI
{
	public class AltarMemoryActorBhv : UiBaseBhv
	{
		[SerializeField] private List<GameObject> m_maxedMemoryObjects = new List<GameObject>();

		[SerializeField] private DataContextBhv m_dataContextBhv = null;
		[SerializeField] private GameObject m_memoryObject = null;
		[SerializeField] private Transform m_memoryContainer = null;
		private List<GameObject> m_memoryObjects = new List<GameObject>();

		uint m_actorGuid;

		public void Init(uint actorGuid, AltarMemorySelectionPanelBhv selectionPanel)
		{
			// A guid of zero leaves the row unfilled with no clones, and m_actorGuid keeps its
			// previous value.
			if (actorGuid == 0)
			{
				return;
			}

			m_actorGuid = actorGuid;
			ActorInstance actor = SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);

			ResourceActor resourceActor = Singleton<ResourceDatabaseActors>.Instance.GetResource(actor.ActorDataId);

			m_dataContextBhv.SetStringValue(TextTemplateKeys.ACTOR_NAME, actor.ActorName);
			m_dataContextBhv.SetSpriteValue(TextTemplateKeys.ACTOR_SPRITE, resourceActor.m_ClassAltarPortrait);

			ItemInventory memoryInventory = actor.GetMemoryInventory();
			memoryInventory.GetNumberOfLockedSlots();
			memoryInventory.GetNumberOfUnlockedSlots();
			int numberOfTotalSlots = memoryInventory.GetNumberOfTotalSlots();

			// Example: a memory inventory with 3 total slots yields clones for indices 0, 1 and 2,
			// and their order in m_memoryObjects matches the slot index.
			for (int i = 0; i < numberOfTotalSlots; ++i)
			{
				GameObject memoryObj = Instantiate(m_memoryObject, m_memoryContainer);
				memoryObj.SetActive(true);

				memoryObj.GetComponent<AltarMemoryBhv>().Init(actor, i, selectionPanel);
				// Init only appends, so OnRecycle must run before the row is initialised again, or
				// the old clones remain alongside the new ones.
				m_memoryObjects.Add(memoryObj);
			}

			// The template is hidden after cloning, while each clone was activated on its own
			// above and stays visible.
			m_memoryObject.SetActive(false);
		}

		public void HandleLanguageChange()
		{
			foreach (var memObj in m_memoryObjects)
			{
				memObj.GetComponent<AltarMemoryBhv>().HandleLanguageChange();
			}
		}

		protected override void Start()
		{
			AddListeners();
		}

		void OnDestroy()
		{
			RemoveListeners();
		}

		void AddListeners()
		{
			EventManager.AddListener<EventProfileValueChanged>(HandleEventProfileValueChanged);
		}

		void RemoveListeners()
		{
			EventManager.RemoveListener<EventProfileValueChanged>(HandleEventProfileValueChanged);
		}

		private void HandleEventProfileValueChanged(EventProfileValueChanged valueChangedEvent)
		{
			// Only candle changes trigger a refresh, and every other profile value is ignored.
			if (valueChangedEvent.m_ProfileValueType == ProfileValueType.CANDLES)
			{
				foreach (var memObj in m_memoryObjects)
				{
					memObj.GetComponent<AltarMemoryBhv>().Refresh();
				}
			}
		}

		public void Refresh()
		{
			foreach (var memObj in m_memoryObjects)
			{
				memObj.GetComponent<AltarMemoryBhv>().Refresh();
			}
		}

		public void OnActorIconRightClick()
		{
			// m_actorGuid is only set by an Init with a non-zero guid, so before that it is still
			// zero here.
			SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowCharacterSheet(CharacterSheetUiBhv.Tab.Skills, m_actorGuid, false);
		}

		public void OnRecycle()
		{
			// Destroys the clones and empties the list so a later Init starts from an empty row.
			// The hidden template itself is kept.
			foreach(GameObject memoryObj in m_memoryObjects)
			{
				GameObject.Destroy(memoryObj);
			}
			m_memoryObjects.Clear();
		}
	}
}

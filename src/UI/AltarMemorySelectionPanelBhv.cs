/*
 * Runs the shared memory selection list for the altar. Open records which slot asked and lists
 * each valid store memory that the actor does not already hold. When the store has more than
 * m_limitForScroll valid items, the list goes into a scroll view. Each entry calls SelectMemory,
 * which passes the choice to the recorded slot, and that slot then closes the panel. IsActive is
 * true between Open and Close, and slots check it to toggle the panel.
 */
using Assets.Code.Actor;
using Assets.Code.AltarOfHope;
using Assets.Code.Audio;
using Assets.Code.CommonLogic;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Data;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI
{
	public class AltarMemorySelectionPanelBhv : MonoBehaviour
	{
		[SerializeField] private List<GameObject> m_activeObjects = new List<GameObject>();

		[SerializeField] private DataContextBhv m_dataContextBhv = null;

		[SerializeField] private GameObjectPoolBhv m_selectMemoryPool = null;

		[SerializeField] int m_limitForScroll = 16;

		[SerializeField] private GameObject m_scrollObj = null;
		[SerializeField] private Transform m_scrollContainer = null;

		/// <summary>
		/// The slot that opened the panel, which is null while the panel is closed.
		/// </summary>
		AltarMemoryBhv m_memoryBhv;

		List<GameObject> m_memoriesSpawned = new List<GameObject>();

		public bool IsActive
		{
			get
			{
				return m_memoryBhv != null;
			}
		}

		public System.Action<GameObject> OnOpenPanel;

		public void Open(ActorInstance actorInstance, AltarMemoryBhv altarMemory)
		{
			m_memoryBhv = altarMemory;
			// Listeners receive the slot's object before the list is rebuilt.
			OnOpenPanel?.Invoke(altarMemory.gameObject);

			//['S3_P&P_Gui menu_MemoryList_Open']
			SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.MemoryMenuListOpen);

			// Entries from the previous opening go back to the pool before new ones are spawned.
			ClearMemories();

			foreach (var obj in m_activeObjects)
			{
				obj.SetActive(true);
			}

			ItemInventory memoryStoreInventory = SingletonMonoBehaviour<AltarOfHopeBhv>.Instance.GetMemoryStoreInventory();
			// Example: with the default limit of 16, 17 valid store items switch to the scroll
			// view, while 16 are laid out directly under the panel. The count includes items the
			// actor already holds, which are skipped below.
			bool usingScrollview = memoryStoreInventory.GetValidItems().Count > m_limitForScroll;
			if (usingScrollview)
			{
				m_selectMemoryPool.transform.SetParent(m_scrollContainer);
				m_scrollObj.SetActive(true);

				RectTransform rt = m_selectMemoryPool.GetComponent<RectTransform>();
				// Shifts the list along x to half its maximum width minus 10 units inside the
				// scroll container.
				rt.anchoredPosition = new Vector2((m_selectMemoryPool.GetComponent<ContentSizeFitterWithMax>().MaxWidth/2) - 10, rt.anchoredPosition.y);
			}
			else
			{
				m_selectMemoryPool.transform.SetParent(transform);
				m_scrollObj.SetActive(false);
			}

			GameObject firstMemory = null;
			foreach (IReadOnlyItemInstance item in memoryStoreInventory.GetValidItems())
			{
				// An item is offered only if the actor's memory inventory holds none of its
				// definition, so a memory already equipped in another slot is hidden.
				if (actorInstance.GetMemoryInventory().GetItemQty((IItemDefinitionFilter)item.GetItemDefinition()) == 0)
				{
					GameObject memoryObject = m_selectMemoryPool.Spawn(m_selectMemoryPool.transform);
					memoryObject.GetComponent<AltarSelectMemoryBhv>().Init(this, item);

					m_memoriesSpawned.Add(memoryObject);

					// With a controller, the first spawned entry gets focus after a wait. Other
					// input devices get no preselected entry.
					if (firstMemory == null && SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
					{
						firstMemory = memoryObject;
						StartCoroutine(CommonUiBhv.WaitThenSelect(firstMemory));
					}
				}
			}

			//Adjust scrollable area;
			ContentSizeFitter[] contentFitters = GetComponentsInChildren<ContentSizeFitter>();
			// Fitters are refreshed vertically and then horizontally, and the root layout is
			// rebuilt immediately, so sizes are correct this frame before the scroll position and
			// panel position are set.
			foreach (ContentSizeFitter fitter in contentFitters)
			{
				fitter.SetLayoutVertical();
				fitter.SetLayoutHorizontal();
			}

			LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());

			if (usingScrollview)
			{
				m_scrollObj.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;

				// In scroll mode the panel moves to the position of the slot that opened it.
				transform.position = altarMemory.transform.position;
			}
		}

		public void Close()
		{
			if (m_memoryBhv != null) //Play this cue when actually clicked, not on first load
			{
				//['S3_P&P_Gui menu_MemoryList_Close']
				SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.MemoryMenuListClose);
				m_memoryBhv = null;
			}

			// Closing always hides the panel objects and the scroll view, even when the panel was
			// not open.
			foreach (var obj in m_activeObjects)
			{
				obj.SetActive(false);
			}

			m_scrollObj.SetActive(false);
		}

		void ClearMemories()
		{
			foreach (GameObject saveTypeObject in m_memoriesSpawned)
			{
				m_selectMemoryPool.Recycle(saveTypeObject);
			}
			m_memoriesSpawned.Clear();
		}

		public void SelectMemory(IReadOnlyItemInstance memory)
		{
			// The slot's SelectMemory closes this panel and clears m_memoryBhv before the equip
			// sound plays, so m_memoryBhv must be set, which means the panel must be open when an
			// entry calls this.
			m_memoryBhv.SelectMemory(memory);

			//['S3_P&P_Gui menu_MemoryList_Select']
			SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.MemoryMenuListEquip);
		}		
	}
}

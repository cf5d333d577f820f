/*
 * Shows one memory slot of an actor on the altar and lets the player fill an empty slot from the
 * memory store. Refresh reads the item in the slot and decides whether it can be selected from the
 * boss that shares the slot's index: the actor must have survived a run against it, or an editor
 * preference unlocks all. It then pushes locked and selectable flags, icons and tooltip contents
 * into the data context. Clicking an empty selectable slot toggles the shared selection panel,
 * which calls SelectMemory back. That swaps the chosen item into the slot and returns any
 * displaced item to the store.
 */
using Assets.Code.Actor;
using Assets.Code.AltarOfHope;
using Assets.Code.Audio;
using Assets.Code.Boss;
using Assets.Code.CommonLogic;
using Assets.Code.Data;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Tooltips;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Assets.Code.Utils.Behaviors;
using Steamworks;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Assets.Code.UI
{
	public class AltarMemoryBhv : UiBaseBhv, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler, ICancelHandler
	{
		[SerializeField] private DataContextBhv m_dataContextBhv = null;

		[SerializeField] private ResourceDatabaseItem m_itemDatabase = null;
		[SerializeField] private List<Sprite> m_bossSprites = new List<Sprite>();

		[SerializeField] private ItemTooltipBhv m_tooltipBhv = null;

		[SerializeField] private PlayableDirector m_director = null;
		[SerializeField] private PlayableAsset m_hoverAsset = null;
		[SerializeField] private PlayableAsset m_clickAsset = null;

		[SerializeField] private LocalizedTextTooltipBhv m_lockedTooltipBhv = null;

		/// <summary>
		/// Set by Refresh. It decides whether the panel can open, whether the hover animation plays
		/// and whether the locked tooltip shows.
		/// </summary>
		bool m_canSelect = false;

		ActorInstance m_actor;
		IReadOnlyItemInstance m_selectedMemory;
		int m_index;

		AltarMemorySelectionPanelBhv m_selectionPanel;

		public void Init(ActorInstance actor, int index, AltarMemorySelectionPanelBhv selectionPanel)
		{
			m_selectionPanel = selectionPanel;

			m_actor = actor;
			m_index = index;
			// Passing true to Refresh snaps the click animation to its end for a slot that already
			// holds a memory, instead of playing it.
			Refresh(true);
		}

		public void OnClick()
		{
			// A filled slot never opens the panel, and clicking it only closes the shared panel.
			if (m_selectedMemory == null)
			{
				if (!m_canSelect)
				{
					//Show info dialog that this is locked
					SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(CommonUiBhv.ConfirmationDialogType.Default, "",
						Singleton<Localization>.Instance.GetString("altar_memory_run_locked_tooltip", true), AudioEventUtils.PlayDefaultClick, Singleton<Localization>.Instance.GetString("continue_label", true), 
						null, null, ScreenStackBhv.Layer.Modal, false);
					return;
				}
				//open menu
				if (m_selectionPanel.IsActive)
				{
					m_selectionPanel.Close();
				}
				else
				{
					m_selectionPanel.Open(m_actor, this);
				}
			}
			else
			{
				m_selectionPanel.Close();
			}
		}

		public void SelectMemory(IReadOnlyItemInstance memory)
		{
			m_selectedMemory = memory;

			//put this memory into the actors memory slot and save out the memory to the memory keep bank

			ItemInstance oldMemory = m_actor.GetMemoryInventory().SwapItems((ItemInstance)memory, m_index);
			if (oldMemory != null)
			{
				SingletonMonoBehaviour<AltarOfHopeBhv>.Instance.GetMemoryStoreInventory().AddItems(oldMemory.GetItemDefinition(), 1);
			}

			m_selectionPanel.Close();

			// Clears the UI selection so focus does not stay on the entry of the panel that was
			// just closed.
			EventSystem.current.SetSelectedGameObject(null);

			// Refresh reads the slot again so flags and icons reflect the new memory before the
			// click animation plays.
			Refresh();
			m_director.extrapolationMode = DirectorWrapMode.Hold;
			m_director.Play(m_clickAsset);
		}

		public void Refresh(bool isInit = false)
		{
			bool MemoryBossPredicate(BossDefinition bossDefinition)
			{
				return bossDefinition.m_EndBiomeType != null;
			}

			// isLocked here means the slot holds a memory, and m_canSelect starts as its inverse.
			m_selectedMemory = m_actor.GetMemoryInventory().GetItem(m_index);
			bool isLocked = m_selectedMemory != null;
			m_canSelect = !isLocked;

			// Bosses with an end biome type are matched to slots by their index in the returned
			// list, so slot 2 uses the third such boss. A slot past the end of the list has no
			// boss.
			IReadOnlyList<BossDefinition> unlockedBossDefinitions = SingletonMonoBehaviour<Library<string, BossDefinition>>.Instance.GetLibraryElements(MemoryBossPredicate);
			BossDefinition bossDef = null;
			if (m_index < unlockedBossDefinitions.Count)
			{
				bossDef = unlockedBossDefinitions[m_index];
			}

			if (bossDef != null)
			{
				int actorCount = m_actor.GetActorCount(ActorCountType.RUN_SURVIVE, bossDef.m_Id);

				// Example: if the actor survived this boss 0 times, the slot becomes unselectable
				// unless ALTAR_OF_HOPE_ALL_MEMORIES is on. A count of 1 or more keeps whatever the
				// empty-slot check gave.
				m_canSelect &= (actorCount > 0) || TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.ALTAR_OF_HOPE_ALL_MEMORIES);
			}
			else
			{
				// With no matching boss only the editor preference decides, and it replaces the
				// empty-slot result instead of combining with it.
				m_canSelect = TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.ALTAR_OF_HOPE_ALL_MEMORIES);
			}

			// The locked flag is set only for an empty slot that can't be selected, so a filled
			// slot never shows as locked.
			bool actorLocked = !m_canSelect && !isLocked;
			m_dataContextBhv.SetBoolValue(TextTemplateKeys.MEMORY_LOCKED, actorLocked);
			m_dataContextBhv.SetBoolValue(TextTemplateKeys.MEMORY_SELECTABLE, m_canSelect);

			if (isLocked)
			{
				// The icon may not be loaded yet, so a coroutine waits for it before filling in
				// the icon and tooltip.
				StartCoroutine(LoadIcon());

				if (isInit)
				{
					PlayableDirectorUtil.ForceDirectorToEndOfTimeline(m_director, m_clickAsset);
				}
			}
			else if(!m_canSelect)
			{
				//If we are unselectable at this point, we have locked it
				m_dataContextBhv.SetSpriteValue(TextTemplateKeys.LOCKED_ICON, m_bossSprites[m_index]);
				m_selectedMemory = null;
				m_dataContextBhv.SetSpriteValue(TextTemplateKeys.ITEM_ICON, null);
				ItemDefinition itemDefinition = null;
				// The typed null variable picks the ItemDefinition overload of Populate, where a
				// bare null literal could match more than one overload.
				m_tooltipBhv.Populate(itemDefinition);
			}
		}

		private IEnumerator LoadIcon()
		{
			// Polls once per frame until the item's icon is loaded.
			while (!InventoryUiUtils.IsItemIconLoaded(m_selectedMemory))
			{
				yield return null;
			}

			// Spawns the item's icon prefab from the pool only to read its active child's Image
			// sprite, then sends the prefab back to the pool at the end.
			GameObject iconObject = InventoryUiUtils.SpawnItemPrefabFromObjectPool(InventoryUiUtils.GetItemIconPrefab(m_selectedMemory));
			VariableAppearanceBhv variableAppearanceBhv = iconObject.GetComponent<VariableAppearanceBhv>();
			variableAppearanceBhv.SetAppearance(1f, false);
			m_dataContextBhv.SetSpriteValue(TextTemplateKeys.ITEM_ICON, variableAppearanceBhv.GetActiveChild().GetComponent<Image>().sprite);
			// The tooltip is filled only after its own start has run, and it is set hidden.
			m_tooltipBhv.AddPostStartCallback(() => { m_tooltipBhv.IsVisible = false; m_tooltipBhv.Populate(m_selectedMemory); });

			InventoryUiUtils.RecycleItemPrefabToObjectPool(iconObject);
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			HoverEnter();
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			HoverExit();
		}

		private void HoverEnter()
		{
			// An unselectable slot never plays the hover animation, and it shows the locked
			// tooltip only when the slot is empty.
			if (!m_canSelect)
			{
				if(m_selectedMemory == null)
				{
					m_lockedTooltipBhv.UpdateDisplayPosition();
					m_lockedTooltipBhv.IsVisible = true;
				}

				return;
			}

			// Hover plays forward without extrapolation, and HoverExit switches to Hold and plays
			// the director in reverse.
			m_director.extrapolationMode = DirectorWrapMode.None;
			m_director.Play(m_hoverAsset);
		}

		private void HoverExit()
		{
			if (!m_canSelect)
			{
				m_lockedTooltipBhv.IsVisible = false;
				return;
			}

			m_director.extrapolationMode = DirectorWrapMode.Hold;
			PlayableDirectorUtil.PlayReverse(m_director);
		}

		/// <summary>
		/// Selection, deselection and cancel from navigation input reuse the pointer hover logic.
		/// </summary>
		public void OnSelect(BaseEventData eventData)
		{
			HoverEnter();
		}

		public void OnDeselect(BaseEventData eventData)
		{
			HoverExit();
		}

		public void OnCancel(BaseEventData eventData)
		{
			HoverExit();
		}

		public void HandleLanguageChange()
		{
			// A full Refresh pushes every data context value again, and because isInit is false
			// the click animation is not snapped.
			Refresh();
		}
	}
}

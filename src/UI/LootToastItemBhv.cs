/*
 * Shows one loot item as an animated toast. PlayItem starts a coroutine that hides the toast at
 * once and invokes the callback for an invalid item. Otherwise it waits until the item's
 * background and icon assets are loaded, pauses briefly, and spawns pooled background and icon
 * objects under the container. It then plays the timeline and announces the toast. Despawn, called
 * when the timeline stops, when the object is disabled or from outside, returns the pooled
 * objects, hides the toast and runs the stored callback once.
 */
using System;
using System.Collections;
using Assets.Code.Audio;
using Assets.Code.Data;
using Assets.Code.Item;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Events;
using Assets.Code.UI.Items;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.Playables;

namespace Assets.Code.UI
{
	public class LootToastItemBhv : UiBaseBhv
	{
		[SerializeField]
		private GameObject m_emptyItemBackgroundPrefab;

		[SerializeField]
		private ResourceDatabaseItem m_resourceDatabaseItem;

		[SerializeField]
		private Transform m_objectContainer;

		[SerializeField]
		private PlayableDirector m_playableDirector;

		[SerializeField]
		private DataContextBhv m_dataContextBhv;

		[SerializeField]
		private ItemTooltipBhv m_tooltipBhv;

		[SerializeField]
		private GameObject m_trashedIcon;

		private GameObject m_itemBackgroundObj;
		private GameObject m_itemIconObj;
		/// <summary>
		/// Cleared after it is invoked, so a second Despawn does not run it again.
		/// </summary>
		private Action m_OnStoppedCmd;
		private ItemInstance m_lootItem;

		public ItemInstance Item { get { return m_lootItem; } }

		public void PlayItem(ItemInstance lootItem, bool isTrashed, Action onStopCmd)
		{
			m_lootItem = lootItem;
			m_trashedIcon.SetActive(isTrashed);
			StartCoroutine(Animate(lootItem, onStopCmd));
		}

		private IEnumerator Animate(ItemInstance lootItem, Action onStopCmd)
		{
			if (!ItemUtils.IsValid(lootItem))
			{
				gameObject.SetActive(false);
				onStopCmd?.Invoke();
				yield break;
			}

			while (true)
			{
				// Checks once per frame with no time limit; the toast stays waiting while either
				// asset is unloaded.
				bool backgroundLoaded = InventoryUiUtils.IsItemBackgroundLoaded(lootItem.GetItemDefinition());
				bool iconLoaded = InventoryUiUtils.IsItemIconLoaded(lootItem);
				if (backgroundLoaded && iconLoaded)
				{
					break;
				}

				yield return null;
			}

			yield return new WaitForSeconds(0.25f);

			GameObject backgroundPrefab = m_emptyItemBackgroundPrefab;
			// The pool for the empty background prefab is created the first time any toast needs
			// it.
			if (!InventoryUiUtils.ItemPrefabObjectPoolExists(backgroundPrefab))
			{
				InventoryUiUtils.CreateItemPrefabObjectPool(backgroundPrefab, false);
			}

			m_itemBackgroundObj = InventoryUiUtils.SpawnItemPrefabFromObjectPool(backgroundPrefab);
			m_itemBackgroundObj.transform.SetParent(m_objectContainer, false);
			// The background is placed first and the icon directly after it, for example at
			// indices 0 and 1, so the icon draws on top.
			m_itemBackgroundObj.transform.SetAsFirstSibling();

			GameObject iconPrefab = InventoryUiUtils.GetItemIconPrefab(lootItem);
			m_itemIconObj = InventoryUiUtils.SpawnItemPrefabFromObjectPool(iconPrefab);
			GameObjectUtils.SetParent(m_itemIconObj, m_objectContainer, false);
			m_itemIconObj.transform.SetSiblingIndex(m_itemBackgroundObj.transform.GetSiblingIndex() + 1);

			m_dataContextBhv.SetStringValue("item_qty", lootItem.GetQty().ToString());

			// The callback is stored and the stop handler attached just before Play, so the end of
			// the timeline runs Despawn.
			m_OnStoppedCmd = onStopCmd;
			m_playableDirector.stopped += Despawn;
			m_playableDirector.Play();

			EventLootToastPresented.Trigger(lootItem);

			m_tooltipBhv.AddPostEnableCallback(() =>
			{
				m_tooltipBhv.Populate(lootItem, false);
			});
		}

		private void Despawn(PlayableDirector director)
		{
			// Each reference is nulled after recycling, so calls from the timeline, the public
			// overload and OnDisable never return the same object to the pool twice.
			if (m_itemBackgroundObj != null)
			{
				InventoryUiUtils.RecycleItemPrefabToObjectPool(m_itemBackgroundObj);
				m_itemBackgroundObj = null;
			}

			if (m_itemIconObj != null)
			{
				InventoryUiUtils.RecycleItemPrefabToObjectPool(m_itemIconObj);
				m_itemIconObj = null;
			}

			m_playableDirector.stopped -= Despawn;
			// Deactivating fires OnDisable, but both references are already null here, so it does
			// not call Despawn again.
			gameObject.SetActive(false);
			m_OnStoppedCmd?.Invoke();
			m_OnStoppedCmd = null;
			m_lootItem = null;
		}

		public void Despawn()
		{
			Despawn(m_playableDirector);
		}

		private void OnDisable()
		{
			// Acts only when both objects were spawned and not yet recycled; a toast disabled
			// while still waiting for assets has nothing to return.
			if (m_itemIconObj != null && m_itemBackgroundObj != null)
			{
				Despawn(m_playableDirector);
			}
		}

		public void OnShowAudioSignal()
		{
		}

		public void OnHideAudioSignal()
		{
			SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.LootToastHide);
		}
	}
}

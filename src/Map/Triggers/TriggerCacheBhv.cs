/*
 * Runs a loot cache node. Execute clears the screen stack, hides the minimap and the driving UI,
 * and opens the enter-node screen, using a cave-specific label in cave biomes. It passes
 * TriggerCacheLoot as the callback that grants the loot. IsExecuting stays true while any store,
 * the enter-node screen or the loot display is active. OnExecuteComplete then restores the driving
 * UI, and also the minimap if Execute hid it.
 */
using System;
using Assets.Code.Game;
using Assets.Code.Item;
using System.Collections.Generic;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Assets.Code.UI.Managers;
using Assets.Code.Map.Generation;
using Assets.Code.Audio;
using Assets.Code.Loot;
using Assets.Code.Run;
using Assets.Code.Source;

using UnityEngine;

namespace Assets.Code.Map.Triggers
{

  [System.Serializable]
  public class TriggerCacheBhv : TriggerBhv
  {
    [SerializeField] List<StoreInventory> m_lootTables = new List<StoreInventory>();
    public override void Execute()
    {
      SingletonMonoBehaviour<ScreenStackBhv>.Instance.Clear();
      // Records whether this call hid the minimap, so that OnExecuteComplete only shows it again
      // if it was hidden here.
      m_hidMinimap = SingletonMonoBehaviour<CommonUiBhv>.Instance.HideMinimap();
      SingletonMonoBehaviour<GameUIBhv>.Instance.SetDrivingUIActive(false);

      // Needs a TileNodeBhv on this object or one of its parents.
      var hasLoot = GetComponentInParent<TileNodeBhv>().HasLootRewards(); //replace with loot found flag
      var entryLabelKey = "node_interaction_cache_label";
      if (RunBhv.ActiveBiome == Generation.Biome.BiomeType.CAVE)
      {
        entryLabelKey = "node_interaction_caves_cache_label";
      }
      SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowEnterNodeScreen(TriggerCacheLoot, entryLabelKey, hasLoot);
    }

    private void TriggerCacheLoot()
    {
      string locationKey = null;

      if (RunBhv.ActiveBiome == Generation.Biome.BiomeType.CAVE)
      {
        locationKey = "caves";
      }

      SingletonMonoBehaviour<RunBhv>.Instance.LootManager.AddAndShowLoot(GetLootIds(), SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory, LootReason.CACHE, locationKey, SourceType.STORY);

      SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.CacheNodeEngage);
    }

    private List<string> GetLootIds()
    {
      var lootIds = new List<string>();

      foreach (var storeInventory in m_lootTables)
      {
        // Each table id is repeated m_drawQuantity times, so a quantity of 2 yields two draws from
        // that table and 0 yields none.
        for (int i = 0; i < storeInventory.m_drawQuantity; i++)
        {
          lootIds.Add(storeInventory.m_lootTable);
        }
      }

      return lootIds;
    }

    public override bool IsExecuting()
    {
      return SingletonMonoBehaviour<CommonUiBhv>.Instance.IsAnyStoreActive || SingletonMonoBehaviour<CommonUiBhv>.Instance.IsEnterNodeScreenActive || SingletonMonoBehaviour<CommonUiBhv>.Instance.IsLootActive;
    }
    public override void OnExecuteComplete()
    {
      if (m_hidMinimap)
      {
        SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowMinimap();
      }

      SingletonMonoBehaviour<GameUIBhv>.Instance.SetDrivingUIActive(true);
    }
  }
}

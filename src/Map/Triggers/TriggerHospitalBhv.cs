/*
 * Runs a hospital node. Execute registers a node-interior query listener, hides the driving UI and
 * minimap, and shows the enter-node screen; confirming opens the hospital with loot ids and plays
 * its engage sound. The trigger stays executing while either the hospital or the enter-node screen
 * is active. OnExecuteComplete removes the listener and restores the UI.
 */
using System.Collections.Generic;
using Assets.Code.Audio;
using Assets.Code.Audio.Events;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Locale;
using Assets.Code.Map.Generation;
using Assets.Code.Run;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Map.Triggers
{
  [System.Serializable]
  public class TriggerHospitalBhv : TriggerBhv
  {
    /// <summary>
    /// Each entry adds its loot table id as many times as its draw quantity.
    /// </summary>
    [SerializeField] private List<StoreInventory> m_lootTables = new List<StoreInventory>();

    private void AddListeners()
    {
      EventManager.AddListener<QueryIsInNodeInterior>(HandleQueryIsInNodeInterior);
    }

    private void RemoveListeners()
    {
      EventManager.RemoveListener<QueryIsInNodeInterior>(HandleQueryIsInNodeInterior);
    }

    public override void Execute()
    {
      // The listener is added on each execution and removed in OnExecuteComplete, so the two calls
      // must stay paired.
      AddListeners();

      SingletonMonoBehaviour<ScreenStackBhv>.Instance.Clear();
      m_hidMinimap = SingletonMonoBehaviour<CommonUiBhv>.Instance.HideMinimap();
      SingletonMonoBehaviour<GameUIBhv>.Instance.SetDrivingUIActive(false);
      
      System.Action handleConfirm = () =>
      {
        SingletonMonoBehaviour<GameUIBhv>.Instance.SetHeroRibbonsActive(true);
        SingletonMonoBehaviour<GameUIBhv>.Instance.SetHeroRibbonCanvasSortingOverride(true);
        SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowHospital(GetLootIds());
        SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.HospitalNodeEngage);
      };
      bool hasLoot = GetComponentInParent<TileNodeBhv>().HasLootRewards();
      SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowEnterNodeScreen(handleConfirm, "node_interaction_hospital_label", hasLoot);
    }
    
    private List<string> GetLootIds()
    {
      List<string> lootIds = new List<string>();
      // Example: table A with draw 2 and table B with draw 1 give [A, A, B]; a draw quantity of
      // zero or less adds nothing.
      foreach (StoreInventory inventory in m_lootTables)
      {
        for (int i = 0; i < inventory.m_drawQuantity; i++)
        {
          lootIds.Add(inventory.m_lootTable);
        }
      }

      return lootIds;
    }

    public override bool IsExecuting()
    {
      return SingletonMonoBehaviour<CommonUiBhv>.Instance.IsHospitalActive || SingletonMonoBehaviour<CommonUiBhv>.Instance.IsEnterNodeScreenActive;
    }

    public override void OnExecuteComplete()
    {
      RemoveListeners();
      
      if (m_hidMinimap)
      {
        SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowMinimap();
      }

      SingletonMonoBehaviour<GameUIBhv>.Instance.SetDrivingUIActive(true);
      SingletonMonoBehaviour<GameUIBhv>.Instance.SetHeroRibbonCanvasSortingOverride(false);
    }

    private void HandleQueryIsInNodeInterior(QueryIsInNodeInterior query)
    {
      // ORs in the hospital state so a true answer from another handler is never cleared.
      query.m_isInterior |= SingletonMonoBehaviour<CommonUiBhv>.Instance.IsHospitalActive;
    }
  }
}

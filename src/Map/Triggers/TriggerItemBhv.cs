/*
 * Grants loot from one table when executed, adding it to the player inventory as a road-event
 * reward. It plays the pickup effect when the loot manager reports success and stops the effect
 * when the component is disabled.
 */
using System;
using Assets.Code.Item;
using Assets.Code.Loot;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using UnityEngine;

namespace Assets.Code.Map.Triggers
{
  [Serializable]
  public class TriggerItemBhv : TriggerBhv
  {
    /// <summary>
    /// A static list shared by all instances to pass the single table id; it is cleared and
    /// refilled on each Execute.
    /// </summary>
    private static System.Collections.Generic.List<string> LootTableIds = new System.Collections.Generic.List<string>();

    [SerializeField]
    [SearchableText(typeof(LibraryLoot), 30)]
    private string m_lootTableId;

    [SerializeField]
    [Tooltip("Particle System to play when an item is picked up")]
    private ParticleSystem m_pickupVfx = null;

    private void OnDisable()
    {
      if (m_pickupVfx != null)
      {
        m_pickupVfx.Stop(true);
      }
    }

    public override void Execute()
    {
      LootTableIds.Clear();
      LootTableIds.Add(m_lootTableId);
      if (SingletonMonoBehaviour<RunBhv>.Instance.LootManager.AddAndShowLoot(LootTableIds,
          SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory, LootReason.ROAD_EVENT, null, SourceType.DRIVING) &&
        m_pickupVfx != null)
      {
        m_pickupVfx.Play(true);
      }
    }
    
    
  }
}

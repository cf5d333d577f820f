/*
 * Raises or relieves stress on party members when executed, along the same path as the health
 * trigger. It copies the party's actor guids and, unless m_allParty is set, randomly pops entries
 * down to m_numberOfHeros. Then it rolls the chance per member and calls HealStress or ApplyStress
 * with an amount drawn for that member.
 */
using Assets.Code.Campaign;
using Assets.Code.Game;
using Assets.Code.Math;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Map.Triggers
{
  [Serializable]
  public class TriggerChangeStressBhv : TriggerBhv
  {
    [RangeBounds(0, 1000)]
    [SerializeField]private RangeI m_quantity;
    [SerializeField]private bool m_isHeal;
    [SerializeField]private bool m_allParty = true;
    [Conditional("m_allParty", ComparisonType.EQUALS, false, DisablingType.DONT_DRAW)]
    [SerializeField] private uint m_numberOfHeros = 1;
    [Range(0f, 1f)]
    [SerializeField] private float m_chance = 1;

    public override void Execute()
    {
      var partyGuids = new List<uint>(SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(RosterStatusType.PARTY));
      
      if (!m_allParty)
      {
        int maxHeros = partyGuids.Count;
        
        // Pops Count minus m_numberOfHeros guids; with 3 members and m_numberOfHeros 2, one random
        // guid is removed.
        for (uint heroGuidIndex = m_numberOfHeros; heroGuidIndex < maxHeros; ++heroGuidIndex)
        {
          ListUtils.PopRandomValueWithLastSwap(partyGuids, RandomIdentifier.EVENT);
        }
      }
      
      foreach (uint partyMemberGuid in partyGuids)
      {
        if (m_chance >= 1.0f || RandomContainer.GetValue(RandomIdentifier.EVENT) <= m_chance)
        {
          if (m_isHeal)
          {
            // Each member gets its own roll from the quantity range, so amounts can differ between
            // heroes.
            MapMgrBhv.Instance.GetPlayerPartyBhv().HealStress(partyMemberGuid, m_quantity.GetRandomValue(RandomIdentifier.EVENT));
          }
          else
          {
            MapMgrBhv.Instance.GetPlayerPartyBhv().ApplyStress(partyMemberGuid, m_quantity.GetRandomValue(RandomIdentifier.EVENT));
          }
        }
      }
    }
  }
}

/*
 * Adds or removes hero upgrade points for the run when executed: one amount is drawn from the
 * quantity range and applied to the run values with a driving source.
 */
using Assets.Code.Game;
using Assets.Code.Map.Generation;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using System;
using Assets.Code.Loot;
using Assets.Code.Profile;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using UnityEngine.Events;

namespace Assets.Code.Map.Triggers
{
  [Serializable]
  public class TriggerChangeHeroUpgradePoints : TriggerBhv
  {
    [RangeBounds(0, 1000)]
    public RangeI m_quantity;
    public bool m_isHeal;

    public override void Execute()
    {
      int finalQuantity = m_quantity.GetRandomValue(RandomIdentifier.EVENT);
      
      // A false m_isHeal turns the rolled amount negative, e.g. a roll of 5 becomes -5 and removes
      // points.
      if (!m_isHeal)
      {
        finalQuantity *= -1;
      }

      SingletonMonoBehaviour<RunBhv>.Instance.RunValues.ChangeValue(RunValueType.HERO_UPGRADE_POINTS, finalQuantity, SourceType.DRIVING);
    }
  }
}

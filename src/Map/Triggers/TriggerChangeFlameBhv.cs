/*
 * Changes the run's torch value when executed. It rolls an amount from m_quantity with the event
 * random identifier, then adds it when m_isHeal is set and subtracts it otherwise; for example, a
 * roll of 5 without heal gives -5.
 */
using Assets.Code.Game;
using Assets.Code.Item;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using System;
using UnityEngine;


namespace Assets.Code.Map.Triggers
{
  [Serializable]
  public class TriggerChangeFlameBhv : TriggerBhv
  {
    [RangeBounds(0, 1000)]
    public RangeI m_quantity;
    public bool m_isHeal;

    public override void Execute()
    {
      var amount = m_quantity.GetRandomValue(RandomIdentifier.EVENT);
      var changeAmount = m_isHeal ? amount : -amount;
      SingletonMonoBehaviour<RunBhv>.Instance.RunValues.ChangeValue(RunValueType.TORCH, changeAmount, SourceType.DRIVING);
    }
  }
}

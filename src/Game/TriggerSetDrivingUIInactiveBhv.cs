/*
 * Hides the driving UI when a collider enters; nothing is restored on exit.
 */
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Game
{
    public class TriggerSetDrivingUIInactiveBhv : TriggerPresentationBhv
    {
        public override void Execute(Collider other)
        {
            base.Execute(other);
            GameUIBhv.Instance.SetDrivingUIActive(false);
        }
    }
}

/*
 * Data-free signal asset whose identity alone selects a common effect.
 */
using UnityEngine;
using UnityEngine.Timeline;

namespace Assets.Code.Combat.Signals {
   [CreateAssetMenu(menuName = "Ashen Vale/Signals/Common Effect")]
   public class CommonEffectAsset : SignalAsset {
    }
}

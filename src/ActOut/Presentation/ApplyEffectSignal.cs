/*
 * Marker signal asset; when emitted, ActOutPresentationBhv applies the current act out.
 */
using UnityEngine;
namespace Assets.Code.ActOut.Presentation
{
    [CreateAssetMenu(menuName = "TalbeVik/Signals/Apply Effect", fileName = "signal_apply_effect")]
    public class ApplyEffectSignal : UnityEngine.Timeline.SignalAsset
    {

    }
    
}

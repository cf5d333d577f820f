/*
 * Timeline signal asset carrying a bark's Loc Id and its display type, both set in the inspector
 * and exposed as read-only properties.
 */
using Assets.Code.Bark;
using UnityEngine;
using UnityEngine.Timeline;

namespace Assets.Code.Combat.Signals
{
    [CreateAssetMenu(fileName = "BarkSignal", menuName = "TalbeVik/Signals/Bark")]
    public class BarkSignalAsset : SignalAsset
    {
        public string BarkLocId => m_BarkLocId;
        public SelectionBarkDisplayType BarkDisplayType => m_BarkDisplayType;

        [SerializeField, Tooltip("The Loc Id to use for this bark")]
        string m_BarkLocId = "";

        [SerializeField, Tooltip("The Display Type to use for this bark")]
        SelectionBarkDisplayType m_BarkDisplayType;
    }
}

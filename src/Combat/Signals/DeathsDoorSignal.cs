/*
 * Timeline signal asset marking either an enter or a return transition, chosen in the inspector
 * and read through TransitionType.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Combat.Signals {
    [CreateAssetMenu(menuName = "Ashen Vale/Signals/Deaths Door")]
    public class DeathsDoorSignal : SignalAsset {
        public enum Transition {
            Enter,
            Return,
        }

        [SerializeField]
        Transition m_TransitionType;

        public Transition TransitionType { get { return m_TransitionType; } }
    }
}

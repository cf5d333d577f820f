/*
 * Timeline signal asset that marks a point in a timeline as either a transition-in or a
 * transition-out checkpoint, exposed read-only through checkpointType.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Combat.Signals {
    [CreateAssetMenu(fileName = "CheckpointSignal", menuName = "Ashen Vale/Signals/Checkpoint")]
    public class CheckpointSignal : SignalAsset {
        public enum CheckpointType {
            TransitionIn,
            TransitionOut,
        }

        [SerializeField]
        private CheckpointType m_CheckpointType;
        public CheckpointType checkpointType { get { return m_CheckpointType; } }
    }
}

/*
 * Carries one clip's fixed offset into the graph. Create stores it on the new behaviour, and
 * CameraOffsetMixer reads it every frame.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Assets.Code.Gfx.Timeline
{
    public class CameraOffsetPlayable : PlayableBehaviour
    {
        public Vector3 CameraOffset { get; private set; }

        public static ScriptPlayable<CameraOffsetPlayable> Create(PlayableGraph graph, Vector3 cameraOffset)
        {
            var playable = ScriptPlayable<CameraOffsetPlayable>.Create(graph);
            playable.GetBehaviour().CameraOffset = cameraOffset;
            return playable;
        }
    }
}

/*
 * Runtime behaviour behind a physics force clip that pushes a Rigidbody at a point given in the
 * body's local space. Create returns a null playable when the body is not in play mode, so nothing
 * is pushed in the editor. Impulse and VelocityChange apply the whole force once when the clip
 * starts. Force and Acceleration apply it on every processed frame, shaped by a curve over the
 * clip's local time.
 */
using Assets.Code.Gfx.Physics;
using UnityEngine;
using UnityEngine.Playables;

namespace Assets.Code.Gfx.Timeline
{
    // A PlayableBehaviour is the runtime representation behind the timeline clips on a level.
    // It gets created by the PhysicsForcePlayableAsset, stores the script parameters,
    // and processes the clips
    public class PhysicsForcePlayable : PlayableBehaviour
    {
        private AnimationCurve m_forceCurve;
        private Vector3 m_force;
        private Vector3 m_forcePosition;
        private ForceMode m_forceMode;
        private Rigidbody m_rigidbody;
        private Coroutine m_physicsCoroutine;
        private FixedUpdateCoroutineHostBhv m_fixedUpdateCoroutineHostBhv;

        public static ScriptPlayable<PhysicsForcePlayable> Create(PlayableGraph graph, Rigidbody rigidbody, Vector3 force, Vector3 forcePosition, ForceMode forceMode, AnimationCurve forceCurve)
        {
            if (!Application.IsPlaying(rigidbody))
            {
                return ScriptPlayable<PhysicsForcePlayable>.Null;
            }

            var handle = ScriptPlayable<PhysicsForcePlayable>.Create(graph);
            var forcePlayable = handle.GetBehaviour();

            forcePlayable.m_force = force;
            forcePlayable.m_forcePosition = forcePosition;
            forcePlayable.m_forceMode = forceMode;
            forcePlayable.m_rigidbody = rigidbody;
            forcePlayable.m_forceCurve = forceCurve;

            return handle;
        }

        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            // Only the one-shot modes act here; Force and Acceleration do nothing on play and are
            // handled in ProcessFrame.
            switch(m_forceMode)
            {
                case ForceMode.VelocityChange:
                case ForceMode.Impulse:
                    m_rigidbody.AddForceAtPosition(m_force, GetForcePosition(), m_forceMode);
                    break;
            }
        }

        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            if (m_physicsCoroutine != null && m_fixedUpdateCoroutineHostBhv != null)
            {
                m_fixedUpdateCoroutineHostBhv.StopCoroutine(m_physicsCoroutine);
            }

            m_physicsCoroutine = null;
            m_fixedUpdateCoroutineHostBhv = null;
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            switch(m_forceMode)
            {
                case ForceMode.Force:
                case ForceMode.Acceleration:
                    var time = (float)playable.GetTime();
                    // For example, force (0,10,0), a curve value of 0.5 at this time, a frame
                    // delta of 1/30 and a fixed step of 1/60 give 10 × 0.5 × 2 = (0,10,0).
                    var scaledForce = m_force * m_forceCurve.Evaluate(time) * (info.deltaTime / Time.fixedDeltaTime);
                    // The force is applied once per evaluated frame, scaled by the frame's share of a
                    // physics step, so the total push does not depend on the frame rate.
                    m_rigidbody.AddForceAtPosition(scaledForce, GetForcePosition(), m_forceMode);
                    break;
            }
        }

        private Vector3 GetForcePosition()
        {
            // Converted to world space on each call, so the point follows the body's current pose.
            return m_rigidbody.transform.TransformPoint(m_forcePosition);
        }
    }
}

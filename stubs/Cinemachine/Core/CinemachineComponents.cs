// Stand-in for Cinemachine: target groups, dolly tracks on paths and impulses; they keep their values and compute positions.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineTargetGroup : MonoBehaviour
    {
        [Serializable]
        public struct Target { public Transform target; public float weight; public float radius; }

        [SerializeField] public Target[] m_Targets = new Target[0];

        int FindMember(Transform t)
        {
            for (int i = 0; i < m_Targets.Length; i++) if (m_Targets[i].target == t) return i;
            return -1;
        }

        public void AddMember(Transform t, float weight, float radius)
        {
            int i = FindMember(t);
            if (i < 0) { Array.Resize(ref m_Targets, m_Targets.Length + 1); i = m_Targets.Length - 1; }
            m_Targets[i] = new Target { target = t, weight = weight, radius = radius };
        }

        public void RemoveMember(Transform t)
        {
            int i = FindMember(t);
            if (i < 0) return;
            var list = new List<Target>(m_Targets);
            list.RemoveAt(i);
            m_Targets = list.ToArray();
        }
    }

    public abstract class CinemachinePathBase : MonoBehaviour
    {
        public enum PositionUnits { PathUnits, Distance, Normalized }

        internal abstract float MinPos { get; }
        internal abstract float MaxPos { get; }
        internal abstract bool Looped { get; }
        internal abstract Vector3 EvaluateLocalPosition(float pos);

        internal Vector3 EvaluatePosition(float pos) => transform.TransformPoint(EvaluateLocalPosition(pos));

        /// <summary>
        /// Length is approximated with 10 straight segments per path unit, and Distance units
        /// assume even spacing along the path. Cinemachine's path uses a distance cache built at
        /// its resolution setting.
        /// </summary>
        float PathLength
        {
            get
            {
                float len = 0; const int steps = 10;
                Vector3 p = EvaluatePosition(MinPos);
                for (float x = MinPos + 1f / steps; x <= MaxPos + 1e-4f; x += 1f / steps) { var q = EvaluatePosition(x); len += Vector3.Distance(p, q); p = q; }
                return len;
            }
        }

        internal float ToNativePathUnits(float pos, PositionUnits units)
        {
            switch (units)
            {
                case PositionUnits.Normalized: return Mathf.Lerp(MinPos, MaxPos, Looped ? Mathf.Repeat(pos, 1f) : Mathf.Clamp01(pos));
                case PositionUnits.Distance:
                    {
                        float total = PathLength;
                        return total <= 0 ? MinPos : ToNativePathUnits(pos / total, PositionUnits.Normalized);
                    }
                default: return Looped ? MinPos + Mathf.Repeat(pos - MinPos, MaxPos - MinPos) : Mathf.Clamp(pos, MinPos, MaxPos);
            }
        }

        public Vector3 EvaluatePositionAtUnit(float pos, PositionUnits units) => EvaluatePosition(ToNativePathUnits(pos, units));
    }

    // Places the camera on its path at the path position (plus the follow offset).
    public class CinemachineTrackedDolly : CinemachineComponentBase
    {
        [Serializable]
        public struct AutoDolly
        {
            public bool m_Enabled; public float m_PositionOffset;
        }

        [SerializeField] public CinemachinePathBase m_Path;
        [SerializeField] public float m_PathPosition;
        [SerializeField] public CinemachinePathBase.PositionUnits m_PositionUnits = CinemachinePathBase.PositionUnits.PathUnits;
        [SerializeField] public AutoDolly m_AutoDolly;

        internal override CinemachineCore.Stage Stage => CinemachineCore.Stage.Body;

        internal override void MutateCameraState(ref CameraState curState, float deltaTime)
        {
            if (m_Path == null) return;
            float pos = m_PathPosition;
            if (m_AutoDolly.m_Enabled && FollowTarget != null)
            {
                float best = m_Path.MinPos, bestD = float.MaxValue;
                int steps = 5 * Math.Max(1, Mathf.CeilToInt(m_Path.MaxPos - m_Path.MinPos));
                for (int i = 0; i <= steps; i++)
                {
                    float x = Mathf.Lerp(m_Path.MinPos, m_Path.MaxPos, (float)i / steps);
                    float d = (m_Path.EvaluatePosition(x) - FollowTarget.position).sqrMagnitude;
                    if (d < bestD) { bestD = d; best = x; }
                }
                // The found point replaces the stored position and switches the units to path
                // units. Cinemachine converts the point back into the chosen units before adding
                // the offset, and searches within a radius around the previous position.
                pos = best + m_AutoDolly.m_PositionOffset;
                m_PathPosition = pos;
                m_PositionUnits = CinemachinePathBase.PositionUnits.PathUnits;
            }
            // Only the position is set here. Cinemachine's tracked dolly also damps it and can
            // take the orientation from the path.
            curState.RawPosition = m_Path.EvaluatePositionAtUnit(pos, m_PositionUnits);
        }
    }

    public abstract class SignalSourceAsset : ScriptableObject { }

    public class CinemachineImpulseManager
    {
        [Serializable]
        public struct EnvelopeDefinition
        {
            public float m_AttackTime, m_SustainTime, m_DecayTime;
            internal static EnvelopeDefinition Default() => new EnvelopeDefinition { m_DecayTime = 0.7f, m_SustainTime = 0.2f };
            internal float Duration => m_AttackTime + m_SustainTime + m_DecayTime;
        }

        // An impulse in progress: kept until its envelope ends; nothing shakes here.
        internal sealed class ImpulseEvent
        {
            public float m_StartTime;
            public EnvelopeDefinition m_Envelope;
            public SignalSourceAsset m_SignalSource;
            public Vector3 m_Position, m_Velocity;
            public bool Expired => Time.time > m_StartTime + m_Envelope.Duration;
        }

        static CinemachineImpulseManager s_Instance;
        public static CinemachineImpulseManager Instance => s_Instance ??= new CinemachineImpulseManager();
        readonly List<ImpulseEvent> m_Events = new List<ImpulseEvent>();

        internal void AddImpulseEvent(ImpulseEvent e) { m_Events.RemoveAll(x => x.Expired); m_Events.Add(e); }
    }

    [Serializable]
    public class CinemachineImpulseDefinition
    {
        public SignalSourceAsset m_RawSignal;
        public float m_AmplitudeGain = 1f;
        public CinemachineImpulseManager.EnvelopeDefinition m_TimeEnvelope = CinemachineImpulseManager.EnvelopeDefinition.Default();

        internal void CreateEvent(Vector3 position, Vector3 velocity)
        {
            var env = m_TimeEnvelope;
            CinemachineImpulseManager.Instance.AddImpulseEvent(new CinemachineImpulseManager.ImpulseEvent
            {
                m_StartTime = Time.time, m_Envelope = env, m_SignalSource = m_RawSignal,
                m_Position = position, m_Velocity = velocity * m_AmplitudeGain
            });
        }
    }

    public class CinemachineImpulseSource : MonoBehaviour
    {
        [SerializeField] public CinemachineImpulseDefinition m_ImpulseDefinition = new CinemachineImpulseDefinition();
        [SerializeField] public Vector3 m_DefaultVelocity = Vector3.down;

        public void GenerateImpulse(float force) => m_ImpulseDefinition?.CreateEvent(transform.position, m_DefaultVelocity * force);
    }
}

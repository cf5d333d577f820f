// Stand-in for Cinemachine: camera state and lens values, with their blends (kept and interpolated, never drawn).
using System;
using UnityEngine;

namespace Cinemachine
{
    [Serializable]
    public struct LensSettings
    {
        public float FieldOfView, NearClipPlane, FarClipPlane;
        public static LensSettings Default => new LensSettings { FieldOfView = 40f, NearClipPlane = 0.1f, FarClipPlane = 5000f };
        /// <summary>
        /// The aspect is worked out here from the screen size, falling back to 1 when the height is
        /// 0. In Cinemachine the aspect is a stored lens value, set from the brain's output camera.
        /// </summary>
        public float Aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
        internal static LensSettings Lerp(LensSettings a, LensSettings b, float t) => new LensSettings
        {
            FieldOfView = Mathf.Lerp(a.FieldOfView, b.FieldOfView, t),
            NearClipPlane = Mathf.Lerp(a.NearClipPlane, b.NearClipPlane, t),
            FarClipPlane = Mathf.Lerp(a.FarClipPlane, b.FarClipPlane, t)
        };
    }

    public struct CameraState
    {
        public LensSettings Lens;
        public Vector3 RawPosition, PositionCorrection;
        public Quaternion RawOrientation, OrientationCorrection;

        public static CameraState Default => new CameraState
        {
            Lens = LensSettings.Default, RawPosition = Vector3.zero, RawOrientation = Quaternion.identity,
            PositionCorrection = Vector3.zero, OrientationCorrection = Quaternion.identity
        };

        public Vector3 CorrectedPosition => RawPosition + PositionCorrection;
        public Quaternion CorrectedOrientation => RawOrientation * OrientationCorrection;
        public Vector3 FinalPosition => CorrectedPosition;
        /// <summary>
        /// This equals the corrected orientation in this stub. Cinemachine also rolls the final
        /// orientation by the lens Dutch angle, a value this stub's lens does not have.
        /// </summary>
        public Quaternion FinalOrientation => CorrectedOrientation;

        public static CameraState Lerp(CameraState a, CameraState b, float t)
        {
            t = Mathf.Clamp01(t);
            return new CameraState
            {
                Lens = LensSettings.Lerp(a.Lens, b.Lens, t),
                RawPosition = Vector3.Lerp(a.RawPosition, b.RawPosition, t),
                PositionCorrection = Vector3.Lerp(a.PositionCorrection, b.PositionCorrection, t),
                RawOrientation = Quaternion.Slerp(a.RawOrientation, b.RawOrientation, t),
                OrientationCorrection = Quaternion.Slerp(a.OrientationCorrection, b.OrientationCorrection, t)
            };
        }
    }

    [Serializable]
    public struct CinemachineBlendDefinition
    {
        public enum Style { Cut, EaseInOut, EaseIn, EaseOut, HardIn, HardOut, Linear }
        public Style m_Style;
        public float m_Time;
        public CinemachineBlendDefinition(Style style, float time) { m_Style = style; m_Time = time; }
        internal float BlendTime => m_Style == Style.Cut ? 0 : m_Time;

        public AnimationCurve BlendCurve
        {
            get
            {
                switch (m_Style)
                {
                    case Style.Linear: return AnimationCurve.Linear(0, 0, 1, 1);
                    case Style.EaseIn: return new AnimationCurve(new Keyframe(0, 0, 0, 0), new Keyframe(1, 1, 2, 2));
                    case Style.EaseOut: return new AnimationCurve(new Keyframe(0, 0, 2, 2), new Keyframe(1, 1, 0, 0));
                    case Style.HardIn: return new AnimationCurve(new Keyframe(0, 0, 0, 0), new Keyframe(1, 1, 3, 3));
                    case Style.HardOut: return new AnimationCurve(new Keyframe(0, 0, 3, 3), new Keyframe(1, 1, 0, 0));
                    case Style.Cut: return AnimationCurve.Linear(0, 1, 1, 1);
                    default: return AnimationCurve.EaseInOut(0, 0, 1, 1);
                }
            }
        }
    }

    public class CinemachineBlend
    {
        public ICinemachineCamera CamA { get; }
        public ICinemachineCamera CamB { get; }
        readonly AnimationCurve BlendCurve;
        readonly float Duration;
        internal float TimeInBlend;
        internal float? OverrideWeight;

        internal CinemachineBlend(ICinemachineCamera a, ICinemachineCamera b, AnimationCurve curve, float duration)
        {
            CamA = a; CamB = b; BlendCurve = curve; Duration = duration;
        }

        public float BlendWeight
        {
            get
            {
                if (OverrideWeight.HasValue) return OverrideWeight.Value;
                if (Duration <= 0) return 1f;
                float x = Mathf.Clamp01(TimeInBlend / Duration);
                // A null curve yields the plain time fraction here, so the blend is linear.
                // Cinemachine returns a weight of 1 for a missing curve, so such a blend acts as a
                // cut.
                return BlendCurve == null ? x : Mathf.Clamp01(BlendCurve.Evaluate(x));
            }
        }
        public bool IsValid => (CamA != null && CamA.IsValid) || (CamB != null && CamB.IsValid);
        public bool IsComplete => !OverrideWeight.HasValue && TimeInBlend >= Duration;

        public CameraState State
        {
            get
            {
                if (CamA == null || !CamA.IsValid) return CamB != null && CamB.IsValid ? CamB.State : CameraState.Default;
                if (CamB == null || !CamB.IsValid) return CamA.State;
                return CameraState.Lerp(CamA.State, CamB.State, BlendWeight);
            }
        }

        public string Description =>
            $"{(CamB != null && CamB.IsValid ? CamB.Name : "(none)")} {(int)(BlendWeight * 100f)}% from {(CamA != null && CamA.IsValid ? CamA.Name : "(none)")}";
    }
}

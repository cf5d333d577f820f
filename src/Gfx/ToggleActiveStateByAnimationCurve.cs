/*
 * Shows or hides its GameObject from an animation curve value received through
 * IAnimationCurveReceiver, compared against a threshold that m_Invert flips. At Start and under
 * timeline control the object takes the default state: hidden normally, shown when inverted.
 */
using Assets.Code.Rendering.MaterialPropertyBlocks;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Gfx {
    [AddComponentMenu("TalbeVik/Animation/Toggle Active State By Animation Curve")]
    public class ToggleActiveStateByAnimationCurve : MonoBehaviour, IAnimationCurveReceiver {
        int m_CurveId = -1;

        [SerializeField]
        [Tooltip("Value must be this or above to enable this GameObject")]
        float m_VisibilityMinimum = 1.0f;

        [SerializeField] [HideInInspector] string m_CurveName;

        [SerializeField]
        [Tooltip("Inverts the visibility condition")]
        bool m_Invert;

        void Start() {
            gameObject.SetActive(m_Invert);
        }

        /// <summary>
        /// Runs in the editor and refreshes the cached hash when the name changes; at runtime
        /// CurveId hashes lazily, with -1 meaning not yet hashed.
        /// </summary>
        void OnValidate() {
            m_CurveId = Animator.StringToHash(m_CurveName);
        }
        
        public int CurveId {
            get {
                if (m_CurveId == -1 && !string.IsNullOrEmpty(m_CurveName)) {
                    m_CurveId = Animator.StringToHash(m_CurveName);
                }

                return m_CurveId;
            }
        }

        public void UpdateCurveValue(float value) {
            var previousState = gameObject.activeSelf;
            // e.g. with the default minimum of 1.0, a value of 0.99 hides the object and 1.0 shows
            // it; with m_Invert set it is the reverse.
            bool newState = value >= m_VisibilityMinimum;

            if (m_Invert) {
                newState = !newState;
            }

            if (previousState != newState) {
                gameObject.SetActive(newState);
            }
        }

        public void OnTimelineControlChanged(float value, bool isTimelineControlled) {
            if (isTimelineControlled) {
                gameObject.SetActive(m_Invert);
            } else {
                UpdateCurveValue(value);
            }
        }
    }
}

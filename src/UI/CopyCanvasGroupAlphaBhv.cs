/*
 * Each LateUpdate sets this object's CanvasGroup alpha to the highest alpha among the listed
 * canvas groups that are non-null, active and enabled. This object is therefore visible whenever
 * any of them is, and its alpha falls to 0 when none qualify.
 */
using UnityEngine;
using UnityEngine.Assertions;

namespace Assets.Code.UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public class CopyCanvasGroupAlphaBhv : MonoBehaviour
    {
        [SerializeField] private CanvasGroup[] m_CanvasGroups = new CanvasGroup[0];

        private CanvasGroup m_MyCanvasGroup;
        /// <summary>
        /// Looked up on first use and then cached; RequireComponent keeps the CanvasGroup present.
        /// </summary>
        private CanvasGroup myCanvasGroup
        {
            get
            {
                if (m_MyCanvasGroup == null)
                {
                    m_MyCanvasGroup = GetComponent<CanvasGroup>();
                }

                return m_MyCanvasGroup;
            }
        }

        void LateUpdate()
        {
            var newAlpha = 0f;

            foreach (var canvasGroup in m_CanvasGroups)
            {
                if (canvasGroup != null && canvasGroup.isActiveAndEnabled && canvasGroup.alpha > newAlpha)
                {
                    newAlpha = canvasGroup.alpha;
                }
            }

            // Writes only when the value differs beyond float tolerance.
            if (!Mathf.Approximately(myCanvasGroup.alpha, newAlpha))
            {
                myCanvasGroup.alpha = newAlpha;
            }
        }
    }
}

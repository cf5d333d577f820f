using UnityEngine;

namespace Assets.Code.UI 
{
    /// <summary>
    /// Disable CanvasGroup raycasts if it's not completely visible.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class DisableCanvasGroupRaycastsWhileTransparentBhv : MonoBehaviour
    {
        private CanvasGroup m_CanvasGroup;

        /// <summary>
        /// Cached in OnEnable because LateUpdate runs every frame; RequireComponent keeps the
        /// lookup from returning null.
        /// </summary>
        private void OnEnable()
        {
            m_CanvasGroup = GetComponent<CanvasGroup>();
        }

        private void LateUpdate()
        {
            //if we are not fully visible, don't allow interaction
            var isVisible = m_CanvasGroup.alpha > 0.95f;
            // 0.95 rather than 1 so a fade that stops just short of full alpha still accepts
            // input; any lower alpha blocks both raycasts and interaction.
            m_CanvasGroup.blocksRaycasts = isVisible;
            m_CanvasGroup.interactable = isVisible;
        }
    }
}

/*
 * Keeps this object's uniform local scale equal to the parent canvas's scale factor, or by default
 * its inverse. The scale is recomputed on enable, when children change and when the screen size
 * changes.
 */
using Assets.Code.Inputs;
using Assets.Code.Library;
using Assets.Code.Platform;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    [ExecuteAlways]
    public class SetToCanvasScaleBhv : MonoBehaviour
    {
        #region Variables

        // Cached values
        private Canvas m_CachedCanvas;

        /// <summary>
        /// Starting at -1 makes the first Update differ from any real screen size.
        /// </summary>
        private int m_LastScreenHeight = -1;
        private int m_LastScreenWidth = -1;

        #endregion

        #region Serialized Properties

        [SerializeField, Tooltip("If true the inverse of the canvas scale is applied")]
        private bool m_InvertScale = true;

        #endregion

        void OnEnable()
        {
            m_CachedCanvas = GetComponentInParent<Canvas>();
            UpdateScale();
        }

        // If we have children a more complicated set up then our in ui data contexts we can use a change of structure to resync
        void OnTransformChildrenChanged()
        {
            m_CachedCanvas = GetComponentInParent<Canvas>();
            UpdateScale();
        }

        void Update()
        {
            if (Screen.width != m_LastScreenWidth || Screen.height != m_LastScreenHeight)
            {
                UpdateScale();
            }
        }

        private void UpdateScale()
        {
            if (m_CachedCanvas == null)
            {
                return;
            }

            float scale = m_CachedCanvas.scaleFactor;
            if(m_InvertScale)
            {
                // Inverting cancels the canvas scaling: a scale factor of 2 gives a local scale of
                // 0.5.
                scale = 1f / scale;
            }
            transform.localScale = Vector3.one * scale;

            // The size is recorded only after a successful update, so without a canvas Update
            // keeps retrying each frame.
            m_LastScreenWidth = Screen.width;
            m_LastScreenHeight = Screen.height;
        }

    }
}

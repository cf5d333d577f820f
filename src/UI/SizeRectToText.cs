/*
 * Resizes this object's RectTransform to the rendered size of a TextMeshPro text plus a fixed
 * offset. The resize runs in LateUpdate when the component is marked dirty or the text has
 * changed.
 */
using Assets.Code.Actor;
using TMPro;
using UnityEngine;

namespace Assets.Code.UI
{
    [ExecuteInEditMode]
    public class SizeRectToText: MonoBehaviour
    {
        #region Serialized Variables
        [SerializeField]
        private TMP_Text m_TextTarget;
        [SerializeField]
        private Vector2 m_SizeOffset;

        #endregion

        #region Variables
        private RectTransform m_RectTransform;
        private string m_LastTextValue;
        bool isDirty = true;

        #endregion

        #region MonoBehaviour method overrides

        private void OnEnable()
        {
            isDirty = true;
        }

        private void OnValidate()
        {
            isDirty = true;
        }

        private void LateUpdate()
        {
            if (m_TextTarget == null)
            {
                return;
            }

            if(!isDirty && m_LastTextValue == m_TextTarget.text)
            {
                return;
            }

            m_LastTextValue = m_TextTarget.text;

            if (m_RectTransform == null)
            {
                m_RectTransform = (RectTransform)transform;
            }

            // Empty or null text gives zero size, so the rect is just the offset; rendered text of
            // 120 by 30 with an offset of 20 by 10 gives a rect of 140 by 40.
            Vector2 textSize = string.IsNullOrEmpty(m_TextTarget.text) ? Vector2.zero : m_TextTarget.GetRenderedValues(true);
            m_RectTransform.sizeDelta = textSize + m_SizeOffset;
        }

        #endregion
    }
}

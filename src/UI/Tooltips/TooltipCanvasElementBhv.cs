/*
 * Base canvas element for tooltip panels. It holds the tooltip text and writes it to the data
 * context and the first text label among its children, deferring the write while the object is
 * inactive. It also lets callers cap the width of the listed content size fitters, or force a
 * width through the listed layout elements.
 */
using Assets.Code.Data;
using Assets.Code.UI.Elements;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI.Tooltips
{
    public class TooltipCanvasElementBhv : UiBaseBhv
    {
        public void SetText(string text)
        {
            m_text = text;
            m_needsToUpdateText = true;
            // When the object is inactive the pending flag stays set, and a later UpdateText call
            // applies the text.
            if (gameObject.activeSelf)
                UpdateText();
        }

        public bool UpdateText()
        {
            bool wasStuffUpdated = false;
            // The flag makes repeated UpdateText calls apply the same text only once.
            if (m_needsToUpdateText)
            {
                m_dataContextBhv.SetStringValue("tooltip_text", m_text);
                GetComponentInChildren<TextMeshProUGUI>().text = m_text;
                m_needsToUpdateText = false;
            }
            return wasStuffUpdated;
        }

        protected override void Awake()
        {
            base.Awake();
        }

        public void SetMaxWidth(float maxWidth)
        {
            // A null fitter list is tolerated; every listed fitter gets the same maximum width.
            if (m_contentSizeFitterMaxList != null)
            {
                foreach(ContentSizeFitterWithMax fitter in m_contentSizeFitterMaxList)
                {
                    fitter.MaxWidth = maxWidth;
                }
            }
        }
        public void SetForceWidth(float forcedWidth)
        {
            if (m_contentSizeFitterMaxList != null)
            {
                foreach (LayoutElement element in m_layoutElementForcedWidthList)
                {
                    // A positive width enables each layout element with that preferred width. Zero
                    // or a negative value disables them, so 0 restores the natural width.
                    if (forcedWidth > 0f)
                    {
                        element.enabled = true;
                        element.preferredWidth = forcedWidth;
                    }
                    else
                    {
                        element.enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Protected so subclasses can write their own keys, such as the skill and reward text.
        /// </summary>
        [SerializeField] protected DataContextBhv m_dataContextBhv;
        [SerializeField] private List<ContentSizeFitterWithMax> m_contentSizeFitterMaxList;
        [SerializeField] private List<LayoutElement> m_layoutElementForcedWidthList;

        private string m_text;
        private bool m_needsToUpdateText;
    }
}

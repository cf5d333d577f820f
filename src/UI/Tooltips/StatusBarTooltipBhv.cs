/*
 * Status bar tooltip that fills a localized format string with the current and maximum values and
 * sends it to the canvas. Hover starts only after Populate has produced text.
 */
using Assets.Code.Locale;
using Assets.Code.UI.Canvases;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.UI.Tooltips
{
    public class StatusBarTooltipBhv : TooltipUiBhv
    {
        public void Populate(int current, int max)
        {
            // Current is floored at 0 unless negatives are allowed. For example, -5 shows as 0, or
            // as -5 when m_DisplayNegativeValue is set, because Int32.MinValue lets any value
            // through. Max is never clamped.
            int clamped = Mathf.Max(m_DisplayNegativeValue ? System.Int32.MinValue : 0, current);
            m_text = string.Format(
                Singleton<Localization>.Instance.GetString(m_statusLocKey), clamped, max);
            SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetTooltipText(this, m_text);
        }

        public override void OnHoverStarted()
        {
            if (!string.IsNullOrEmpty(m_text))
            {
                base.OnHoverStarted();
            }
        }

        [Header("Status Bar Tooltip")]
        [SerializeField] private string m_statusLocKey;
        [SerializeField] private bool m_DisplayNegativeValue;

        private string m_text;
    }
}

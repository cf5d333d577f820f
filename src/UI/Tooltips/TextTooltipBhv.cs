/*
 * Plain text tooltip. Populate stores the text and passes it to the canvas, hover starts only when
 * text is set, and Reset clears it.
 */
using Assets.Code.UI.Canvases;
using Assets.Code.Utils;

namespace Assets.Code.UI.Tooltips
{
    public class TextTooltipBhv : TooltipUiBhv
    {
        public void Reset()
        {
            m_text = null;
        }

        public bool HasText()
        {
          return !string.IsNullOrEmpty(m_text);
        }

        public void Populate(string text)
        {
            // When no canvas exists the text is not stored either, so HasText stays false.
            if (SingletonMonoBehaviour<TooltipCanvasUiBhv>.HasInstance(false))
            {
                m_text = text;
                SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetTooltipText(this, m_text);
            }
        }

        public override void OnHoverStarted()
        {
            if (!string.IsNullOrEmpty(m_text))
            {
                base.OnHoverStarted();
            }
        }

        private string m_text;
    }
}

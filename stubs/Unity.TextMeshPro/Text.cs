// Stand-in for Unity.TextMeshPro: text components keep and return their text and style; nothing is drawn.
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum FontStyles { Normal, Bold, Strikethrough }

    public enum TextAlignmentOptions { TopLeft, Left, Right }

    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex s_Tags = new Regex("<[^<>]*>");

        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected Material m_sharedMaterial;
        [SerializeField] protected float m_fontSize = 36;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected int m_maxVisibleCharacters = 99999;
        private Material m_fontMaterial;

        public virtual string text
        {
            get => m_text;
            set { value ??= string.Empty; if (m_text == value) return; m_text = value; havePropertiesChanged = true; SetLayoutDirty(); }
        }
        public void SetText(string sourceText) => text = sourceText;

        /// <summary>
        /// Every span between angle brackets is removed when rich text is on, even one that names
        /// no tag TextMeshPro knows. TextMeshPro itself removes only the tags it recognizes and
        /// shows the rest as text.
        /// </summary>
        public string GetParsedText() => richText ? s_Tags.Replace(m_text ?? "", "") : m_text ?? "";

        public virtual Material fontSharedMaterial { get => m_sharedMaterial; set => m_sharedMaterial = value; }
        public virtual Material fontMaterial
        {
            get
            {
                if (m_fontMaterial == null && m_sharedMaterial != null) m_fontMaterial = new Material(m_sharedMaterial);
                return m_fontMaterial != null ? m_fontMaterial : m_sharedMaterial;
            }
            set { m_fontMaterial = value; m_sharedMaterial = value; }
        }
        public override Material material { get => fontSharedMaterial != null ? fontSharedMaterial : base.material; set => fontSharedMaterial = value; }
        public float fontSize { get => m_fontSize; set { m_fontSize = value; SetLayoutDirty(); } }
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
        public bool richText { get; set; } = true;
        public int maxVisibleCharacters { get => m_maxVisibleCharacters; set => m_maxVisibleCharacters = value; }
        public bool havePropertiesChanged { get; set; }


        // Plain measure: each visible character is half the font size wide; lines are 1.2 font sizes high.
        public virtual float preferredWidth => TextMeasure.Width(GetParsedText(), m_fontSize);
        public virtual float preferredHeight => TextMeasure.Height(GetParsedText(), m_fontSize);
        public Vector2 GetRenderedValues(bool onlyVisibleCharacters)
        {
            string p = GetParsedText();
            if (onlyVisibleCharacters && m_maxVisibleCharacters < p.Length) p = p.Substring(0, Mathf.Max(0, m_maxVisibleCharacters));
            return new Vector2(TextMeasure.Width(p, m_fontSize), TextMeasure.Height(p, m_fontSize));
        }
    }

    [RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer)), ExecuteAlways, DisallowMultipleComponent]
    public class TextMeshProUGUI : TMP_Text, ILayoutElement
    {
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0;
        public virtual float flexibleWidth => -1;
        public virtual float minHeight => 0;
        public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => 0;
    }
}

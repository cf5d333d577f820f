// Stand-in for UnityEngine.UI: graphics (Image, RawImage, Text, masks, effects) keep their values; GraphicRaycaster hit-tests rects.
using System.Collections.Generic;
using UnityEngine.EventSystems;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Unity.TextMeshPro")]

namespace UnityEngine.UI
{
    public class CanvasUpdateRegistry
    {
        // Layout is rebuilt on the spot (LayoutRebuilder), so this is true only while such a rebuild runs.
        internal static bool s_RebuildingLayout;
        public static bool IsRebuildingLayout() => s_RebuildingLayout;
    }

    public interface IMaterialModifier { Material GetModifiedMaterial(Material baseMaterial); }

    [RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_DefaultUI;
        public static Material defaultGraphicMaterial => s_DefaultUI ??= new Material(Shader.Find("UI/Default"));

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        private CanvasRenderer m_CanvasRenderer;

        public virtual Color color { get => m_Color; set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public virtual Material defaultMaterial => defaultGraphicMaterial;
        public virtual Material material { get => m_Material != null ? m_Material : defaultMaterial; set { if (m_Material == value) return; m_Material = value; SetMaterialDirty(); } }
        public virtual Material materialForRendering
        {
            get
            {
                Material m = material;
                foreach (IMaterialModifier mod in GetComponents<IMaterialModifier>())
                    if (!(mod is Behaviour b) || b.isActiveAndEnabled) m = mod.GetModifiedMaterial(m);
                return m;
            }
        }
        public RectTransform rectTransform => transform as RectTransform;
        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null) m_CanvasRenderer = GetComponent<CanvasRenderer>();
                if (m_CanvasRenderer == null) m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                return m_CanvasRenderer;
            }
        }

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetLayoutDirty() { if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }
        /// <summary>
        /// This does nothing here. Unity queues the graphic for a rebuild in CanvasUpdateRegistry
        /// and calls its dirty callbacks.
        /// </summary>
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        /// <summary>
        /// This only checks isActiveAndEnabled. Unity's version also asks ICanvasRaycastFilter
        /// components and canvas groups up the hierarchy.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) => isActiveAndEnabled;

        // Fades finish at once: the renderer takes the target colour immediately.
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            Color c = canvasRenderer.GetColor();
            if (useRGB) { c.r = targetColor.r; c.g = targetColor.g; c.b = targetColor.b; }
            if (useAlpha) c.a = targetColor.a;
            canvasRenderer.SetColor(c);
        }
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);

        protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }
    }

    public abstract class MaskableGraphic : Graphic, IMaterialModifier
    {
        /// <summary>
        /// This returns the base material unchanged. Unity gives a stencil material when the
        /// graphic is maskable and sits under a Mask.
        /// </summary>
        public virtual Material GetModifiedMaterial(Material baseMaterial) => baseMaterial;
    }

    public class Image : MaskableGraphic, ILayoutElement
    {
        /// <summary>
        /// Unity's Image.Type also has Tiled and Filled.
        /// </summary>
        public enum Type { Simple, Sliced }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private float m_FillAmount = 1f;
        private Sprite m_OverrideSprite;

        public Sprite sprite { get => m_Sprite; set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; set { m_OverrideSprite = value; SetAllDirty(); } }
        public Type type { get => m_Type; set => m_Type = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public bool preserveAspect { get; set; }
        public bool fillCenter { get; set; } = true;
        public float alphaHitTestMinimumThreshold { get; set; }
        public bool useSpriteMesh { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0;
        /// <summary>
        /// This uses the raw sprite rect. Unity divides by pixelsPerUnit and, for sliced images,
        /// uses the minimum size from the borders.
        /// </summary>
        public virtual float preferredWidth => overrideSprite != null ? overrideSprite.rect.width : 0;
        public virtual float flexibleWidth => -1;
        public virtual float minHeight => 0;
        public virtual float preferredHeight => overrideSprite != null ? overrideSprite.rect.height : 0;
        public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => 0;
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        public Texture texture { get => m_Texture; set { if (m_Texture == value) return; m_Texture = value; SetAllDirty(); } }
    }

    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] protected string m_Text = string.Empty;
        public virtual string text { get => m_Text; set { value ??= string.Empty; if (m_Text == value) return; m_Text = value; SetLayoutDirty(); } }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public float lineSpacing { get; set; } = 1f;
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0;
        public virtual float preferredWidth => TextMeasure.Width(m_Text, fontSize);
        public virtual float flexibleWidth => -1;
        public virtual float minHeight => 0;
        public virtual float preferredHeight => TextMeasure.Height(m_Text, fontSize, lineSpacing);
        public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => 0;
    }

    // Plain text measure: half an em per character, one line per newline.
    internal static class TextMeasure
    {
        public static float Width(string s, float size)
        {
            if (string.IsNullOrEmpty(s)) return 0f;
            int longest = 0;
            foreach (string line in s.Split('\n')) longest = Mathf.Max(longest, line.Length);
            return longest * size * 0.5f;
        }
        public static float Height(string s, float size, float spacing = 1f)
            => string.IsNullOrEmpty(s) ? 0f : (s.Split('\n').Length) * size * 1.2f * spacing;
    }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour, IMaterialModifier
    {
        /// <summary>
        /// This returns the base material unchanged, so nothing is clipped. Unity's Mask supplies a
        /// stencil material.
        /// </summary>
        public virtual Material GetModifiedMaterial(Material baseMaterial) => baseMaterial;
    }


    [ExecuteAlways]
    public abstract class BaseMeshEffect : UIBehaviour
    {
    }

    public class Shadow : BaseMeshEffect
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        public Color effectColor { get => m_EffectColor; set => m_EffectColor = value; }
    }

    public class Outline : Shadow { }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        private Canvas Canvas => GetComponent<Canvas>();
        public override int sortOrderPriority => Canvas != null && Canvas.renderMode == RenderMode.ScreenSpaceOverlay ? Canvas.sortingOrder : base.sortOrderPriority;
        public override int renderOrderPriority => Canvas != null && Canvas.renderMode == RenderMode.ScreenSpaceOverlay ? Canvas.rootCanvas.renderOrder : base.renderOrderPriority;
        public override Camera eventCamera
        {
            get
            {
                Canvas c = Canvas;
                if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay || (c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null)) return null;
                return c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas c = Canvas;
            if (c == null) return;
            Camera cam = eventCamera;
            Graphic[] graphics = GetComponentsInChildren<Graphic>();
            var hits = new List<Graphic>();
            foreach (Graphic g in graphics)
            {
                if (!g.raycastTarget || !g.isActiveAndEnabled || g.canvasRenderer.cull || g.rectTransform == null) continue;
                if (!Contains(g.rectTransform, eventData.position, cam)) continue;
                if (!GroupsAllowRaycast(g.transform) || !g.Raycast(eventData.position, cam)) continue;
                hits.Add(g);
            }
            // Later siblings draw on top: the last graphic in hierarchy order comes first.
            for (int i = hits.Count - 1; i >= 0; i--)
            {
                Graphic g = hits[i];
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = g.gameObject, module = this, distance = 0f, index = resultAppendList.Count,
                    depth = i, sortingLayer = c.sortingLayerID, sortingOrder = c.sortingOrder,
                });
            }
        }

        private static readonly Vector3[] s_Corners = new Vector3[4];
        // Tests the screen point against the screen-space box of the rect's corners.
        private static bool Contains(RectTransform rt, Vector2 sp, Camera cam)
        {
            // For a rotated rect this box is larger than the rect. Unity tests against the rect
            // itself.
            rt.GetWorldCorners(s_Corners);
            float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
            foreach (Vector3 w in s_Corners)
            {
                Vector3 p = cam != null ? cam.WorldToScreenPoint(w) : w;
                x0 = Mathf.Min(x0, p.x); x1 = Mathf.Max(x1, p.x); y0 = Mathf.Min(y0, p.y); y1 = Mathf.Max(y1, p.y);
            }
            return sp.x >= x0 && sp.x <= x1 && sp.y >= y0 && sp.y <= y1;
        }

        private static bool GroupsAllowRaycast(Transform t)
        {
            for (; t != null; t = t.parent)
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.blocksRaycasts) return false;
                    if (g.ignoreParentGroups) return true;
                }
            return true;
        }
    }

    /// <summary>
    /// The class is empty here, so Canvas.scaleFactor keeps whatever was set. Unity's CanvasScaler
    /// sets it from its scale mode.
    /// </summary>
    [RequireComponent(typeof(Canvas)), ExecuteAlways]
    public class CanvasScaler : UIBehaviour
    {
    }
}

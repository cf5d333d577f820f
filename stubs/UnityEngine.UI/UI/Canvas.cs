// Stand-in for UnityEngine (UIModule): Canvas, CanvasGroup, CanvasRenderer; they keep the values set and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's RenderMode also has WorldSpace, which this stub leaves out.
    /// </summary>
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();
        public static event WillRenderCanvases willRenderCanvases;

        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        /// <summary>
        /// This stub computes the value by sorting every canvas by sortingOrder. In Unity the
        /// engine reports the actual draw order.
        /// </summary>
        public int renderOrder
        {
            get { var all = new List<Canvas>(FindObjectsOfType<Canvas>()); all.Sort((a, b) => a.sortingOrder.CompareTo(b.sortingOrder)); return all.IndexOf(this); }
        }
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }
        public static void ForceUpdateCanvases() => willRenderCanvases?.Invoke();
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public sealed class CanvasRenderer : Component
    {
        private Color m_Color = Color.white;
        public bool cull { get; set; }
        public void SetAlpha(float alpha) => m_Color.a = alpha;
        public void SetColor(Color color) => m_Color = color;
        public Color GetColor() => m_Color;
    }
}

/*
 * Shows a tooltip panel, held by the shared tooltip canvas singleton, while this UI element is
 * hovered by the pointer or selected by navigation, and hides it on exit, deselect, disable or
 * when made non-interactable. The panel is registered with the canvas in one of two ways. Eager
 * panels are added once, after the main installer has finished. Lazy panels are added on each show
 * and removed again on each hide. Either way the panel is unregistered on destroy.
 * UpdateDisplayPosition maps a normalized point of this element's rect, plus a pixel offset, into
 * world space, and in CLAMP mode pushes the panel back inside the screen.
 */
using Assets.Code.Audio;
using Assets.Code.UI.Canvases;
using Assets.Code.UI.Elements;
using Assets.Code.Utils;
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI.Tooltips
{
    public abstract class TooltipUiBhv : UiBaseBhv, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler {
        public enum ScreenEdgeBehavior { CLAMP, MIRROR }

        /// <summary>
        /// Anchor point on this element's own rect. The -0.5 to 1.5 range allows anchors outside
        /// the rect: for example, 1.2 puts the anchor 20% of the rect's width past its right edge.
        /// </summary>
        [SerializeField, Range(-0.5f, 1.5f), Tooltip("The normalized X coordinate where the tooltip's pivot sticks to (0 = left, 1 = right).")]
        private float m_baseNormalizedX = 0.5f;

        [SerializeField, Range(-0.5f, 1.5f), Tooltip("The normalized Y coordinate where the tooltip's pivot sticks to (0 = bottom, 1 = top).")]
        private float m_baseNormalizedY = 0.5f;

        /// <summary>
        /// Which point of the tooltip panel sits on the anchor. The overflow math also uses it:
        /// with a pivot of 0 the whole panel extends rightward or upward from the anchor, and with
        /// 1 it extends leftward or downward.
        /// </summary>
        [Header("Tooltip")]
        [SerializeField, Range(-0.5f, 1.5f), Tooltip("The tooltip origin's normalized X that its contents are relative to (0 = left, 1 = right).")]
        private float m_tooltipPivotX;

        [SerializeField, Range(-0.5f, 1.5f), Tooltip("The tooltip origin's normalized Y that its contents are relative to (0 = bottom, 1 = top).")]
        private float m_tooltipPivotY;

        [SerializeField, Tooltip("Horizontal pixel offset added to base normalized X to nudge it a bit.")]
        private float m_basePixelOffsetX;

        [SerializeField, Tooltip("Vertical pixel offset added to base normalized Y to nudge it a bit.")]
        private float m_basePixelOffsetY;

        [SerializeField, Tooltip("The desired look when the tooltip is partly off-screen.")]
        private ScreenEdgeBehavior m_screenEdgeBehavior;

        /// <summary>
        /// This width, and the forced width below, are forwarded to the canvas only when the panel
        /// is registered. Changing them later does not reach a panel that already exists, unless it
        /// is a lazy panel that gets re-registered on its next show.
        /// </summary>
        [SerializeField]
        private float m_maxWidth = -1f;

        [SerializeField]
        private float m_forcedWidth = -1f;

        [SerializeField, Tooltip("Whether to spawn the tooltip from the pool only when needed.")]
        protected bool m_lazyInit = false;

        [Header("Tooltip - Audio")]
        [SerializeField, Tooltip("Tooltip hover sound, if any. Buttons shouldn't need this because they should do it with their own button audio script.")]
        private EventReference m_hoverAudioEventRef;
        public EventReference HoverAudioEventRef { get { return m_hoverAudioEventRef; } }

		/// <summary>
		/// This only gates OnHoverStarted and SetInteractable. Setting IsVisible directly does not
		/// consult it.
		/// </summary>
		protected bool m_Interactable = true;

		/// <summary>
		/// Write-only switch. A show request is refused while disabled, and both show and hide are
		/// dropped when there is no canvas. An eager panel that is not registered yet (its
		/// installer callback has not run) ignores the request. A lazy panel registers itself here,
		/// and after a hide it is removed, so every show starts from a fresh panel with its widths
		/// applied again.
		/// </summary>
		public bool IsVisible {
            set {
                if (value && !IsEnabled)
                {
                    // don't show tooltips when disabled (or the parent is).
                    return;
                }

                if (!SingletonMonoBehaviour<TooltipCanvasUiBhv>.HasInstance(false))
                {
                    return;
                }

                if (!SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.HasTooltipPanel(this))
                {
                    if (m_lazyInit)
                    {
                        SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.AddTooltipPanel(this);
                        SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetTooltipMaxWidth(this, m_maxWidth);
                        SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetTooltipForcedWidth(this, m_forcedWidth);
                    }
                    else
                    {
                        return;
                    }
                }

                SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetTooltipActive(this, value);
                // Lazy panels are deactivated first and then removed, so the canvas never holds a
                // hidden lazy panel.
                if (m_lazyInit && !value)
                {
                    SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.RemoveTooltipPanel(this);
                }
            }
        }

        /// <summary>
        /// Registration is deferred to the post-installer callback so that the canvas singleton
        /// exists by then. The HasTooltipPanel guard skips panels a subclass already registered in
        /// its own Awake before calling this one.
        /// </summary>
        protected override void Awake() {
            if (!m_lazyInit)
            {
                Globals.RegisterPostInstallerCallback<IMainInstaller>(
                  () => {
                      if (!SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.HasTooltipPanel(this))
                      {
                          SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.AddTooltipPanel(this);
                          SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetTooltipMaxWidth(this, m_maxWidth);
                          SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetTooltipForcedWidth(this, m_forcedWidth);
                      }
                  });
            }

            base.Awake();
        }

        /// <summary>
        /// TryGetInstance checks for the canvas first, so nothing is removed when the canvas is
        /// already gone.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (SingletonMonoBehaviour<TooltipCanvasUiBhv>.TryGetInstance(out TooltipCanvasUiBhv bhv))
            {
                if (!bhv.HasTooltipPanel(this))
                {
                    return;
                }

                bhv.RemoveTooltipPanel(this);
            }
        }

        /// <summary>
        /// Hiding on disable also releases a lazy panel.
        /// </summary>
        private void OnDisable() {
            IsVisible = false;
        }

        /// <summary>
        /// Runs on inspector edits, so the anchor and pivot fields can be tuned while the panel
        /// exists.
        /// </summary>
        private void OnValidate() {
            // when adjusting the parameters, should show the tooltip's previous position. pretty neat.
            if (SingletonMonoBehaviour<TooltipCanvasUiBhv>.HasInstance(false) && SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.HasTooltipPanel(this))
            {
                UpdateDisplayPosition();
            }
        }

        /// <summary>
        /// Example for the anchor: a rect with xMin -50, width 100 and m_baseNormalizedX 0.5 gives
        /// local x 0. Adding m_basePixelOffsetX 10 gives local x 10, which is then transformed to
        /// world space. The overflow tests compare that world point with Screen.width and
        /// Screen.height, so they treat world units as screen pixels.
        /// </summary>
        public void UpdateDisplayPosition() {
            RectTransform rectTransform = (RectTransform)transform;

            Rect rect = rectTransform.rect;
            Vector2 panelPivotPosition = new Vector2(rect.xMin + rect.width * m_baseNormalizedX, rect.yMin + rect.height * m_baseNormalizedY);
            Vector2 offsetBasePos = new Vector2(m_basePixelOffsetX, m_basePixelOffsetY);
            Vector2 pivot = new Vector2(m_tooltipPivotX, m_tooltipPivotY);

            Vector2 pos = rectTransform.TransformPoint(panelPivotPosition + offsetBasePos);

            Vector2 dimensions = SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.GetTooltipWorldDimensions(this);
            // Example: pos.y 1050, panel height 100 and pivot Y 0 put the top edge at 1150. With
            // Screen.height 1080 this overflow is 70, and CLAMP moves the anchor down to 980.
            float topOverflow = Mathf.Max(0f, pos.y + dimensions.y * (1f - m_tooltipPivotY) - Screen.height);
            // This value is zero or negative. Example: pos.y 20, height 100 and pivot Y 0.5 give
            // 20 - 50 = -30, and subtracting it raises pos.y to 50, which puts the bottom edge at
            // 0.
            float bottomOverflow = Mathf.Min(pos.y - dimensions.y * m_tooltipPivotY, 0f);
            // leftOverflow measures how far the panel's right edge passes Screen.width.
            // rightOverflow is the zero-or-negative distance of its left edge below 0.
            float leftOverflow = Mathf.Max(0f, pos.x + dimensions.x * (1f - m_tooltipPivotX) - Screen.width);
            float rightOverflow = Mathf.Min(pos.x - dimensions.x * m_tooltipPivotX, 0f);
            switch(m_screenEdgeBehavior) {
                case ScreenEdgeBehavior.CLAMP:
                    pos.y -= topOverflow;
                    pos.x -= leftOverflow;
                    pos.y -= bottomOverflow;
                    pos.x -= rightOverflow;
                    break;

                case ScreenEdgeBehavior.MIRROR:
                    Debug.LogWarning(string.Format("{0} not implemented.", ScreenEdgeBehavior.MIRROR), gameObject);
                    break;
            }

            // The pivot is sent on every call, so values changed through SetTooltipPivotX and
            // SetTooltipPivotY take effect on the next position update.
            SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetTooltipPivot(this, pivot);
            SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetTooltipPosition(this, pos);
        }

        /// <summary>
        /// Pointer and selection events share the same hooks, so mouse hover and navigation
        /// selection behave alike.
        /// </summary>
        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            OnHoverStarted();
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            OnHoverStopped();
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            OnHoverStarted();
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            OnHoverStopped();
        }

        /// <summary>
        /// IsVisible runs before UpdateDisplayPosition, so a lazy panel is already registered when
        /// its world dimensions are queried.
        /// </summary>
        public virtual void OnHoverStarted() {
			if (m_Interactable)
			{
				IsVisible = true;
				if (!m_hoverAudioEventRef.IsNull)
				{
					SingletonMonoBehaviour<AudioMgr>.Instance.Play(m_hoverAudioEventRef);
				}

				UpdateDisplayPosition();
			}
        }

        public virtual void OnHoverStopped() {
            IsVisible = false;
        }

        /// <summary>
        /// Passing false closes any open tooltip at once. Passing true shows nothing by itself; the
        /// next hover does.
        /// </summary>
        public virtual void SetInteractable(bool interactable)
        {
            m_Interactable = interactable;

            if (!m_Interactable)
                IsVisible = false;
        }

        /// <summary>
        /// These setters only store values, and the tooltip moves on the next UpdateDisplayPosition
        /// call.
        /// </summary>
        public void SetTooltipPivotX(float value)
        {
            m_tooltipPivotX = value;
        }

        public void SetTooltipPivotY(float value)
        {
            m_tooltipPivotY = value;
        }

        public void SetTooltipNormalizedY(float value)
        {
            m_baseNormalizedY = value;
        }

        public void SetBasePixelOffsetY(float value)
        {
            m_basePixelOffsetY = value;
        }
    }
}

using Assets.Code.UI.Elements;
using Assets.Code.UI.Events;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    public class QuirkContainerUiBhv : UiBaseBhv, IPointerEnterHandler, IPointerExitHandler
    {
        [Header("Quirk Container UI")]
        [SerializeField]
        private Image m_background = default;

        [SerializeField]
        private string m_containerTag = default;

        [SerializeField]
        private Color m_defaultColor = default;

        [SerializeField]
        private Color m_highlightedColor = default;

        [SerializeField]
        private PooledListBhv m_pooledListBhv = default;

        /// <summary>
        /// Gets the tag for this container
        /// </summary>
        public string ContainerTag
        {
            get
            {
                return m_containerTag;
            }
        }

        /// <summary>
        /// Gets the default color of the container
        /// </summary>
        public Color DefaultColor
        {
            get
            {
                return m_defaultColor;
            }
        }

        /// <summary>
        /// Gets the color to use when the player hovers over the container
        /// </summary>
        public Color HighlightedColor
        {
            get
            {
                return m_highlightedColor;
            }
        }

        /// <summary>
        /// Gets the pooled list for the container
        /// </summary>
        public PooledListBhv PooledList
        {
            get
            {
                return m_pooledListBhv;
            }
        }

        #region Unity

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Start()
        {
            // The background starts in the default color before base setup.
            m_background.color = m_defaultColor;
            base.Start();
        }

        /// <summary>
        /// Values changed in inspector
        /// </summary>
        private void OnValidate()
        {
            // Updates the preview when values change in the editor.
            m_background.color = m_defaultColor;
        }

        #endregion

        #region Callbacks

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Tells listeners the pointer entered the area with this container's tag.
            EventEnterQuirkContainerArea.Trigger(m_containerTag);
            m_background.color = m_highlightedColor;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            m_background.color = m_defaultColor;
        }

        #endregion
    }
}

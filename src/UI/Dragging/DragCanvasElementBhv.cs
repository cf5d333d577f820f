/*
 * Visual shown on the drag canvas while something is dragged. Populate stores the dragged element,
 * shows its DragSprite and an optional drop count, and Clear resets all three. The count is
 * written to the data context under "drop_count", and its indicator object is shown only when a
 * count is given.
 */
using Assets.Code.Data;
using Assets.Code.UI.Elements;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI.Dragging
{
    public class DragCanvasElementBhv : UiBaseBhv
    {
        [SerializeField] private DataContextBhv m_dataContextBhv;

        [SerializeField]
        [Tooltip("Displayed when hover dragging something that can be dropped on multiple targets.")]
        private GameObject m_dropCountGO;

        [SerializeField] private Image m_dragImage;

        public DragElementBhv DragElement { get; private set; }
        private Image Image => m_dragImage;

        /// <summary>
        /// Write-only. Setting null only hides the indicator and leaves the last "drop_count" value
        /// in the data context.
        /// </summary>
        private int? DropCount
        {
            set
            {
                if (value.HasValue)
                {
                    m_dataContextBhv.SetIntValue("drop_count", value.Value);
                    m_dropCountGO.SetActive(true);
                }
                else
                {
                    m_dropCountGO.SetActive(false);
                }
            }
        }

        public void Populate(DragElementBhv dragElement, int? dropCount = null)
        {
            DragElement = dragElement;
            DropCount = dropCount;

            Sprite sprite = dragElement.DragSprite;
            Image.sprite = sprite;
        }

        public void Clear()
        {
            DragElement = null;
            DropCount = null;
            Image.sprite = null;
        }
    }
}

/*
 * Shows a larger item list one page at a time, filling the layout group with pooled objects and
 * handing each one its data index through the populate event. Page size comes from how many item
 * prefab heights fit in the layout group's height, so the caller sets the item count after the
 * screen is open and then moves with the page methods. Each page change recycles every current
 * child and spawns the new range, and the page label is written to the data context.
 */
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Data;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Code.UI.Widgets
{
    /// <summary>
    /// Handles data, pagination, and rendering for list views.
    /// </summary>
    public class PagedListWidgetBhv : UiScreenWidgetBhv
    {
        private const string DATA_CONTEXT_KEY_PAGE_COUNT = "page_count";

        [SerializeField, Tooltip("The target layout group where list items are managed.")]
        private VerticalLayoutGroup m_layoutGroup;

        [SerializeField] 
        private GameObjectPoolBhv m_gameObjectPoolBhv;

        [SerializeField, Tooltip("Populates optional UI data like current/total pages.")]
        private DataContextBhv m_dataContextBhv;

        [SerializeField, Tooltip("Called on a list item when it becomes visible. The integer is the data index out of all items.")]
        private UnityEvent<GameObject, int> m_populateFunc;

        [SerializeField, Tooltip("(Optional) Called on a list item when it is recycled.")]
        private UnityEvent<GameObject> m_recycleFunc;

        private int m_totalItemCount = 0;
        private int m_curPage = 0;

        private RectTransform TargetTransform => (RectTransform)m_layoutGroup.transform;
        private RectTransform ItemPrefabTransform => (RectTransform)m_gameObjectPoolBhv.prefab.transform;
        private float ItemHeight => ItemPrefabTransform.rect.height;
        /// <summary>
        /// Rounds down, so only rows that fit whole count. Example: a 500 high view with 120 high
        /// items gives 4 per page. A zero item height divides by zero.
        /// </summary>
        private int MaxItemsPerPage => Mathf.FloorToInt(TargetTransform.rect.height / ItemHeight);
        /// <summary>
        /// Ceiling division, with never fewer than one page: 10 items at 4 per page give (10 + 3) /
        /// 4 = 3, while 0 items give 1, so an empty list still shows page 1 of 1.
        /// </summary>
        private int TotalPages => (m_totalItemCount > MaxItemsPerPage) ? ((m_totalItemCount + MaxItemsPerPage - 1) / MaxItemsPerPage) : 1;

        protected override void Awake()
        {
            base.Awake();
        }

        public override void OnScreenCloseCompleted()
        {
            // Items are recycled before the base close handling, and the count and page are reset
            // so the next open starts empty.
            ClearItems();

            // Reset data.
            m_totalItemCount = 0;
            m_curPage = 0;

            base.OnScreenCloseCompleted();
        }

        /// <summary>
        /// Initializes the list view. The target widget needs to be opened already, since initialization is
        /// based on calculations from the transform.
        /// </summary>
        public void SetTotalItemCount(int count)
        {
            m_totalItemCount = count;
            GoToFirstPage();
        }

        private void SpawnItem(int dataIndex)
        {
            var item = m_gameObjectPoolBhv.Spawn(TargetTransform);
            m_populateFunc.Invoke(item, dataIndex);
        }

        private void ClearItems()
        {
            // Do the reverse loop since the recycling modifies the transform.
            for (int i = TargetTransform.childCount - 1; i >= 0; --i)
            {
                // Every child of the layout group is treated as a pooled item, and the optional
                // recycle event sees each one before it goes back to the pool.
                var item = TargetTransform.GetChild(i).gameObject;
                m_recycleFunc?.Invoke(item);
                m_gameObjectPoolBhv.Recycle(item);
            }
        }

        private bool IsValidPage(int pageIndex)
        {
            return pageIndex >= 0 && pageIndex < TotalPages;
        }

        private void GoToPage(int pageIndex)
        {
            // Out-of-range requests are logged and ignored, so next on the last page or previous
            // on the first leaves the list as it was.
            if (!IsValidPage(pageIndex))
            {
                RedExternal.RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG, $"Invalid {nameof(PagedListWidgetBhv)} page index {pageIndex}.", gameObject);
                return;
            }

            m_curPage = pageIndex;

            ClearItems();

            // With 10 items and 4 per page, page index 2 gives start 8 and end min(12, 10) = 10,
            // so items 8 and 9 are spawned and the label reads Page 3/3.
            int startIndex = m_curPage * MaxItemsPerPage;
            int endIndex = Mathf.Min(startIndex + MaxItemsPerPage, m_totalItemCount);
            
            for (int i = startIndex; i < endIndex; ++i)              
                SpawnItem(i);

            var pageStr = $"Page {m_curPage + 1}/{TotalPages}";
            m_dataContextBhv.SetStringValue(DATA_CONTEXT_KEY_PAGE_COUNT, pageStr);
        }

        public void GoToNextPage() => GoToPage(m_curPage + 1);

        public void GoToPreviousPage() => GoToPage(m_curPage - 1);

        public void GoToLastPage() => GoToPage(TotalPages - 1);

        public void GoToFirstPage() => GoToPage(0);
    }
}

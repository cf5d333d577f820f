/*
 * Shows a long list inside a ScrollRect while keeping only about a screenful of pooled item
 * objects under the content transform. Init recycles the existing children and spawns items for
 * data indices from 0 up to what the viewport can hold. Each scroll event then compares the data
 * indices of the first and last children with the visible index range, recycles items that left
 * that range at one end and spawns the missing ones. An item's data index is never stored: the
 * item is placed at index times (item length plus spacing) and the index is read back from that
 * position, so children stay in ascending data order. The delegate given to Init fills each
 * spawned item.
 */
using Assets.Code.CommonLogic.Pooling;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    public class InfiniteListBhv : Assets.Code.UI.Elements.UiBaseBhv
    {
        [Header("Infinite List")]
        [SerializeField]
        private InfiniteListBhv.Axis m_axis;
        [SerializeField]
        [Tooltip("Spacing between each list item.")]
        private float m_itemSpacing;
        [SerializeField]
        private ScrollRect m_scrollRect;
        
        [Header("Infinite List - Pooling")]
        [SerializeField]
        private GameObjectPoolBhv m_gameObjectPoolBhv;
        
        
        //------------------------------
		// Member vars
		//------------------------------
        
        private int m_dataItemCount;
        private InfiniteListBhv.PopulateFunc m_populateFunc;
        
        //------------------------------
		// Properties
		//------------------------------
        
        private RectTransform ListTransform => m_scrollRect.content;
        
        
		//------------------------------
		// Unity methods
		//------------------------------

		protected override void Awake()
        {
            base.Awake();
        }
	    
	    protected override void Start()
	    {
		    // The scroll listener is attached here and removed only in OnDestroy.
		    AddListeners();
		    base.Start();
	    }

		private void OnDestroy()
		{
			RemoveListeners();
		}
		
		private void AddListeners()
		{
			m_scrollRect.onValueChanged.AddListener(HandleScrollRectValueChanged);
		}

		private void RemoveListeners()
		{
			m_scrollRect.onValueChanged.RemoveListener(HandleScrollRectValueChanged);
		}
		
		//------------------------------
		// Public methods
		//------------------------------

		public void Init(int totalItemCount, InfiniteListBhv.PopulateFunc populateFunc)
		{
			m_dataItemCount = totalItemCount;
			m_populateFunc = populateFunc;
			
			// The old children must go first because the scroll logic reads the first and last
			// child as the current range.
			Clear();
			
			// Example: a 500 long viewport with 90 long items and 10 spacing gives ceil((500 + 50)
			// / 100) = 6 items, indices 0 to 5, or fewer when totalItemCount is smaller.
			int itemCountToSpawn = Mathf.Min(totalItemCount, GetMaxPossibleVisibleItemCount());
			for (int dataIndex = 0; dataIndex < itemCountToSpawn; dataIndex++)
			{
				AppendItem(dataIndex);
			}
		}
		
		
		//------------------------------
		// Private methods
		//------------------------------
		
		private void HandleScrollRectValueChanged(Vector2 normalizedPosition)
		{
			// Recycle
			
			GetRecycleInfo(out bool recycleAtFront, out int recycleCount);
			// Spawn info is taken before any recycling and from the same first and last children,
			// so both describe the list as it was when the event arrived.
			GetSpawnInfo(out bool spawnAtBack, out int startSpawnDataIndex, out int spawnCount);
			// When the whole list is out of view, say a jump from indices 0-5 to a view of 40-45,
			// first child 0 against min 40 asks for 40 recycles; instead every child is recycled
			// and the full visible range 40 to 45 is spawned at the back.
			if (ListTransform.childCount > 0 && recycleCount >= ListTransform.childCount)
			{
				recycleCount = ListTransform.childCount;
				spawnAtBack = true;
				startSpawnDataIndex = GetMinVisibleDataIndex();
				spawnCount = GetMaxVisibleDataIndex() - startSpawnDataIndex + 1;
			}

			for (int i = 0; i < recycleCount; i++)
			{
				// Each pass reads the current first or last child again, so the loop only moves on
				// if recycling removes the item from the content's children.
				int siblingIndex = recycleAtFront ? 0 : ListTransform.childCount - 1;
				RectTransform itemTransform = GetItemTransform(siblingIndex);
				RecycleItem(itemTransform.gameObject);
			}
			
			
			// Spawn

			int step = spawnAtBack ? 1 : -1;
			
			// Prepending walks downwards: first child 4 and min visible 2 spawns 3 and then 2,
			// each made first sibling so the order stays ascending.
			for (int i = 0; i < spawnCount; i++)
			{
				int spawnIndex = startSpawnDataIndex + step * i;

				if (spawnAtBack)
				{
					AppendItem(spawnIndex);
				}
				else
				{
					PrependItem(spawnIndex);
				}
			}
		}
		
		
		//------------------------------
		// Helper methods
		//------------------------------
		
		private RectTransform GetBaseItemTransform()
		{
			return (RectTransform)m_gameObjectPoolBhv.prefab.transform;
		}
		
		private Rect GetBaseItemRect()
		{
			return GetBaseItemTransform().rect;
		}
		
		private float GetCombinedLengthPerItem()
		{
			Rect baseRect = GetBaseItemRect();
			// One slot along the axis: the item's length plus the spacing after it.
			return (m_axis == Axis.Horizontal ? baseRect.width : baseRect.height) + m_itemSpacing;
		}
		
		private float GetScrollRectLength()
		{
			Rect rectParent = ((RectTransform)m_scrollRect.transform).rect;
			return m_axis == Axis.Horizontal ? rectParent.width : rectParent.height;
		}
		
		private float GetFrontHiddenAmount()
		{
			Vector2 anchoredPosition = ListTransform.anchoredPosition;
			// How far the content has scrolled past the viewport's front edge; horizontal content
			// moves left as it scrolls, hence the negated x.
			return m_axis == Axis.Horizontal ? -anchoredPosition.x : anchoredPosition.y;
		}
		
		private float GetBackHiddenAmount()
		{
			Rect rectList = ListTransform.rect;

			float listLength = m_axis == Axis.Horizontal ? rectList.width : rectList.height;
			return listLength - (GetFrontHiddenAmount() + GetScrollRectLength());
		}

		private int GetMinVisibleDataIndex()
		{
			float frontHiddenAmount = GetFrontHiddenAmount();
			// Example: 250 scrolled with 100 per slot gives floor(2.5) = 2, then clamped into the
			// data range.
			return Mathf.Clamp(Mathf.FloorToInt(frontHiddenAmount / GetCombinedLengthPerItem()), 0, m_dataItemCount - 1);
		}
		
		private int GetMaxVisibleDataIndex()
		{
			float viewMaxPosition = GetFrontHiddenAmount() + GetScrollRectLength();
			// Index under the viewport's far edge; a view from 250 to 750 gives 7, so any slot
			// partly in view counts as visible.
			return Mathf.Clamp(Mathf.FloorToInt(viewMaxPosition / GetCombinedLengthPerItem()), 0, m_dataItemCount - 1);
		}
		
		private int GetMaxPossibleVisibleItemCount()
		{
			// +0.5 because a spawn needs to happen BEFORE it's visible on screen.
			
			float combinedItemLength = GetCombinedLengthPerItem();
			return Mathf.CeilToInt((GetScrollRectLength() + combinedItemLength * 0.5f) / combinedItemLength);
		}
		
		private RectTransform GetItemTransform(int siblingIndex)
		{
			return (RectTransform)ListTransform.GetChild(siblingIndex);
		}

		private float GetItemPositionFromDataIndex(int dataIndex)
		{
			return GetCombinedLengthPerItem() * dataIndex;
		}
		
		private void SetItemPosition(RectTransform itemTransform, float position)
		{
			// Vertical items use -position because the list grows downwards.
			itemTransform.localPosition = m_axis == Axis.Horizontal ?
				new Vector2(position, itemTransform.localPosition.y) :
				new Vector2(itemTransform.localPosition.x, -position);
			
			// Zeroing both cross-axis offsets puts the item's cross-axis edges on its anchors, so
			// its size and place across the list follow the anchors rather than the prefab.
			if (m_axis == Axis.Horizontal)
			{
				itemTransform.offsetMin = new Vector2(itemTransform.offsetMin.x, 0f);
				itemTransform.offsetMax = new Vector2(itemTransform.offsetMax.x, 0f);
			}
			else
			{
				itemTransform.offsetMin = new Vector2(0f, itemTransform.offsetMin.y);
				itemTransform.offsetMax = new Vector2(0f, itemTransform.offsetMax.y);
			}
		}
		
		private bool IsValidItemDataIndex(int dataIndex)
		{
			return dataIndex >= 0 && dataIndex < m_dataItemCount;
		}
		
		private bool IsValidItemSiblingIndex(int siblingIndex)
		{
			return siblingIndex >= 0 && siblingIndex < ListTransform.childCount;
		}
		
		private int GetItemDataIndex(RectTransform itemTransform)
		{
			Vector2 anchoredPosition = itemTransform.anchoredPosition;
			
			// Inverse of GetItemPositionFromDataIndex: the position is divided by the slot length,
			// floored and clamped, so an item at y = -300 with 100 per slot reads as index 3.
			return Mathf.Clamp(Mathf.FloorToInt((m_axis == Axis.Horizontal ? anchoredPosition.x : -anchoredPosition.y) / GetCombinedLengthPerItem()), 0, m_dataItemCount - 1);
		}
		
		private int GetItemDataIndex(int siblingIndex)
		{
			RectTransform itemTransform = (RectTransform)ListTransform.GetChild(siblingIndex);
			return GetItemDataIndex(itemTransform);
		}
		
		private void GetRecycleInfo(out bool recycleAtFront, out int recycleCount)
		{
			if (ListTransform.childCount == 0)
			{
				recycleAtFront = false;
				recycleCount = 0;
				return;
			}
			
			int minDataIndex = GetMinVisibleDataIndex();
			int maxDataIndex = GetMaxVisibleDataIndex();

			int firstMin = GetItemDataIndex(0);
			int lastMax = GetItemDataIndex(ListTransform.childCount - 1);

			// Only one end is recycled per event; the front wins when both ends are out of range.
			bool killFirst = firstMin < minDataIndex;
			bool killLast = lastMax > maxDataIndex;

			if (killFirst)
			{
				recycleAtFront = true;
				// Example: first child 2 and min visible 5 recycles 3 items from the front.
				recycleCount = minDataIndex - firstMin;
			}
			else if (killLast)
			{
				recycleAtFront = false;
				recycleCount = lastMax - maxDataIndex;
			}
			else
			{
				recycleAtFront = false;
				recycleCount = 0;
			}
		}
		
		private void GetSpawnInfo(out bool spawnAtBack, out int startSpawnDataIndex, out int spawnCount)
		{
			if (ListTransform.childCount == 0)
			{
				spawnAtBack = false;
				startSpawnDataIndex = 0;
				spawnCount = 0;
				return;
			}
			
			int minDataIndex = GetMinVisibleDataIndex();
			int maxDataIndex = GetMaxVisibleDataIndex();
			
			int firstMin = GetItemDataIndex(0);
			int lastMax = GetItemDataIndex(ListTransform.childCount - 1);
			
			bool spawnFirst = minDataIndex < firstMin;
			bool spawnLast = maxDataIndex > lastMax;

			// The back is preferred, so a single event spawns at one end only.
			if (spawnLast)
			{
				spawnAtBack = true;
				startSpawnDataIndex = lastMax + 1;
				spawnCount = maxDataIndex - lastMax;
			}
			else if (spawnFirst)
			{
				spawnAtBack = false;
				startSpawnDataIndex = firstMin - 1;
				spawnCount = firstMin - minDataIndex;
			}
			else
			{
				spawnAtBack = false;
				startSpawnDataIndex = 0;
				spawnCount = 0;
			}
		}
		
		private void PrependItem(int dataIndex)
		{
			GameObject spawnedItem = m_gameObjectPoolBhv.Spawn(ListTransform);
			RectTransform itemTransform = (RectTransform)spawnedItem.transform;
			
			// Moving it to the front keeps sibling 0 as the lowest data index, which
			// GetRecycleInfo and GetSpawnInfo depend on.
			spawnedItem.transform.SetAsFirstSibling();
			SetItemPosition(itemTransform, GetItemPositionFromDataIndex(dataIndex));
			
			// The callback runs after the item is placed, so it sees the final position.
			m_populateFunc.Invoke(spawnedItem, dataIndex);
		}
		
		private void AppendItem(int dataIndex)
		{
			GameObject spawnedItem = m_gameObjectPoolBhv.Spawn(ListTransform);
			RectTransform itemTransform = (RectTransform)spawnedItem.transform;
			
			itemTransform.SetAsLastSibling();
			SetItemPosition(itemTransform, GetItemPositionFromDataIndex(dataIndex));
			
			m_populateFunc.Invoke(spawnedItem, dataIndex);
		}
		
		private void RecycleItem(GameObject item)
		{
			m_gameObjectPoolBhv.Recycle(item);
		}
		
		private void Clear()
		{
			// Walks from the last child down so each index stays valid if recycling detaches the
			// child.
			for (int i = ListTransform.childCount - 1; i >= 0; i--)
			{
				RecycleItem(ListTransform.GetChild(i).gameObject);
			}
		}
		
		//------------------------------
        // Delegates
        //------------------------------

        public delegate void PopulateFunc(GameObject item, int index);
        
        //------------------------------
        // Common enums
        //------------------------------

        public enum Axis
        {
            Horizontal,
            Vertical
        }
	}
}

/*
 * Item-instance helpers: validity and emptiness tests, matching that treats two empty items as
 * equal, and Condense, which merges stackable items into earlier matching entries of a list.
 */
using System.Collections.Generic;
using Assets.Code.Item;
using UnityEngine;

namespace Assets.Code.Utils
{
	public static class ItemUtils
	{
		//Checks if valid item
		public static bool IsValid(this IReadOnlyItemInstance item)
		{
			// An item with quantity but no definition is neither valid nor empty.
			return item != null && 
				   item.GetItemDefinition() != null && 
				   item.GetQty() > 0;
		}

		public static bool IsEmpty(this IReadOnlyItemInstance item)
		{
			return item == null || item.GetQty() == 0;
		}

		public static bool Matches(this IReadOnlyItemInstance a, IReadOnlyItemInstance b)
		{
			// Two empty or null items count as matching.
			if (IsEmpty(a))
				return IsEmpty(b);

			if (IsEmpty(b))
				return false;

			return a.IsSame(b);
		}

		/// <summary>
		/// Only valid, combinable items from index 1 onward are merged; each scans back toward
		/// index 0.
		/// </summary>
		public static void Condense(this List<ItemInstance> items, bool ignoreMaxQty = false, bool removeAllNull = true)
		{
			int count = items.Count;

			//Index 0 can't shift anywhere
			for (int i = 1; i < count; i++)
			{
				ItemInstance second = items[i];

				if (IsValid(second) == false)
					continue;

				if (second.IsCombinable() == false)
					continue;

				int potentialShiftIndex = i;

				//For all the previous spaces
				for (int j = i - 1; j >= 0; j--)
				{
					ItemInstance first = items[j];

					// Null or zero-quantity slots become the target, and since the scan moves
					// down, the lowest empty slot seen so far wins.
					if (IsEmpty(first))
					{
						potentialShiftIndex = j;
						continue;
					}

					if (first.IsSame(second))
					{
						first.Combine(second, out int qtyFirst, out int qtySecond, ignoreMaxQty);
						// Frees the source slot before the merged item is written to the target,
						// which may be the same index.
						items[i] = null;
						second.SetQty(qtyFirst, qtySecond);
						items[potentialShiftIndex] = second;
					}
				}
			}

			// Runs after all merges so the cleared slots are handled in one go.
			if (removeAllNull)
				items.RemoveAllNull();
		}
	}
}

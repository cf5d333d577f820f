/*
 * Helpers for Unity UI layout and navigation. Grid cell counts are inferred from child positions,
 * scroll content is moved by its offset to a target after a forced layout rebuild, and layout
 * groups and content fitters are refreshed bottom-up. The navigation builders give each child's
 * Selectable explicit wrap-around links to the nearest active sibling that holds one. The left and
 * right finders skip non-interactable selectables and use a visited set to end cycles.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Utils
{
	public static class UiUtils
	{
		public static void GetCellCounts(this GridLayoutGroup gridLayoutGroup, out int columns, out int rows)
		{
			// An empty grid reports zero columns and zero rows. Otherwise counting starts at one
			// of each for the first child.
			if (gridLayoutGroup.transform.childCount == 0)
			{
				columns = 0;
				rows = 0;
				return;
			}

			Transform thisTransform = gridLayoutGroup.transform;

			columns = 1;
			rows = 1;

			RectTransform firstRect = (RectTransform)thisTransform.GetChild(0).transform;
			float lastX = firstRect.position.x;
			float lastY = firstRect.position.y;

			float width = firstRect.rect.width;
			float height = firstRect.rect.height;

			for (int i = 1; i < thisTransform.childCount; ++i)
			{
				Vector2 childPos = ((RectTransform)thisTransform.GetChild(i).transform).position;
				// Counting relies on children ordered left to right and top to bottom in world
				// space: a new column each time x passes the largest so far, and a new row each
				// time y drops below the lowest. For example, six cells in rows of three at x 0,
				// 1, 2 and y 0, -1 give 3 columns and 2 rows.
				if (childPos.x > lastX)
				{
					lastX = childPos.x;
					++columns;
				}

				if (childPos.y < lastY)
				{
					lastY = childPos.y;
					++rows;
				}
			}
		}

		public static void ScrollRectSnapTo(ScrollRect scroll, RectTransform container, RectTransform target)
		{
			// The rebuild comes first so the target's position reflects the current layout before
			// the offset is measured.
			LayoutRebuilder.ForceRebuildLayoutImmediate(container);

			// Both points are taken in the scroll's local space. For example, a target 300 units
			// below the container's position gives anchoredPosition (0, 300).
			container.anchoredPosition =
					(Vector2)scroll.transform.InverseTransformPoint(container.position)
					- (Vector2)scroll.transform.InverseTransformPoint(target.position);
		}

		/// <summary>
		/// This function will recursively refresh all of the content fitters in a layout transform.
		/// </summary>
		/// <param name="transform"></param>
		public static void RefreshContentFitter(RectTransform transform)
		{
			// A null transform, or one whose own active flag is off, ends the walk for that
			// subtree.
			if (transform == null || !transform.gameObject.activeSelf)
				return;

			//foreach child
			foreach (RectTransform child in transform)
			{
				//refresh the sizes
				RefreshContentFitter(child);
			}

			// This runs after the children are refreshed, so this level's group and fitter see
			// their updated sizes. Each child must be a RectTransform for the foreach cast.
			LayoutGroup group = transform.GetComponent<LayoutGroup>();
			ContentSizeFitter fitter = transform.GetComponent<ContentSizeFitter>();

			if (group != null)
			{
				//Refresh layout group.
				group.SetLayoutHorizontal();
				group.SetLayoutVertical();
			}

			if (fitter != null)
			{
				//Refresh content fitter.
				LayoutRebuilder.ForceRebuildLayoutImmediate(transform);
			}
		}

		/// <summary>
		/// Build navigation up and down to active children with tab wrapping.
		/// </summary>
		public static void BuildNavigationFromLayoutTransformVertical(Transform layoutParent)
		{
			// Steps backward with wrap-around, skipping inactive children and children without a
			// Selectable, and returns null on reaching startIndex again. For example, with 4
			// children, starting from index 0 it tries 3, 2 and 1, then stops at 0. Recursion
			// depth is at most the child count.
			Selectable GetNextActiveSelectableUp(Transform parent, int index, int childCount, int startIndex)
			{
				int previousIndex = index - 1;
				if (previousIndex < 0)
					previousIndex = childCount - 1;

				if (previousIndex == startIndex)
					return null;

				if (parent.GetChild(previousIndex).gameObject.activeSelf && parent.GetChild(previousIndex).TryGetComponentInChildren<Selectable>(out Selectable tomove, false))
					return tomove;

				return GetNextActiveSelectableUp(parent, previousIndex, childCount, startIndex);
			}

			Selectable GetNextActiveSelectableDown(Transform parent, int index, int childCount, int startIndex)
			{
				int nextIndex = index + 1;
				if (nextIndex >= childCount)
					nextIndex = 0;

				if (nextIndex == startIndex)
					return null;

				if (parent.GetChild(nextIndex).gameObject.activeSelf && parent.GetChild(nextIndex).TryGetComponentInChildren<Selectable>(out Selectable tomove, false))
					return tomove;

				return GetNextActiveSelectableDown(parent, nextIndex, childCount, startIndex);
			}

			// The child at i is linked even when it is inactive; only the targets are filtered by
			// activeSelf. With one child, both searches return to the start at once and give null.
			int childCount = layoutParent.childCount;
			for (int i = 0; i < childCount; ++i)
			{
				if (layoutParent.GetChild(i).TryGetComponentInChildren<Selectable>(out Selectable selectable, false))
				{
					Selectable previous = GetNextActiveSelectableUp(layoutParent, i, childCount, i);
					Selectable next = GetNextActiveSelectableDown(layoutParent, i, childCount, i);

					Navigation newNav = selectable.navigation;
					newNav.mode = Navigation.Mode.Explicit;
					newNav.selectOnUp = previous;
					newNav.selectOnDown = next;

					// Navigation is a struct, so the edited copy must be assigned back to take
					// effect.
					selectable.navigation = newNav;
				}
			}
		}

		public static Selectable FindInteractableSelectableOnRight(Selectable selectable)
		{
			if (selectable != null)
			{
				// Recursion stops when non-interactable selectables point to each other
				// in a cycle.
				Selectable selectableRight = selectable.FindSelectableOnRight();
				if (selectableRight != null)
				{
					if (selectableRight.interactable)
					{
						return selectableRight;
					}
					else
					{
						// The starting selectable is not in the visited set, so it can be returned
						// if the chain leads back to it and it is interactable.
						return FindInteractableSelectableOnRight(selectableRight, new HashSet<Selectable> { selectableRight });
					}

				}
			}

			return null;
		}

		private static Selectable FindInteractableSelectableOnRight(Selectable selectable, HashSet<Selectable> visited)
		{
			Selectable selectableRight = selectable.FindSelectableOnRight();
			// Add returns false when this selectable was already seen, which ends a cycle of
			// non-interactable ones. For example, a chain B to C to B gives null.
			if (selectableRight == null || !visited.Add(selectableRight))
				return null;

			return selectableRight.interactable ? selectableRight : FindInteractableSelectableOnRight(selectableRight, visited);
		}

		public static Selectable FindInteractableSelectableOnLeft(Selectable selectable)
		{
			if (selectable != null)
			{
				Selectable selectableRight = selectable.FindSelectableOnLeft();
				if (selectableRight != null)
				{
					if (selectableRight.interactable)
					{
						return selectableRight;
					}
					else 
					{
						return FindInteractableSelectableOnLeft(selectableRight, new HashSet<Selectable> { selectableRight });
					}

				}
			}

			return null;
		}

		private static Selectable FindInteractableSelectableOnLeft(Selectable selectable, HashSet<Selectable> visited)
		{
			Selectable selectableLeft = selectable.FindSelectableOnLeft();
			if (selectableLeft == null || !visited.Add(selectableLeft))
				return null;

			return selectableLeft.interactable ? selectableLeft : FindInteractableSelectableOnLeft(selectableLeft, visited);
		}
	

		/// <summary>
		/// Build navigation right and left to active children with tab wrapping.
		/// </summary>
		public static void BuildNavigationFromLayoutTransformHorizontal(Transform layoutParent)
		{
			Selectable GetNextActiveSelectableLeft(Transform parent, int index, int childCount, int startIndex)
			{
				int previousIndex = index - 1;
				if (previousIndex < 0)
					previousIndex = childCount - 1;

				if (previousIndex == startIndex)
					return null;

				if (parent.GetChild(previousIndex).gameObject.activeSelf && parent.GetChild(previousIndex).TryGetComponentInChildren<Selectable>(out Selectable tomove, false))
					return tomove;

				return GetNextActiveSelectableLeft(parent, previousIndex, childCount, startIndex);
			}

			Selectable GetNextActiveSelectableRight(Transform parent, int index, int childCount, int startIndex)
			{
				int nextIndex = index + 1;
				if (nextIndex >= childCount)
					nextIndex = 0;

				if (nextIndex == startIndex)
					return null;

				if (parent.GetChild(nextIndex).gameObject.activeSelf && parent.GetChild(nextIndex).TryGetComponentInChildren<Selectable>(out Selectable tomove, false))
					return tomove;

				return GetNextActiveSelectableRight(parent, nextIndex, childCount, startIndex);
			}

			int childCount = layoutParent.childCount;
			for (int i = 0; i < childCount; ++i)
			{
				if (layoutParent.GetChild(i).TryGetComponentInChildren<Selectable>(out Selectable selectable, false))
				{
					// This is the same wrap-around search as the vertical builder, written into
					// the left and right links.
					Selectable previous = GetNextActiveSelectableLeft(layoutParent, i, childCount, i);
					Selectable next = GetNextActiveSelectableRight(layoutParent, i, childCount, i);

					Navigation newNav = selectable.navigation;
					newNav.mode = Navigation.Mode.Explicit;
					newNav.selectOnLeft = previous;
					newNav.selectOnRight = next;

					selectable.navigation = newNav;
				}
			}
		}
	}
}

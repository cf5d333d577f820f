/*
 * Extension helpers over Transform hierarchies: child access, casting, depth-first searches by
 * tag, name or predicate, slash-separated paths, and world-space bounding boxes of RectTransforms.
 * The bounding-box methods share one recursive accumulator that widens a min and a max point,
 * starting from positive and negative infinity. MinAndMaxToBBox turns the final pair into a Rect.
 */
using UnityEngine;

namespace Assets.Code.Utils
{
	/// <summary>
	/// https://msdn.microsoft.com/en-us/library/bb384936.aspx
	/// </summary>
	public static class TransformUtils
	{
		public static Transform GetFirstChild(this Transform transform)
		{
			// With zero children this returns null instead of calling GetChild.
			if (transform.childCount <= 0)
				return null;

			return transform.GetChild(0);
		}

		public static Transform GetLastChild(this Transform transform)
		{
			if (transform.childCount <= 0)
				return null;

			return transform.GetChild(transform.childCount - 1);
		}

		/// <summary>
		/// The transform as its derived type, e.g. a RectTransform; null when it is not one.
		/// </summary>
		public static T As<T>(this Transform transform) where T : Transform
		{
			return transform as T;
		}

		/// <summary>
		/// Return rect that fully contains the input axis-aligned points.
		/// </summary>
		private static Rect MinAndMaxToBBox(Vector2 minPoint, Vector2 maxPoint)
		{
			// For example, min (1, 2) and max (4, 6) give x 1, y 2, width 3 and height 4.
			return new Rect(minPoint.x, minPoint.y, maxPoint.x - minPoint.x, maxPoint.y - minPoint.y);
		}

		public static Rect GetWorldBoundingBox(this RectTransform rectTransform)
		{
			// Only the local rect's min and max corners are mapped to world space, and z is
			// dropped in the Vector2 conversion.
			Vector2 minPoint = rectTransform.TransformPoint(rectTransform.rect.min);
			Vector2 maxPoint = rectTransform.TransformPoint(rectTransform.rect.max);

			return MinAndMaxToBBox(minPoint, maxPoint);
		}

		/// <summary>
		/// Every visited child must be a RectTransform, as the cast requires. depth counts levels
		/// below the first call's node, and a node deeper than maxDepth is skipped along with its
		/// subtree.
		/// </summary>
		private static void GetChildrenWorldBoundingBoxInternal(RectTransform rectTransform, ref Vector2 childMin, ref Vector2 childMax, int depth, int maxDepth)
		{
			if (depth > maxDepth)
				return;

			childMin = Vector2.Min(childMin, rectTransform.TransformPoint(rectTransform.rect.min));
			childMax = Vector2.Max(childMax, rectTransform.TransformPoint(rectTransform.rect.max));

			for (int x = 0; x < rectTransform.childCount; ++x)
			{
				GetChildrenWorldBoundingBoxInternal((RectTransform)rectTransform.GetChild(x), ref childMin, ref childMax, depth + 1, maxDepth);
			}
		}

		public static bool TryGetChildrenWorldBoundingBox(this RectTransform rectTransform, out Rect childrenRect, int maxDepth = int.MaxValue)
		{
			// No children, or a maxDepth below 1, gives false with an empty Rect.
			if (rectTransform.childCount == 0)
			{
				childrenRect = new Rect();
				return false;
			}

			if (maxDepth < 1)
			{
				Debug.LogError($"Max child depth ({maxDepth}) must be at least 1.", rectTransform.gameObject);
				childrenRect = new Rect();
				return false;
			}

			Vector2 childMin = Vector2.positiveInfinity;
			Vector2 childMax = Vector2.negativeInfinity;

			for (int i = 0; i < rectTransform.childCount; ++i)
			{
				// Children start at depth 1, so maxDepth 1 covers direct children only and
				// maxDepth 2 adds grandchildren. The parent's own rect never counts.
				GetChildrenWorldBoundingBoxInternal((RectTransform)rectTransform.GetChild(i), ref childMin, ref childMax, 1 /*depth*/, maxDepth);
			}

			childrenRect = MinAndMaxToBBox(childMin, childMax);
			return true;
		}

		/// <summary>
		/// Walk the entire Transform tree to find the first child with the matching tag.
		/// </summary>
		public static Transform FindChildByTag(this Transform transform, string tag)
		{
			// Pre-order depth-first: the transform itself is tested first, then each child subtree
			// in index order, and the first match is returned.
			Transform FindTransformByTag_Internal(Transform current)
			{
				if (current.CompareTag(tag))
					return current;

				int childCount = current.childCount;
				for (int i = 0; i < childCount; ++i)
				{
					Transform result = FindTransformByTag_Internal(current.GetChild(i));
					if (result != null)
						return result;
				}

				return null;
			}

			return FindTransformByTag_Internal(transform);
		}

		public static Rect GetCombinedWorldBoundingBox(RectTransform[] rectTransforms, bool includeChildren = false)
		{
			Vector2 minPoint = Vector2.positiveInfinity;
			Vector2 maxPoint = Vector2.negativeInfinity;

			foreach (RectTransform rectTransform in rectTransforms)
			{
				if (includeChildren)
				{
					// Each given transform starts at depth 0 with no limit, so it and all of its
					// descendants count.
					GetChildrenWorldBoundingBoxInternal(rectTransform, ref minPoint, ref maxPoint, 0, int.MaxValue);
				}
				else
				{
					minPoint = Vector2.Min(minPoint, rectTransform.TransformPoint(rectTransform.rect.min));
					maxPoint = Vector2.Max(maxPoint, rectTransform.TransformPoint(rectTransform.rect.max));
				}
			}

			// An empty array leaves both points at their infinities, and the Rect is built from
			// those.
			return MinAndMaxToBBox(minPoint, maxPoint);
		}

		public static void HideChildren(this Transform listParent)
		{
			// Only direct children are deactivated. Deeper objects keep their own active flag.
			foreach (Transform child in listParent)
			{
				child.gameObject.SetActive(false);
			}
		}

		public static string GetTransformPath(this Transform obj, bool includeSelf = true, Transform root = null)
		{
			var names = new System.Collections.Generic.List<string>(16);
			if (includeSelf)
				names.Add(obj.name);

			if (root == null)
				root = obj.root;

			// The walk stops below root, so root's name never appears. For example, Root/A/B/C
			// called on C collects C, B, A, which is reversed to "A/B/C", or "A/B" without self.
			while (obj.parent != null && obj.parent != root)
			{
				obj = obj.parent;
				names.Add(obj.name);
			}

			// Build path from bottom to top.
			var path = new System.Text.StringBuilder();
			for (int i = names.Count - 1; i >= 0; --i)
			{
				path.Append(names[i]);
				if (i - 1 >= 0)
					path.Append("/");
			}

			return path.ToString();
		}

		/// <summary>
		/// Search for a transform based on a predicate; if found return the transform.  If not, return null.
		/// </summary>
		public static Transform Search(this Transform transform, System.Func<Transform, bool> searchFor)
		{
			if (searchFor(transform))
				return transform;

			Transform foundChild = null;
			// The children are searched in order only after the transform itself fails the
			// predicate, and the first match in any subtree wins.
			foreach (Transform child in transform)
			{
				foundChild = child.Search(searchFor);
				if (foundChild != null)
					return foundChild;
			}

			return foundChild;
		}

		/// <summary>
		/// Recursively searches from this transform for child with matching name.
		/// </summary>
		public static Transform SearchForChildByName(this Transform transform, string searchName)
		{
			if (transform.name == searchName)
				return transform;

			for (int i = 0; i < transform.childCount; ++i)
			{
				Transform returnTransform = transform.GetChild(i).SearchForChildByName(searchName);
				// Unity's bool conversion treats a destroyed Transform as null here.
				if (returnTransform)
					return returnTransform;
			}

			return null;
		}

		public static void CopyLocalTransformValues(this Transform transform, Transform fromTransform)
		{
			// Local values are copied, so the world placement still depends on this transform's
			// own parent.
			transform.localPosition = fromTransform.localPosition;
			transform.localRotation = fromTransform.localRotation;
			transform.localScale = fromTransform.localScale;
		}
	}
}

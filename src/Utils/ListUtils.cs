/*
 * Extension and factory helpers for lists, collections and dictionaries: padding and filling,
 * stack-style pops, random picks drawn through RandomContainer with the caller's
 * IRandomIdentifierContainer, removal by predicate or by marking with default, linear searches,
 * and freeing or destroying elements before clearing. Several removals swap the last element into
 * the gap, which avoids shifting but changes element order. The "best values" helpers sort the
 * caller's list in place before choosing, so callers see it reordered afterwards. ListCombiner
 * chains read-only lists so one foreach walks them in order without copying their elements. Inside
 * this namespace, calls such as Contains on an IReadOnlyList bind to the versions here before the
 * System.Linq ones.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;
using UnityEngine;
using Assets.Code.Math;
using Assets.Code.Math.Randomizer;
using Assets.Code.Utils.Interfaces;

namespace Assets.Code.Utils
{
	public static class ListUtils
	{
		// --misc

		public static void AddAt<T>(this IList<T> container, T item, int index)
		{
			// Pads with default values until index is valid, then overwrites that slot rather than
			// inserting; e.g. Count 2 and index 4 adds three defaults (Count 5) and sets slot 4.
			while (index + 1 > container.Count) //NOTE doesn't insert!
			{
				container.Add(default(T));
			}

			container[index] = item;
		}

		/// <summary>
		/// Returns true only when the item was absent and got appended, using the list's own
		/// equality.
		/// </summary>
		public static bool AddIfDoesntContain<T>(this IList<T> container, T item)
		{
			bool added = false;
			if (!container.Contains(item))
			{
				container.Add(item);
				added = true;
			}
			return added;
		}

		/// <summary>
		/// Builds length separately constructed instances; a length of 0 or below gives an empty
		/// list.
		/// </summary>
		public static List<T> Create<T>(int length) where T : new()
		{
			List<T> container = new List<T>();
			for (int i = 0; i < length; i++)
			{
				container.Add(new T());
			}
			return container;
		}

		/// <summary>
		/// Every slot holds the same baseObj, so for a reference type all entries are one shared
		/// object.
		/// </summary>
		public static List<T> Create<T>(int length, T baseObj)
		{
			List<T> container = new List<T>();
			for (int i = 0; i < length; i++)
			{
				container.Add(baseObj);
			}
			return container;
		}

		public static List<T> Create<T>(T firstObj, params T[] rest)
		{
			List<T> container = new List<T>() { firstObj };
			container.AddRange(rest);
			return container;
		}

		/// <summary>
		/// A null list yields an empty string; the separator goes only between elements, so [1,2,3]
		/// gives "1, 2, 3".
		/// </summary>
		public static string ToSeparatedString<ElemT>(this List<ElemT> container, string seperator = ", ")
		{
			StringBuilder sb = new StringBuilder();
			if (container != null)
			{
				int length = container.Count;
				if (length > 0)
				{
					sb.Append(container[0].ToString());
				}

				for (int i = 1; i < length; i++)
				{
					sb.Append(seperator);
					sb.Append(container[i].ToString());
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Appends baseObj until Count reaches targetLength; a list already that long is left
		/// unchanged.
		/// </summary>
		public static void FillUpto<T>(this List<T> container, int targetLength, T baseObj)
		{
			for (int i = container.Count; i < targetLength; i++)
			{
				container.Add(baseObj);
			}
		}

		/// <summary>
		/// Same as the overload above, but each added slot gets its own new instance.
		/// </summary>
		public static void FillUpto<T>(this List<T> container, int targetLength)
			where T : new()
		{
			for (int i = container.Count; i < targetLength; i++)
			{
				container.Add(new T());
			}
		}

		/// <summary>
		/// The index is passed through MathUtils.Min with the last valid index; an empty list
		/// returns default(T) without indexing.
		/// </summary>
		public static T GetValueAtCappedIndex<T>(this IReadOnlyList<T> container, int index)
		{
			T value = default(T);

			int collectionCount = container.Count;
			if (collectionCount > 0)
			{
				int cappedIndex = MathUtils.Min(index, collectionCount - 1);
				value = container[cappedIndex];
			}
			return value;
		}

		public static int GetLoopedIndex<T>(this IReadOnlyList<T> container, int index, int delta)
		{
			int length = container.Count();
			// Adding Count before the modulo wraps negative steps: Count 5, index 0, delta -1
			// gives (0-1+5)%5 = 4, and index 4, delta 1 gives 0. One added Count keeps the result
			// non-negative only while index+delta >= -Count.
			return (index + delta + length) % length;
		}


		// --Empty checks

		public static bool IsEmpty<T>(this IReadOnlyCollection<T> container)
		{
			return container.Count == 0;
		}


		/// <summary>
		/// A null list counts as empty, so IsEmpty is never called on null.
		/// </summary>
		public static bool IsNullOrEmpty<T>(this IReadOnlyList<T> container)
		{
			return container == null || container.IsEmpty();
		}

		// --randomization

		public static void Randomize<T>(this List<T> container, IRandomIdentifierContainer randomIdentifier)
		{
			// Draws up to Count values from a Deck built over the container into a separate list,
			// then clears and refills the same list instance in the drawn order.
			List<T> randomContainer = new List<T>();
			Deck<T> deck = new Deck<T>(container);

			int length = container.Count;
			container.Clear();
			for (int i = 0; i < length; i++)
			{
				if (deck.CanGetRandomValue())
				{
					randomContainer.Add(deck.GetRandomValue(randomIdentifier));

				}
			}
			container.AddRange(randomContainer);
		}

		public static T GetRandomValue<T>(this IReadOnlyList<T> container, IRandomIdentifierContainer randomIdentifier)
		{
			// The index comes from RandomContainer.Range between 0 and Count for the given
			// identifier.
			int index = RandomContainer.Range(randomIdentifier, 0, container.Count);
			return container[index];
		}

		public static T GetRandomOfBestValues<T>(this List<T> container, IRandomIdentifierContainer randomIdentifier
			, IComparer<T> comparer)
		{
			//sorted, from lower to higher
			container.Sort(comparer);

			// Sorting ascending puts the lowest per comparer first, and the loop counts the run
			// equal to it. E.g. [3,1,1,2] sorts to [1,1,2,3], numBestElements becomes 2, and one
			// of the two 1s is picked. An empty list fails at container[0].
			T val = container[0];
			int numBestElements = 1;
			while (numBestElements < container.Count &&
				comparer.Compare(val, container[numBestElements]) == 0)
			{
				numBestElements++;
			}

			return container[RandomContainer.Range(randomIdentifier, 0, numBestElements)];
		}

		public static T GetRandomOfBestValues<T>(this List<T> container
			, IRandomIdentifierContainer randomIdentifier
			, System.Comparison<T> comparison)
		{
			//sorted, from lower to higher
			container.Sort(comparison);

			// Same selection as the IComparer overload, driven by a Comparison delegate.
			T val = container[0];
			int numBestElements = 1;
			while (numBestElements < container.Count &&
				comparison(val, container[numBestElements]) == 0)
			{
				numBestElements++;
			}

			return container[RandomContainer.Range(randomIdentifier, 0, numBestElements)];
		}

		public static T GetRandomOfBestValuesWithLastSwap<T>(this List<T> container, IRandomIdentifierContainer randomIdentifier
			, IComparer<T> comparer)
		{
			//sorted, from lower to higher
			container.Sort(comparer);

			T val = container[0];
			int numBestElements = 1;
			while (numBestElements < container.Count &&
				comparer.Compare(val, container[numBestElements]) == 0)
			{
				numBestElements++;
			}
			int index = RandomContainer.Range(randomIdentifier, 0, numBestElements);
			T bestFound = container[index];
			// Swapping in the last element, which is the largest after sorting, leaves the list
			// unsorted afterwards.
			container.RemoveAtWithLastSwap(index);

			return bestFound;
		}

		public static List<T> GetRandomSubset<T>(this List<T> container, IRandomIdentifierContainer randomIdentifier, int subsetSize)
		{
			// Works on a copy, so the source is untouched; random elements are popped until
			// subsetSize remain, and survivors keep their relative order. A subsetSize at or above
			// Count returns a full copy.
			List<T> containerCopy = new List<T>(container);
			while (containerCopy.Count > subsetSize)
			{
				containerCopy.PopRandomValue(randomIdentifier);
			}

			return containerCopy;
		}


		// --stack based stuff

		public static void Push<T>(this IList<T> container, T element)
		{
			container.Add(element);
		}

		public static T Pop<T>(this IList<T> container)
		{
			// Pops from the end, so Push and Pop give last-in-first-out order.
			int lastIndex = container.Count - 1;
			T element = container[lastIndex];
			container.RemoveAt(lastIndex);
			return element;
		}

		public static T PopFront<T>(this IList<T> container)
		{
			// Removing index 0 shifts every remaining element down one place.
			int frontIndex = 0;
			T element = container[frontIndex];
			container.RemoveAt(frontIndex);
			return element;
		}

		public static T PopRandomValue<T>(this IList<T> container, IRandomIdentifierContainer randomIdentifier)
		{
			// RemoveAt keeps the order of the remaining elements, unlike
			// PopRandomValueWithLastSwap.
			int index = RandomContainer.Range(randomIdentifier, 0, container.Count);
			T value = container[index];
			container.RemoveAt(index);

			return value;
		}

		public static T PopRandomOfBestValues<T>(this List<T> container
			, IRandomIdentifierContainer randomIdentifier
			, System.Comparison<T> comparison)
		{
			//sorted, from lower to higher
			container.Sort(comparison);

			// After the ascending sort, one element tied with the lowest is removed with RemoveAt,
			// so the rest stays sorted.
			T val = container[0];
			int numBestElements = 1;
			while (numBestElements < container.Count &&
				comparison(val, container[numBestElements]) == 0)
			{
				numBestElements++;
			}

			int index = RandomContainer.Range(randomIdentifier, 0, numBestElements);
			T bestElem = container[index];
			container.RemoveAt(index);
			return bestElem;
		}

		public static T PopRandomValueWithLastSwap<T>(this IList<T> container, IRandomIdentifierContainer randomIdentifier)
		{
			// Swap removal avoids the shift but moves the last element into the picked slot.
			int index = RandomContainer.Range(randomIdentifier, 0, container.Count);
			T value = container[index];
			container.RemoveAtWithLastSwap(index);

			return value;
		}



		public static void ClearAndDestroyGObj<T>(this IList<T> container)
			where T : MonoBehaviour
		{
			// In edit mode Destroy cannot be used, so DestroyImmediate runs; in play mode Destroy
			// defers removal to the end of the frame. Whole GameObjects are destroyed, not just
			// the components.
			if (EditorApplicationUtils.IN_EDIT_MODE)
			{
				foreach (T obj in container)
				{
					GameObject.DestroyImmediate(obj.gameObject);
				}
			}
			else
			{
				foreach (T obj in container)
				{
					GameObject.Destroy(obj.gameObject);
				}
			}

			// Clearing afterwards leaves the list with no references to destroyed objects.
			container.Clear();
		}

		public static void ClearAndDestroy<T>(this IList<T> container)
			where T : Object
		{
			// Destroys the objects themselves, e.g. a component rather than its GameObject, with
			// the deferred Object.Destroy.
			foreach (T obj in container)
			{
				Object.Destroy(obj);
			}
			container.Clear();
		}

		public static void ClearAndFree<T>(this IList<T> container)
			where T : IFreeable
		{
			for (int i = 0; i < container.Count; i++)
			{
				// Each element is freed while still in the list; the list is cleared only after
				// all Free calls.
				container[i].Free();
			}
			container.Clear();
		}

		public static void ClearAndFree<TKey, TVal>(this IDictionary<TKey, TVal> container)
			where TVal : IFreeable
		{
			// Every value is freed; keys are dropped only by the Clear that follows.
			foreach (TVal val in container.Values)
			{
				val.Free();
			}
			container.Clear();
		}

		public static void RemoveAtWithLastSwap<T>(this IList<T> container, int index)
		{
			// Constant-time removal that breaks order: [a,b,c,d] at index 1 becomes [a,d,c].
			// Removing the last index copies it onto itself and then drops it.
			container[index] = container.Last();
			container.RemoveAt(container.Count - 1);
		}


		public static void RemoveAllDefault<T>(this List<T> container)
		{
			// The default equality comparer makes reference types lose null entries and value
			// types lose zero-like values such as 0 or false.
			container.RemoveAll(element =>
			{
				return EqualityComparer<T>.Default.Equals(element, default(T));
			});
		}

		public static void RemoveAllDuplicates<T>(this List<T> container)
		{
			// Rebuilt in place, so callers holding this list see only the distinct elements.
			List<T> temp = container.Distinct().ToList();
			container.Clear();
			container.AddRange(temp);
		}

		public static void RemoveAllAfter<T>(this List<T> container, int indexToRemoveAfter
			, System.Predicate<T> removePredicate)
		{
			// Matches after indexToRemoveAfter are marked with default, then all defaults are
			// dropped in one pass; any element already equal to default, even before the index, is
			// removed too.
			int i = indexToRemoveAfter + 1;
			for (; i < container.Count; i++)
			{
				if (removePredicate(container[i]))
				{
					container[i] = default(T);
				}
			}
			container.RemoveAllDefault();
		}

		public static void RemoveAfter<T>(this List<T> container,
			System.Predicate<T> removePredicate,
			int indexToRemoveAfter)
		{
			// Removes only the first match after the index.
			RemoveAfter(container, removePredicate, indexToRemoveAfter, 1);
		}

		public static void RemoveAfter<T>(this List<T> container
			, System.Predicate<T> removePredicate
			, int indexToRemoveAfter
			, int amountToRemove)
		{
			// Marks at most amountToRemove matches after the index, e.g. amount 2 marks the first
			// two; RemoveAllDefault then drops every default-valued element in the list.
			int i = indexToRemoveAfter + 1;
			for (; i < container.Count; i++)
			{
				if (removePredicate(container[i]))
				{
					container[i] = default(T);
					amountToRemove--;
				}

				if (amountToRemove == 0)
				{
					break;
				}
			}
			container.RemoveAllDefault();
		}

		public static void RemoveMultiple<T>(this List<T> container, IReadOnlyList<T> toRemoveContainer)
		{
			// List.Remove drops one occurrence per entry, so a value repeated in toRemoveContainer
			// removes that many occurrences.
			foreach (T elem in toRemoveContainer)
			{
				container.Remove(elem);
			}
		}

		public static void RemoveFirst<T>(this List<T> container, System.Predicate<T> removePredicate)
		{
			// Only the first match is removed; with no match the list is unchanged.
			int removedIndex = -1;
			for (int i = 0; i < container.Count; i++)
			{
				if (removePredicate(container[i]))
				{
					removedIndex = i;
					break;
				}
			}

			if (removedIndex >= 0)
			{
				container.RemoveAt(removedIndex);
			}
		}

		public static void RemoveAllNull<T>(this List<T> container)
		   where T : class
		{
			container.RemoveAll(item => item == null);
		}

		public static void Filter<T>(this List<T> container, List<T> filterList)
		{
			// Keeps only items also found in filterList, which is searched once per item.
			container.RemoveAll(item => !filterList.Contains(item));
		}

		public static List<T> Copy<T>(this IReadOnlyList<T> container)
		{
			// Shallow copy: the new list shares its elements with the source.
			return new List<T>(container);
		}

		public static object Clone<T>(this List<T> container)
			where T : class, System.ICloneable
		{
			// The clone keeps the source's Capacity and its null slots; each non-null element is
			// cloned and cast back with as, which yields null if Clone returns another type.
			List<T> cloneList = new List<T>(container.Capacity);

			foreach (T origVal in container)
			{
				if (origVal != null)
				{
					cloneList.Add(origVal.Clone() as T);
				}
				else
				{
					cloneList.Add(null);
				}
			}

			return cloneList;
		}

		public static T Mid<T>(this IReadOnlyList<T> container)
		{
			int count = container.Count;
			// Integer division picks the upper middle for even counts: Count 4 gives index 2, and
			// Count 5 also gives index 2.
			int midIndex = count / 2;
			T midRef = container[midIndex];
			return midRef;
		}

		public static T First<T>(this IReadOnlyList<T> container)
		{
			return container[0];
		}

		public static T Last<T>(this IReadOnlyList<T> container)
		{
			return container[container.Count - 1];
		}

		public static bool ContainsAny<T>(this IReadOnlyList<T> container, IEnumerable<T> checkEnumerable)
		{
			bool contains = false;
			// A null checkEnumerable gives false, and the search stops at the first hit;
			// container.Contains binds to this class's null-aware Contains.
			if (checkEnumerable != null)
			{
				foreach (T check in checkEnumerable)
				{
					if (container.Contains(check))
					{
						contains = true;
						break;
					}
				}
			}
			return contains;
		}

		public static bool ContainsAll<T>(this IReadOnlyList<T> container, IEnumerable<T> checkEnumerable)
		{
			// Starts true, so a null or empty checkEnumerable gives true; every element is
			// checked, with no early stop.
			bool contains = true;
			if (checkEnumerable != null)
			{
				foreach (T check in checkEnumerable)
				{
					contains &= container.Contains(check);
				}
			}
			return contains;
		}

		public static void AddRange<T>(this ICollection<T> container, IReadOnlyCollection<T> range)
		{
			// On a receiver typed List<T>, the compiler picks List's own AddRange over this one.
			foreach (T element in range)
			{
				container.Add(element);
			}
		}

		public static void AddRangeUnique<T>(this ICollection<T> container, IReadOnlyCollection<T> range)
		{
			foreach (T element in range)
			{
				// Checked against the growing container, so duplicates inside range are added only
				// once.
				if (!container.Contains(element))
				{
					container.Add(element);
				}
			}
		}

		public static void AddRangeIf<T>(this ICollection<T> container, ICollection<T> range, System.Func<T, bool> eval)
		{
			foreach (T element in range)
			{
				if (eval(element))
				{
					container.Add(element);
				}
			}
		}

		public static void RemoveRangeWithLastSwap<T>(this IList<T> container, IReadOnlyList<T> range)
		{
			// Each element is found with IndexOf and swap-removed, so the container's order
			// changes after each removal.
			foreach (T elem in range)
			{
				int index = container.IndexOf(elem);
				container.RemoveAtWithLastSwap(index);
			}
		}

		public static void RemoveRange<T>(this ICollection<T> container, IReadOnlyList<T> range)
		{
			// Each entry removes at most one matching element; absent ones are skipped.
			foreach (T element in range)
			{
				container.Remove(element);
			}
		}

		public static void RemoveRange<TKey, TVal>(this IDictionary<TKey, TVal> container, IReadOnlyList<TKey> range)
		{
			foreach (TKey element in range)
			{
				container.Remove(element);
			}
		}

		public static void RemoveAndFreeRange<T>(this ICollection<T> container, IReadOnlyList<T> range)
			where T : IFreeable
		{
			// Each element in range is freed whether or not it was in the container.
			foreach (T element in range)
			{
				container.Remove(element);
				element.Free();
			}
		}

		public static void RemoveAndFreeRange<TKey, TVal>(this IDictionary<TKey, TVal> container, IReadOnlyList<TKey> range)
			where TVal : IFreeable
		{
			foreach (TKey element in range)
			{
				// Only values whose key is present are freed, and Free runs before the entry is
				// removed.
				if (container.ContainsKey(element))
				{
					container[element].Free();
					container.Remove(element);
				}
			}
		}


		// --by function eval

		public static TObj GetLargest<TObj, TValue>(this IReadOnlyList<TObj> container, System.Func<TObj, TValue> evalFunc)
			where TValue : System.IComparable
		{
			// Starts from the first element and replaces it only on a strictly larger value, so
			// ties keep the earliest; e.g. values 2, 5, 5 return the first 5. An empty list fails
			// at First.
			TObj foundObj = container.First();
			TValue foundVal = evalFunc.Invoke(foundObj);

			int numElements = container.Count;
			for (int i = 1; i < numElements; i++)
			{
				TObj obj = container[i];
				TValue val = evalFunc.Invoke(obj);
				if (val.CompareTo(foundVal) > 0)
				{
					foundObj = obj;
					foundVal = val;
				}
			}

			return foundObj;
		}

		public static TObj GetSmallest<TObj, TValue>(this IReadOnlyList<TObj> container, System.Func<TObj, TValue> evalFunc)
			where TValue : System.IComparable
		{
			// Replaces only on a strictly smaller value, so ties keep the earliest element.
			TObj foundObj = container.First();
			TValue foundVal = evalFunc.Invoke(foundObj);

			int numElements = container.Count;
			for (int i = 1; i < numElements; i++)
			{
				TObj obj = container[i];
				TValue val = evalFunc.Invoke(obj);
				if (val.CompareTo(foundVal) < 0)
				{
					foundObj = obj;
					foundVal = val;
				}
			}

			return foundObj;
		}


		public static bool Contains<T>(this IReadOnlyList<T> container, T wantedItem)
		{
			foreach (T item in container)
			{
				// Two nulls count as a match; otherwise the element's own Equals decides, and it
				// is never called on a null element.
				bool bothAreNull = item == null && wantedItem == null;
				bool contains = item != null && item.Equals(wantedItem);
				if (bothAreNull || contains)
				{
					return true;
				}
			}
			return false;
		}

		public static T Find<T>(this IReadOnlyList<T> container, System.Predicate<T> predicate)
		{
			// Returns default when nothing matches, which looks the same as a matching default
			// element.
			T element = default(T);
			int count = container.Count;
			for (int i = 0; i < count; i++)
			{
				T check = container[i];
				if (predicate(check))
				{
					element = check;
					break;
				}
			}

			return element;
		}

		public static int FindIndex<T>(this IReadOnlyList<T> container, System.Predicate<T> predicate)
		{
			int index = -1;
			int count = container.Count;
			for (int i = 0; i < count; i++)
			{
				T check = container[i];
				if (predicate(check))
				{
					index = i;
					break;
				}
			}
			return index;
		}

		public static int FindIndexByMember<EntryT, MemberT>(this IReadOnlyList<EntryT> list, MemberT value, MatchFunction<EntryT, MemberT> matchFunc)
		{
			int result = -1;
			int count = list.Count;
			for (int i = 0; i < count; i++)
			{
				EntryT entry = list[i];
				// matchFunc gets each entry with the searched value; the first entry it accepts
				// gives the index, else -1.
				if (matchFunc(entry, value))
				{
					result = i;
					break;
				}
			}

			return result;
		}

		public static int FindIndex<T>(this IReadOnlyList<T> container, T wantedItem)
		{
			int index = -1;
			int count = container.Count;
			for (int i = 0; i < count; i++)
			{
				T check = container[i];
				if (check.Equals(wantedItem))
				{
					index = i;
					break;
				}
			}
			return index;
		}

		public static T FindLast<T>(this IReadOnlyList<T> container, System.Predicate<T> predicate)
		{
			T element = default(T);
			int count = container.Count;
			// Scans from the end, so the last match is returned, or default if none.
			for (int i = count - 1; i >= 0; i--)
			{
				T check = container[i];
				if (predicate(check))
				{
					element = check;
					break;
				}
			}
			return element;
		}

		public static int FindLastIndex<T>(this IReadOnlyList<T> container, T wantedItem)
		{
			int index = -1;
			int count = container.Count;
			// Scans backwards, giving the last index whose element Equals wantedItem, or -1.
			for (int i = count - 1; i >= 0; i--)
			{
				T check = container[i];
				if (check.Equals(wantedItem))
				{
					index = i;
					break;
				}
			}
			return index;
		}

		public static int FindLastIndex<T>(this IReadOnlyList<T> container, System.Predicate<T> predicate)
		{
			int index = -1;
			int count = container.Count;
			for (int i = count - 1; i >= 0; i--)
			{
				T check = container[i];
				if (predicate(check))
				{
					index = i;
					break;
				}
			}
			return index;
		}

		public static T[] ToArray<T>(this IReadOnlyList<T> container)
		{
			int count = container.Count;
			T[] array = new T[count];
			for (int i = 0; i < count; i++)
			{
				array[i] = container[i];
			}
			return array;
		}

		public static int IndexOf<T>(this IReadOnlyList<T> container, T value)
			where T : class
		{
			int count = container.Count;
			for (int i = 0; i < count; i++)
			{
				// The default comparer handles null on either side.
				if (EqualityComparer<T>.Default.Equals(container[i], value))
				{
					return i;
				}
			}
			return -1;
		}

		public static int IndexOf<T>(this IReadOnlyList<T> container, T value, IComparer<T> comparer)
			where T : class
		{
			int count = container.Count;
			for (int i = 0; i < count; i++)
			{
				// A Compare result of 0 counts as equal, so any ordering comparer can serve as the
				// equality test.
				if (comparer.Compare(container[i], value) == 0)
				{
					return i;
				}
			}
			return -1;
		}

		public static bool EqualContent<T>(this IReadOnlyList<T> container, IReadOnlyList<T> compareContainer)
		{
			bool isEqual = true;
			int thisSize = container.Count;
			int otherSize = compareContainer.Count;
			// Lists of different length are unequal; otherwise elements are compared pairwise in
			// order, so the same elements in another order are unequal.
			if (thisSize == otherSize)
			{
				for (int i = 0; i < thisSize; i++)
				{
					if (!container[i].Equals(compareContainer[i]))
					{
						isEqual = false;
						break;
					}
				}
			}
			else
			{
				isEqual = false;
			}

			return isEqual;
		}


		/// <summary>
		/// This will produce a list combiner out of this list followed by the other one.
		/// </summary>
		public static ListCombiner<T> FollowedBy<T>(this IReadOnlyList<T> container, params IReadOnlyList<T>[] others)
		{
			return new ListCombiner<T>(container, others);
		}

		/// <summary>
		/// This will produce a list combiner out of this list followed by the other one.
		/// </summary>
		public static ListCombiner<T> FollowedBy<T>(this IReadOnlyList<T> container, ListCombiner<T> o)
		{
			// Taking a combiner copies its list references, giving one flat chain rather than a
			// nested one.
			return new ListCombiner<T>(container, o);
		}



		/// <summary>
		/// Used to combine two lists to operate over
		/// </summary>
		public class ListCombiner<T> : IEnumerable<T>
		{
			/// <summary>
			/// Holds references to the source lists; elements are never copied, so later changes to
			/// those lists show up during enumeration.
			/// </summary>
			private List<IReadOnlyList<T>> m_listOfLists;

			public ListCombiner(params IReadOnlyList<T>[] lists)
			{
				m_listOfLists = new List<IReadOnlyList<T>>(lists);
			}

			public ListCombiner(IReadOnlyList<T> first, params IReadOnlyList<T>[] olists)
			{
				m_listOfLists = new List<IReadOnlyList<T>>();
				m_listOfLists.Add(first);
				m_listOfLists.AddRange(olists);
			}

			public ListCombiner(IReadOnlyList<T> first, ListCombiner<T> o)
			{
				m_listOfLists = new List<IReadOnlyList<T>>();
				m_listOfLists.Add(first);
				// Appends the other combiner's lists, not the combiner itself.
				m_listOfLists.AddRange(o.m_listOfLists);
			}

			public IEnumerator<T> GetEnumerator()
			{
				// Each call returns a new enumerator, so separate iterations keep separate
				// positions.
				return new ListCombinerEnumerator(this);
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return new ListCombinerEnumerator(this);
			}

			private class ListCombinerEnumerator : IEnumerator<T>
			{
				private ListCombiner<T> m_combinedLists;
				private int m_currList;
				/// <summary>
				/// Position starts before the first element of list 0; MoveNext must be called
				/// before Current.
				/// </summary>
				private int m_currIndexInList = -1;

				public ListCombinerEnumerator(ListCombiner<T> combinedLists)
				{
					m_combinedLists = combinedLists;
				}

				public T Current
				{
					get
					{
						return m_combinedLists.m_listOfLists[m_currList][m_currIndexInList];
					}
				}

				object IEnumerator.Current
				{
					get
					{
						return m_combinedLists.m_listOfLists[m_currList][m_currIndexInList];
					}
				}

				public bool MoveNext()
				{
					bool moved = false;
					// Advances within the current list; when that runs out it moves to the next
					// list at index -1 and retries, so empty lists are skipped. E.g. lists [a],
					// [], [b] yield a then b, and false comes once m_currList passes the last
					// list.
					while (m_currList < m_combinedLists.m_listOfLists.Count)
					{
						m_currIndexInList++;
						if (m_currIndexInList < m_combinedLists.m_listOfLists[m_currList].Count)
						{
							moved = true;
							break;
						}
						else
						{
							m_currList++;
							m_currIndexInList = -1;
						}

					}

					return moved;
				}


				public void Reset()
				{
					// Returns to the state set at construction, before the first element.
					m_currList = 0;
					m_currIndexInList = -1;
				}

				private bool disposedValue;
				protected virtual void Dispose(bool disposing)
				{
					// Only drops the reference to the combiner; the enumerator holds nothing else
					// to release.
					if (!disposedValue)
					{
						m_combinedLists = null;
					}
					disposedValue = true;
				}

				~ListCombinerEnumerator()
				{
					Dispose(false);
				}

				public void Dispose()
				{
					Dispose(true);
					System.GC.SuppressFinalize(this);
				}
			}

		}
	}
}

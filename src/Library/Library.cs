/*
 * Generic singleton store of keyed elements, kept in a list for ordered and indexed access and in
 * a dictionary for key lookup. The loading sequencer calls PreInit to publish the instance, then
 * Initialize once to run the subclass's InitInternal and raise EventLibraryLoaded, and DoShutdown
 * to empty both collections and allow a later re-initialization. Elements enter through
 * AddLibraryElement, which merges duplicate keys when both elements are IAddable, and queries
 * return default values rather than throwing on misses. Once scenes are loaded, every element is
 * validated and pairs are checked for duplicate keys and equal elements, unless a debug preference
 * skips it.
 */
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Loading;
using Assets.Code.Math;
using Assets.Code.Math.Randomizer;
using Assets.Code.Resource;
using Assets.Code.UI;
using Assets.Code.Utils;
using RedExternal;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Library
{
    public abstract class Library<LibraryElementKeyType, LibraryElementType> : SingletonMonoBehaviour<Library<LibraryElementKeyType, LibraryElementType>>, ILibrary, IScenesLoadedStart
        where LibraryElementType : ILibraryElement<LibraryElementKeyType>
    {
        public abstract IResourceDatabase GetResourceDatabase();

		/// <summary>
		/// Holds elements in insertion order, or the order set by SortLibraryElements; it must stay
		/// in step with m_LibraryDictionary, which AddLibraryElement and RemoveLibraryElement
		/// update together.
		/// </summary>
		List<LibraryElementType> m_LibraryElements;
		Dictionary<LibraryElementKeyType, LibraryElementType> m_LibraryDictionary;
		
		/// <summary>
		/// Started is set before InitInternal runs and finished only after it returns, so
		/// IsInitializationFinished reports false while initialization is still underway.
		/// </summary>
		private bool m_IsInitializedStarted = false;
		private bool m_IsInitializedFinished = false;

		public Library()
        {
			m_LibraryElements = new List<LibraryElementType>();
			m_LibraryDictionary = new Dictionary<LibraryElementKeyType, LibraryElementType>();
        }
		protected override void Awake()
		{
			//Note: Handle library init with it AWAKE this allows Editor only libraries to start programatically if they need
			base.Awake();
		}
        #region Initialization
        [LoadingSequencer.Src.LoadSequencer(null, "PreLoad")]
        public void PreInit()
        {
			//Note: We need to initialize before VeryEarlyInit & EarlyInit so they can use us.
			//Because there is no way to specify Sequence Stops at the Preload phase we rely on programmer discipline that nothing's SequenceStop can rely on the Library.
			s_instance = this;
        }
 
		private object m_InitializationInProgressLock = new object();
        [LoadingSequencer.Src.SystemStart]
        protected override void Initialize()
        {
			// The started flag checked inside the lock makes Initialize run once. A repeated call
			// finds the flag set and does nothing, and that includes a call made from within
			// InitInternal on the same thread, since the lock is re-entrant there.
			lock (m_InitializationInProgressLock)
            {
                if (!m_IsInitializedStarted)
                {
                    base.Initialize();
                    m_IsInitializedStarted = true;

                    InitInternal();
					m_IsInitializedFinished = true;
					// Raised after the finished flag is set, so listeners reacting to the event
					// already see IsInitializationFinished return true.
					EventLibraryLoaded.Trigger(GetType());
				}
			}
		}

		[LoadingSequencer.Src.SystemStop]
		protected override void DoShutdown()
		{
			base.DoShutdown();

			// The subclass teardown runs before the collections are cleared, so DestroyInternal
			// can still see the elements; resetting both flags lets Initialize run again.
			DestroyInternal();

			m_LibraryDictionary.Clear();
			m_LibraryElements.Clear();

			m_IsInitializedStarted = false;
			m_IsInitializedFinished = false;
		}

		public void OnScenesLoadedStart()
        {
            // When this debug preference is set, element validation and duplicate checks are
            // skipped entirely.
            bool sJumpLibraryValidtionChecks = TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION);
            if (!sJumpLibraryValidtionChecks)
            {
                ValidateLibraryElements();
            }
        }

        protected virtual void InitInternal()
		{
		}
		protected virtual void DestroyInternal()
		{
		}
        #endregion

        #region Handling addition of elements (internal)
        public void RemoveAllLibraryElements()
		{
			RemoveAllLibraryElements(null);
		}
		/// <summary>
		/// Iterates the new list built by GetLibraryElements rather than the live list, so removing
		/// inside the loop doesn't alter the collection being enumerated; a null predicate removes
		/// every element.
		/// </summary>
		public void RemoveAllLibraryElements(Predicate<LibraryElementType> filterPredicate)
		{
			foreach (var libraryElement in GetLibraryElements(filterPredicate))
			{
				RemoveLibraryElement(libraryElement);
			}
		}
        #endregion

        #region Handling queries (external)
        /// <summary>
        /// Subclasses return true when being queried while empty is expected, which silences the
        /// warning from ValidateEmptyLibraryElements.
        /// </summary>
        protected virtual bool GetIsEmptyElementsValid()
        {
			return false; //by default an empty library is not valid ("Abstract"=false)
        }

		/// <returns>Number of elements in the Library</returns>
		public int GetNumberOfLibraryElements()
        {
			ValidateEmptyLibraryElements();
			return m_LibraryElements.Count;
		}

		/// <returns>Keys from Library</returns>
		public List<LibraryElementKeyType> GetLibraryElementKeys()
        {
			return new List<LibraryElementKeyType>(m_LibraryDictionary.Keys);
        }

		/// <summary>
		/// Unlike GetLibraryElements with a predicate, this overload calls the predicate on every
		/// element without a null check, so a predicate is required.
		/// </summary>
		public IReadOnlyList<LibraryElementKeyType> GetLibraryElementKeys(Predicate<LibraryElementType> filterPredicate)
		{
			//Note: We're using new because the enumerator is a lot of garbage..
			List<LibraryElementKeyType> foundKeys = new List<LibraryElementKeyType>();
			ValidateEmptyLibraryElements();

			foreach (var element in m_LibraryElements)
			{
				if (filterPredicate(element))
				{
					foundKeys.Add(element.GetKey());
				}
			}
			return foundKeys;
		}

		/// <returns>Found element or null if it is not in the Library</returns>
		public LibraryElementType GetLibraryElement(LibraryElementKeyType libraryElementKey)
		{
			// The null check comes first because Dictionary lookups throw on a null key; an
			// unknown key also yields the default value.
			if (libraryElementKey == null)
			{
				return default(LibraryElementType);
			}
			ValidateEmptyLibraryElements();

			LibraryElementType returnLibraryValue;
			if (!m_LibraryDictionary.TryGetValue(libraryElementKey, out returnLibraryValue))
			{
				returnLibraryValue = default(LibraryElementType);
			}
			return returnLibraryValue;
		}

        public bool TryGetLibraryElement(LibraryElementKeyType libraryElementKey, out LibraryElementType returnLibraryValue)
        {
			return m_LibraryDictionary.TryGetValue(libraryElementKey, out returnLibraryValue);
        }

		/// <param name="index">Index in this library</param>
		/// <returns>Library Element at index</returns>
		public LibraryElementType GetLibraryElementAtIndex(int index)
		{
			// An index at or past Count yields the default value instead of throwing.
			LibraryElementType returnLibraryValue = default(LibraryElementType);
			if(index < m_LibraryElements.Count)
			{
				returnLibraryValue = m_LibraryElements[index];
			}
			return returnLibraryValue;
		}
		/// <summary>
		/// GetLibraryElements:
		/// Note: use this only right before a add or remove operation, to be safe.
		/// To prevent garbage from the enumerator.)
		/// returns		libraryElements				The Library Elements
		/// </summary>
		public IReadOnlyList<LibraryElementType> GetLibraryElements()
		{
			// Returns the live internal list, not a copy, so it reflects later additions, removals
			// and sorting.
			ValidateEmptyLibraryElements();
			return m_LibraryElements;
		}

		/// <param name="libraryElementKeys">Subset of keys</param>
		/// <returns>Subset elements for keys provided</returns>
		public IReadOnlyList<LibraryElementType> GetLibraryElements(IReadOnlyList<LibraryElementKeyType> libraryElementKeys)
		{
			// Keys missing from the library are skipped, so the result can be shorter than the key
			// list.
			List<LibraryElementType> returnLibraryElements = new List<LibraryElementType>();
			for(int i = 0, numLibraryKeys = libraryElementKeys.Count; i < numLibraryKeys; i++)
			{
				LibraryElementType libraryElement;
				if(TryGetLibraryElement(libraryElementKeys[i], out libraryElement))
				{
					returnLibraryElements.Add(libraryElement);
				}
			}
			return returnLibraryElements;
		}

		public bool GetHasLibraryKey(LibraryElementKeyType keyValue)
        {
			return m_LibraryDictionary.ContainsKey(keyValue);
        }

		public bool GetHasLibraryElement(Predicate<LibraryElementType> filterPredicate)
		{
			bool hasValue = false;
			// Stops at the first match; an empty library returns false without the empty-library
			// warning.
			foreach (var element in m_LibraryElements)
			{
				if (filterPredicate(element))
				{
					hasValue = true;
					break;
				}
			}
			return hasValue;
		}


		/// <summary>
		/// GetLibraryElements:
		/// Note: use this only right before a add or remove operation, to be safe.
		/// To prevent garbage from the enumerator.)
		/// param		filterPredicate			Filter function.
		/// returns		libraryElements				The Library Elements
		/// </summary>
		public IReadOnlyList<LibraryElementType> GetLibraryElements(Predicate<LibraryElementType> filterPredicate)
		{
			List<LibraryElementType> matchingLibraryElements = new List<LibraryElementType>();
			ValidateEmptyLibraryElements();
		
			foreach(var element in m_LibraryElements)
			{
				bool shouldAdd = true;
				if (filterPredicate != null)
				{
					shouldAdd = filterPredicate(element);
				}
				
				if (shouldAdd)
				{
					matchingLibraryElements.Add(element);
				}
			}
			return matchingLibraryElements;
		}
    #endregion
 
        #region Handling queries (by function)
        public LibraryElementType GetLibraryElementRandom()
        {
            return GetLibraryElementRandom(null, RandomIdentifier.LIBRARY);
        }

        public LibraryElementType GetLibraryElementRandom(Func<LibraryElementType, float> getLibraryElementRandomChance, IRandomIdentifierContainer randomIdentifier)
		{
			LibraryElementType returnLibraryElementValue = default(LibraryElementType);
			// Weighted mode: each element with a chance above zero becomes a die side with that
			// weight, so chances 1, 3 and 0 leave two sides weighted 1 to 3. If no side was added,
			// the default value is returned.
			if (getLibraryElementRandomChance!=null)
			{
				Dice<LibraryElementType> returnDice = new Dice<LibraryElementType>();
				foreach(var element in m_LibraryElements)
				{
					float elementChance = getLibraryElementRandomChance(element);
					if (elementChance > 0.0f)
					{
						returnDice.AddSide(element, elementChance);
					}
				}
				if (returnDice.CanGetRandomValue())
				{
					returnLibraryElementValue = returnDice.GetRandomValue(randomIdentifier);
				}
			}
			else
			{
				// Uniform mode picks an index below Count; the bounds check lets an empty library
				// return the default value.
				int randomLibraryElementIndex = RandomContainer.UpTo(randomIdentifier, m_LibraryElements.Count);
				if (randomLibraryElementIndex < m_LibraryElements.Count)
				{
					returnLibraryElementValue = m_LibraryElements[randomLibraryElementIndex];
				}
			}
			return returnLibraryElementValue;
		}

		//Reurn first library element which firstPredicate returns true
		public LibraryElementType GetFirstLibraryElement(Predicate<LibraryElementType> firstPredicate)
        {
			LibraryElementType returnELement = default(LibraryElementType);
			foreach (var element in m_LibraryElements)
			{
				if (firstPredicate(element))
				{
					returnELement = element;
					break;
				}
			}
			return returnELement;
        }
        #endregion

        #region Adding/Removing Elements
        public void AddLibraryElement(LibraryElementType libraryElement)
		{
			if (libraryElement != null)
			{
				// Duplicate keys are resolved here. When both the stored and the incoming element
				// implement IAddable, the incoming one is merged into the stored element, which
				// keeps its place in the list and dictionary. Otherwise an error is logged and the
				// incoming element is dropped.
				LibraryElementType existingElement = m_LibraryDictionary.TryGetValue(libraryElement.GetKey());

				// if it is found in the Library, try to add, else add
				if (existingElement != null)
				{
					IAddable existingAddableLibraryElement = existingElement as IAddable;
					IAddable addableLibraryElement = libraryElement as IAddable;

					if (existingAddableLibraryElement != null && addableLibraryElement != null)
					{
						existingAddableLibraryElement.Add(addableLibraryElement);
						RedDebug.Log(TextBasedEditorPrefsBaseType.LIBRARY_TAG, string.Format("Adding duplicate {0} - {1}", TypeUtils.GetLastString(libraryElement.GetType()), libraryElement.GetKey()));
					}
					else
					{
						Debug.LogError(string.Format("Library: Not adding {0}-{1} because it already exists and is not Addable", libraryElement.GetType(), libraryElement.GetKey()));
					}
				}
				else
				{
					m_LibraryElements.Add(libraryElement);
					m_LibraryDictionary.Add(libraryElement.GetKey(), libraryElement);
				}
				// OnAddLibraryElement runs for every non-null element passed in, whether it was
				// stored, merged or rejected as a duplicate.
				OnAddLibraryElement(libraryElement);
			}
			else
			{
				Debug.LogError("Library element is null!");
			}
		}
		public void RemoveLibraryElement(LibraryElementType libraryElement)
		{
			// The list removal matches by element equality while the dictionary removal goes by
			// the element's key.
			m_LibraryElements.Remove(libraryElement);
			m_LibraryDictionary.Remove(libraryElement.GetKey());
			OnRemoveLibraryElement(libraryElement);
		}
		protected virtual void OnAddLibraryElement(LibraryElementType libraryElement)
		{
		}
		protected virtual void OnRemoveLibraryElement(LibraryElementType libraryElement)
		{
		}
        #endregion

        static public bool GetIsLibraryElementsEqual(LibraryElementType libraryElementA, LibraryElementType libraryElementB)
        {
            bool sIsEqual = false;
			// Equality is only tested when the element type implements IEquatable of itself; for
			// any other type the result is false.
			if (typeof(IEquatable<LibraryElementType>).IsAssignableFrom(typeof(LibraryElementType)))
            {
				var libraryElementAIep = libraryElementA as IEquatable<LibraryElementType>;
                if (libraryElementAIep != null)
                {
					sIsEqual = libraryElementAIep.Equals(libraryElementB);
                }
			}
			return sIsEqual;
		}

        public bool IsInitializationFinished()
        {
			return m_IsInitializedFinished;
        }

        /// Internally testing library for dupes, it tests keys and logs
        private void ValidateLibraryElements()
		{
			bool sIsValid = true;

			int sNumLibraryKeys = m_LibraryElements.Count;
			// Each pair of elements is compared once, checking only later indices: with three
			// elements the pairs are 0-1, 0-2 and 1-2. A shared key is logged as a validation
			// failure, while equal elements only produce a warning.
			for (int libraryKeyIndex = 0; libraryKeyIndex < sNumLibraryKeys; libraryKeyIndex++)
			{
				LibraryElementType libraryElement = m_LibraryElements[libraryKeyIndex];
				sIsValid &= libraryElement.Validate();

				LibraryElementKeyType libraryKey = libraryElement.GetKey();
				for (int libraryMatchingKeyIndex = libraryKeyIndex + 1; libraryMatchingKeyIndex < sNumLibraryKeys; libraryMatchingKeyIndex++)
				{
					LibraryElementType libraryElementToMatchKey = m_LibraryElements[libraryMatchingKeyIndex];
					if (libraryElementToMatchKey.IsKeyEqual(libraryKey))
					{
						ValidationCheckUtils.LogValidationFail(string.Format("Library: {0} has duplicate key [{1}]", TypeUtils.GetLastString(GetType()), libraryKey));
					}
					if (GetIsLibraryElementsEqual(libraryElement, libraryElementToMatchKey))
                    {
						Debug.LogWarningFormat("Library: {0} has two duplicate elements [{1}] [{2}] consider consolidating them", TypeUtils.GetLastString(GetType()), libraryElement.GetKey(), libraryElementToMatchKey.GetKey());
					}
				}
			}
		}

        public void SortLibraryElements(Comparison<LibraryElementType> sortComparison)
        {
			// Only the list order changes; key lookups through the dictionary are unaffected, but
			// index-based access sees the new order.
			m_LibraryElements.Sort(sortComparison);
        }

        private void ValidateEmptyLibraryElements()
        {
            // Only logs a warning; the query continues and returns its empty result.
            if (!GetIsEmptyElementsValid() && m_LibraryElements.IsEmpty())
            {
				Debug.LogWarningFormat("Library: " + TypeUtils.GetLastString(GetType()) + " has no library elements but being queried");
            }
        }
    }
}

using Assets.Code.CommonLogic;
using Assets.Code.Events;
using Assets.Code.Library;
using Assets.Code.Utils.Serialization;
using Assets.Code.Source;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Assets.Code.Utils;
using UnityEngine;
using System.Linq;

namespace Assets.Code.Data
{
    public delegate void OnDataContainersUpdatedDelegate(IReadOnlyList<IDataContainer> updatedDataContainers);

    /// <summary>
    /// Tree node of game data; each node may carry a SourceType and can total descendants of one
    /// type.
    /// </summary>
    public class DataContainer : IDataContainer, IAddable, ILibraryElement<string>
    {
        public Source.SourceType SourceType { get => m_SourceType; }
        public string Id { get => m_Id; }

        // Used for purely organization purposes
        private SourceType m_SourceType;
        /// <summary>
        /// Key used by the library; set through Init, not in the constructor.
        /// </summary>
        protected string m_Id;
        // A lot of times when Iterating datacontainers we want to skip other sources during the looping process. Caching the unique source types makes it easier to skip when we know the general SourceType in order to skip.
        // Caching is more efficient than doing a straight iteration every time.
        private List<SourceType>   m_UniqueSourceTypes;
        [DontSerializeToJson]
        private List<DataContainer> m_DataContainers;
        private bool                m_NeedsToCalculateUniqueSourceTypes;

        protected IDataContainer m_InstanceDefinition;

        // Used to cache the type instead of making a new instance to ask for it.
        private readonly Type m_Type;

        // Division for Source Definition
        public bool IsKeyEqual(string key) => m_Id == key;

        public string GetKey() => m_Id;
        public bool Validate() => ValidateInternal();

        /// <summary>
        /// Shared scratch list for sums; it is cleared at the end of every sum, so it is empty
        /// between calls.
        /// </summary>
        private List<IDataContainer> m_iteratedDataContainers = new List<IDataContainer>();

        public DataContainer()
        {
            m_DataContainers = new List<DataContainer>();
            m_Type = GetType();
            m_NeedsToCalculateUniqueSourceTypes = true;
        }

        /// <summary>
        /// Chains to the parameterless constructor first so the child list and dirty flag are set
        /// up.
        /// </summary>
        public DataContainer(SourceType sourceType) : this()
        {
            m_SourceType = sourceType;
            m_Type = GetType();
        }

        /// <summary>
        /// The id is set before InitInternal so overrides can use it.
        /// </summary>
        public void Init(string id)
        {
            m_Id = id;
            InitInternal();
        }

        // Just returns my Type
        public Type GetMyType() => m_Type;

        // Returns whether it is my child in any iteration
        public bool GetIsChild(IDataContainer childDataContainer)
        {
            var isChild = false;
            foreach(var dataContainer in m_DataContainers)
            {
                if (dataContainer == childDataContainer)
                    isChild = true;
                else
                    isChild = dataContainer.GetIsChild(childDataContainer);

                if (isChild)
                    break;
            }
            return isChild;
        }

        // Indicator to whether I need to recalculate my unique source types
        public bool GetDoesNeedToCalculateUniqueSourceTypes()
        {
            if (!m_NeedsToCalculateUniqueSourceTypes)
            {
                foreach(var dataContainer in m_DataContainers)
                {
                    if(((IDataContainer)dataContainer).GetDoesNeedToCalculateUniqueSourceTypes())
                    {
                        ClearUniqueSourceTypes();
                        break;
                    }
                }
            }
            return m_NeedsToCalculateUniqueSourceTypes;
        }

        // Returns all my unique sources (calculated from my children) else (returns just my source type)
        public IReadOnlyList<SourceType> GetUniqueSourceTypes()
        {
            if (GetDoesNeedToCalculateUniqueSourceTypes())
            {
                // I have a source type, just return my unique type
                if (m_SourceType != null)
                    AddUniqueSourceType(m_SourceType);
                else
                {
                    foreach (var dataContainer in m_DataContainers)
                    {
                        ((IDataContainer)dataContainer).ClearUniqueSourceTypes();
                        var uniqueSourceTypes = ((IDataContainer)dataContainer).GetUniqueSourceTypes();
                        if (uniqueSourceTypes != null)
                        {
                            foreach (var uniqueSourceType in uniqueSourceTypes)
                            {
                                AddUniqueSourceType(uniqueSourceType);
                            }
                        }
                    }
                }

                // A null result, such as a leaf with no source, stays dirty and is calculated
                // again on the next call.
                if (m_UniqueSourceTypes != null)
                    m_NeedsToCalculateUniqueSourceTypes = false;
            }

            return m_UniqueSourceTypes;
        }

        // Lets me know whether one of my children has a certain source type
        public bool GetHasChildSourceType(SourceType checkSourceType)
        {
            var hasSourceType = false;
            for (var i = 0; i < m_DataContainers.Count; i++)
            {
                var dataContainer = m_DataContainers[i];
                var sourceType = dataContainer.GetSourceType();

                if (sourceType != null)
                    hasSourceType = sourceType == checkSourceType;
                else
                    hasSourceType = dataContainer.GetHasChildSourceType(checkSourceType);

                if (hasSourceType)
                    break;
            }
            return hasSourceType;
        }

        // Adds Unique SourceType
        private void AddUniqueSourceType(SourceType sourceType)
        {
            if (m_UniqueSourceTypes == null || !m_UniqueSourceTypes.Contains(sourceType))
            {
                if (m_UniqueSourceTypes == null)
                    m_UniqueSourceTypes = new List<SourceType>();

                m_UniqueSourceTypes.Add(sourceType);
            }
        }

        // Clears my Unique SourceTypes Cache
        public void ClearUniqueSourceTypes()
        {
            m_UniqueSourceTypes = null;
            m_NeedsToCalculateUniqueSourceTypes = true;
        }

        // Returns my sourceType as null unless I have a value
        public SourceType GetSourceType() => m_SourceType;

        // Sources all my children with the incoming SourceType/Id pair. This is used to convert Spirit and Skill in the Sum and Iteration Process.
        public void SetSourceOfChildren(SourceType sourceType, string sourceId)
        {
            foreach(var dataContainer in m_DataContainers)
            {
                var sourceSetableDataContainer = dataContainer as ISourceSetable;
                if (sourceSetableDataContainer != null)
                    sourceSetableDataContainer.SetSource(sourceType, sourceId);

                ((IDataContainer)dataContainer).SetSourceOfChildren(sourceType, sourceId);
            }
        }

        // This is very confusing, but since this is the top function implemented in Iteration, I need three or four different version with different enough parameters to filter different types.
        // Examples are DataContainerFilter by Type, SourceType or by the filterPredicate.
        // If dataContainerType is null that means we don't care about that filter.
        // Checkes whether I'm a valid iteration
        public bool GetIsValid<DataContainerType>(SourceType checkSourceType, bool hasFoundCheckSourceType, DataContainerFilterPredicate filterPredicate, int parentIteratedIndex, ref List<IDataContainer> iteratedDataContainers, out bool outIsSourceValid) where DataContainerType : IDataContainer
        {
            var isValid = false;
            outIsSourceValid = GetIsFromSourceType(checkSourceType, hasFoundCheckSourceType);
            var isNotCyclical = true;
            var insertIterator = false;
            // A node of the target type is accepted and added when both the source and the filter
            // pass.
            if(GetType() == typeof(DataContainerType))
            {
                var isValidFilter = true;
                if (filterPredicate != null)
                    isValidFilter = filterPredicate(this);

                if(outIsSourceValid && isValidFilter && isNotCyclical)
                {
                    isValid = true;
                    insertIterator = true;
                }
            }
            else
            {
                // Other nodes are only gates: they are added so traversal can continue, unless
                // they already appear above in the chain.
                for (int j = 0; j < parentIteratedIndex; j++)
                {
                    if(this == iteratedDataContainers[j])
                    {
                        isNotCyclical = false;
                        outIsSourceValid = false;
                        break;
                    }
                }
                insertIterator = outIsSourceValid;
            }

            // Gate nodes are added as well and are filtered out later by AddToDataContainerSum.
            if(insertIterator)
                iteratedDataContainers.Add(this);
            return isValid;
        }

        // Overload that compares against an explicit data container type
        public bool GetIsValid<DataContainerType>(Type dataContainerType, SourceType checkSourceType, bool hasFoundCheckSourceType, DataContainerFilterPredicate filterPredicate, int parentIteratedIndex, ref List<IDataContainer> iteratedDataContainers, out bool outIsSourceValid) where DataContainerType : IDataContainer
        {
            var isValid = false;
            outIsSourceValid = GetIsFromSourceType(checkSourceType, hasFoundCheckSourceType);
            var isNotCyclical = true;
            var insertIterator = false;

            if (m_Type == dataContainerType)
            {
                var isValidFilter = true;
                if (filterPredicate != null)
                    isValidFilter = filterPredicate(this);

                if (outIsSourceValid && isValidFilter && isNotCyclical)
                {
                    isValid = true;
                    insertIterator = true;
                }
            }
            else
            {
                for (int j = 0; j < parentIteratedIndex; j++)
                {
                    if (iteratedDataContainers[j] == this)
                    {
                        isNotCyclical = false;
                        outIsSourceValid = false;
                        break;
                    }
                }
                insertIterator = outIsSourceValid;
            }

            if (insertIterator)
                iteratedDataContainers.Add(this);
            return isValid;
        }

        // Specific Version based on the data container type
        public void IterateDataContainers<DataContainerType>(Type dataContainerType, SourceType checkSourceType, bool hasFoundCheckSourceType, DataContainerFilterPredicate filterPredicate, int parentIteratedIndex, ref List<IDataContainer> iteratedDataContainers) where DataContainerType : IDataContainer
        {
            var isValid = false;
            GetIsValid<DataContainerType>(dataContainerType, checkSourceType, hasFoundCheckSourceType, filterPredicate, parentIteratedIndex, ref iteratedDataContainers, out isValid);

            if (isValid)
            {
                // Once a sourced node matches, descendants skip the source check through
                // hasFoundCheckSourceType.
                if (checkSourceType != null && m_SourceType != null)
                    hasFoundCheckSourceType = true;

                // Children check for cycles against the part of the list added up to and including
                // this node.
                var parentiteratedIndex = iteratedDataContainers.Count - 1;
                for (var i = 0; i < m_DataContainers.Count; i++)
                {
                    var dataContainer = m_DataContainers[i];
                    dataContainer.IterateDataContainers<DataContainerType>(dataContainerType, checkSourceType, hasFoundCheckSourceType, filterPredicate, parentiteratedIndex, ref iteratedDataContainers);
                }
            }
        }

        // Specific version based on datacontainer type and no dataContainerType.
        public void IterateDataContainers<DataContainerType>(SourceType checkSourceType, bool hasFoundCheckSourceType, DataContainerFilterPredicate filterPredicate, int parentIteratedIndex, ref List<IDataContainer> iteratedDataContainers) where DataContainerType : IDataContainer
        {
            var isValid = false;
            GetIsValid<DataContainerType>(checkSourceType, hasFoundCheckSourceType, filterPredicate, parentIteratedIndex, ref iteratedDataContainers, out isValid);

            if(isValid)
            {
                if (checkSourceType != null && m_SourceType != null)
                    hasFoundCheckSourceType = true;

                var parentiteratedIndex = iteratedDataContainers.Count - 1;
                foreach(var dataContainer in m_DataContainers)
                {
                    dataContainer.IterateDataContainers<DataContainerType>(checkSourceType, hasFoundCheckSourceType, filterPredicate, parentiteratedIndex, ref iteratedDataContainers);
                }
            }
        }

        // Top level reference for making a sum data structure
        public DataContainerType GetDataContainerSum<DataContainerType>(SourceType checkSourceType = null, DataContainerFilterPredicate filterPredicate = null) where DataContainerType : IDataContainer, IAddable, new()
        {
            var iteratedDataSum = new DataContainerType();
            AddToDataContainerSum(checkSourceType, filterPredicate, ref iteratedDataSum);

            return iteratedDataSum;
        }

        public void GetDataContainerSum<DataContainerType>(ref DataContainerType returnDataContainerSum, SourceType checkSourceType = null, DataContainerFilterPredicate filterPredicate = null) where DataContainerType : IDataContainer, IAddable, new()
        {
            AddToDataContainerSum(checkSourceType, filterPredicate, ref returnDataContainerSum);
        }

        // Concrete version of the top function where it does the iteration and takes the predicate and sourceType
        public void AddToDataContainerSum<DataContainerType>(SourceType checkSourceType, DataContainerFilterPredicate filterPredicate, ref DataContainerType outDataContainerSum) where DataContainerType : IDataContainer, IAddable, new()
        {
            var dataContainerType = typeof(DataContainerType);
            IterateDataContainers<DataContainerType>(dataContainerType, checkSourceType, false, filterPredicate, 0, ref m_iteratedDataContainers);
            // We still need a type filter on iteration because the top one is really just a big gate for all subtraversal and we need that to keep going, but not add it to our data
            m_iteratedDataContainers.RemoveAll(dataContainer => dataContainer.GetMyType() != dataContainerType);
            // This is not the generalized add call, we need access to the IAddable interface from the iteration call and we need a specialized function overload for
            // add to take a datacontainer in case we are adding specifics like treasure that were interpreteted as lists.
            foreach (var iteratedDataContainer in m_iteratedDataContainers)
                outDataContainerSum.Add(iteratedDataContainer as IAddable);

            // Cleared so the next sum does not count old entries.
            m_iteratedDataContainers.Clear();
        }

        // If you just want to call a function as you go
        public void CallPerDataContainer<DataContainerType>(Action<DataContainerType, SourceType> perDataContainerAction, SourceType lastSourceType = null) where DataContainerType : class, IDataContainer
        {
            // The closest sourced ancestor, or the node itself, is passed on as the source.
            if (m_SourceType != null)
                lastSourceType = m_SourceType;

            // Exact type match only, so subclasses are not visited.
            if(GetType() == typeof(DataContainerType))
                perDataContainerAction(this as DataContainerType, lastSourceType);

            foreach(var dataContainer in m_DataContainers)
                ((IDataContainer)dataContainer).CallPerDataContainer(perDataContainerAction, lastSourceType);
        }

        public bool GetCanInstance() => GetCanInstanceInternal();
        public bool GetIsInstance() => m_InstanceDefinition != null;
        public void SetInstanceDefinition(IDataContainer instanceDefinition)
        {
            m_InstanceDefinition = instanceDefinition;
        }

        // Just passes data along to internal add shortcut call
        public void Add(IAddable addable)
        {
            // Addables of another runtime type are ignored without any error.
            if (GetType() == addable.GetType())
                AddInternal(addable);
        }

        public void AddChild(DataContainer dataContainer)
        {
            if (dataContainer != null)
            {
                m_DataContainers.Add(dataContainer);
                // Each structural change clears the source cache so it is calculated again.
                OnChildrenChange();
            }
        }

        public void RemoveChild(DataContainer dataContainer)
        {
            if (dataContainer != null)
            {
                m_DataContainers.Remove(dataContainer);
                OnChildrenChange();
            }
        }

        public void RemoveChildren(Predicate<IDataContainer> removePredicate)
        {
            m_DataContainers.RemoveAll(removePredicate);
            OnChildrenChange();
        }

        // As of now, inits and calls post process are only called this way
        protected virtual void InitInternal() { }
        // I just default to these operations because of speed optimizations when we aren't adding things of the same type.
        protected virtual void AddInternal(IAddable addable) { }

        private void OnChildrenChange()
        {
            // Called on children change because on that event we know someone needs to recalculate their source type.
            ClearUniqueSourceTypes();
        }

        // Check if valid function which is run to see that we are in a stable state to do checks which need multiple data setup on things like on datacontainer start.
        protected virtual bool ValidateInternal() => true;

        // Generalized instance check
        protected virtual bool GetCanInstanceInternal() => false;

        // Removes all children
        public void Clear()
        {
            // Unlike the other removals this does not clear the source cache.
            m_DataContainers.Clear();
        }

        // Adds something to the sourcetype structure. Normally done on initialization process by a parent to organize direct child source types.
        protected void SetSourceType(SourceType sourceType)
        {
            if(m_SourceType != sourceType)
            {
                // Logs an error, but the replacement still happens.
                if (m_SourceType != null && !m_SourceType.m_IsSourceDefinitionReplacable)
                    Debug.LogErrorFormat("DataContainer: [{0}] of Type [{1}] is getting its type changed to [{2}]]", m_Id, m_SourceType.GetName(), sourceType.GetName());

                m_SourceType = sourceType;
            }
        }

        // Most of the main bulk of work that is done for iteration. Since we cache things a lot of this is straight to the point to get the answer of whether we're a valid iteration.
        private bool GetIsFromSourceType(SourceType fromSourceType, bool hasFoundCheckSourceType)
        {
            bool isFromSource = true;
            if (fromSourceType != null)
            {
                // When an ancestor has already matched, everything below counts as from that
                // source.
                if (hasFoundCheckSourceType)
                    isFromSource = true;
                else if (m_SourceType != null)
                    isFromSource &= fromSourceType == m_SourceType;
                else
                    isFromSource &= GetHasChildSourceType(fromSourceType);
            }
            return isFromSource;
        }
    }
}

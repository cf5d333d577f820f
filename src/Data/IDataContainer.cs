using Assets.Code.Source;
using Assets.Code.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Data
{
    /// <summary>
    /// Returning false excludes that container from iteration and sums.
    /// </summary>
    public delegate bool DataContainerFilterPredicate(IDataContainer actorData);

    public interface IDataContainer
    {
        /// <summary>
        /// This method MUST be called immediately after instancing the data container
        /// </summary>
        void Init(string id);

        /// <summary>
        /// Uses a recursive process to figure out if the argument is a direct or indirect child of this object
        /// </summary>
        bool GetIsChild(IDataContainer childDataContainer);

        Type GetMyType();

        /// <summary>
        /// Call GetDoesNeedToCalculateUniqueSourceTypes first; ClearUniqueSourceTypes forces the
        /// next read to recompute.
        /// </summary>
        IReadOnlyList<SourceType> GetUniqueSourceTypes();
        bool GetDoesNeedToCalculateUniqueSourceTypes();
        void ClearUniqueSourceTypes();

        bool GetHasChildSourceType(SourceType checkSourceType);

        SourceType GetSourceType();
        void SetSourceOfChildren(SourceType sourceType, string sourceId);

        // Made public so that subclasses (that may not be nested inside IDataContainer)
        // Can easily call this method down the tree without having to coordinate how
        // each subclass wants to handle it
        bool GetIsValid<DataContainerType>(
			SourceType checkSourceType,
			bool hasFoundCheckSourceType,
			DataContainerFilterPredicate filterPredicate,
			int parentIteratedIndex,
			ref List<IDataContainer> iteratedDataContainers,
			out bool outIsSourceValid)
		where DataContainerType : IDataContainer;

        // Made public so that subclasses (that may not be nested inside IDataContainer)
        // Can easily call this method down the tree without having to coordinate how
        // each subclass wants to handle it
        void IterateDataContainers<DataContainerType>(
            SourceType checkSourceType,
            bool hasFoundCheckSourceType,
            DataContainerFilterPredicate filterPredicate,
            int parentIteratedIndex,
            ref List<IDataContainer> iteratedDataContainers)
        where DataContainerType : IDataContainer;

        /// <summary>
        /// A null source type or null filter is the default, so callers may omit both; results are
        /// combined through IAddable into a new instance.
        /// </summary>
        DataContainerType GetDataContainerSum<DataContainerType>(SourceType checkSourceType = null, DataContainerFilterPredicate filterPredicate = null)
            where DataContainerType : IDataContainer, IAddable, new();

        // Made public so that subclasses (that may not be nested inside IDataContainer)
        // Can easily call this method down the tree without having to coordinate how
        // each subclass wants to handle it
        void CallPerDataContainer<DataContainerType>(Action<DataContainerType, SourceType> perDataContainerAction, SourceType lastSourceType = null)
            where DataContainerType : class, IDataContainer;

        // Can an InstanceDefinition be constructed from this definition
        bool GetCanInstance();
        /// <summary>
        /// Only pass a container for which GetCanInstance returned true.
        /// </summary>
        bool GetIsInstance();
        void SetInstanceDefinition(IDataContainer instanceDefinition);
    }
}

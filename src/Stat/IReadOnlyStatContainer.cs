using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Stat
{
    /// <summary>
    /// ReadOnly version of a StatContainer that cannot be stacked or edited
    /// Only useful for very lightweight stat representations like 
    /// Combat Status Impacts, Overrides... etc
    /// </summary>
    /// <typeparam name="StatContainerType"></typeparam>
    public interface IReadOnlyStatContainer<StatContainerType>
    {
        /// <summary>
        /// Check GetHasStat before reading totals for a stat that may be missing.
        /// </summary>
        bool GetHasStat(StatContainerType statType);

        IReadOnlyCollection<StatContainerType> GetStatTypes();
        /// <summary>
        /// clamp defaults to true, and a null subStatKey means no sub stat is selected.
        /// </summary>
        float GetStatTotal(StatContainerType statType, string subStatKey = null, bool clamp = true);
        /// <summary>
        /// This overload takes several sub stat keys instead of a single one.
        /// </summary>
        float GetStatTotal(StatContainerType statType, IReadOnlyList<string> subStatKeys, bool clamp = true);
        float GetStatAddValue(StatContainerType statType, string subStatKey = null);
        float GetStatAddValue(StatContainerType statType, IReadOnlyList<string> subStatKeys);
        float GetStatMultiplyValue(StatContainerType statType, string subStatKey = null);
        float GetStatMultiplyValue(StatContainerType statType, IReadOnlyList<string> subStatKeys);

        /// <summary>
        /// Returns the sub stat keys present for this stat type.
        /// </summary>
        string[] GetStatSubStatKeys(StatContainerType statType);
    }
}

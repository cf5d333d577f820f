/*
 * Builds, from CSV rows, a list of effect groups that are each keyed by an effect type plus a flag
 * saying whether an apply limit governs them. For each row the parsing lambda tests the key
 * against every effect type: an effects or apply-limit-effects key creates and fills a group, an
 * apply-limit key sets the limit on the existing limited group, and rows left unhandled go to the
 * subclass's CsvParseLineInternal. AddInternal merges another container's groups into this list,
 * and SetSource pushes a source to the container, then to every group, then to the subclass hook.
 */
using Assets.Code.Data;
using System.Collections.Generic;
using Assets.Code.Source;
using Assets.Code.Utils;

namespace Assets.Code.Effect
{
    public abstract class EffectDataContainer<EffectDataType> : DataContainer, ISourceSetable where EffectDataType : EffectType<EffectDataType>
    {
        /// <summary>
        /// Number of EffectDataType values checked per row; indices 0 to count-1 are turned into
        /// types through CustomEnum.Cast.
        /// </summary>
        public abstract int EFFECT_TYPE_COUNT { get; }

        /// <summary>
        /// Starts with SourceType.EFFECT; SetSource can later replace it through SetSourceType.
        /// </summary>
        protected EffectDataContainer() : base(SourceType.EFFECT)
        {
            m_EffectGroups = new List<EffectGroup<EffectDataType>>();
        }

        public EffectDataContainer(string parseId, string csvText) : this()
        {
            // The lambda's return value reports whether the row was handled.
            Utils.CsvUtils.ParseText(csvText, parseId, this, false, (key, cells) =>
            {
                bool parsedText = false;

                for (int i = 0, count = EFFECT_TYPE_COUNT; i < count; i++)
                {
                    var effectType = CustomEnum<EffectDataType>.Cast(i);

                    // Both keys create groups, told apart only by the applyLimit flag: a row whose
                    // key is m_ApplyLimitEffectsParseKey gives applyLimit true and uses the
                    // limited group.
                    if (key == effectType.m_EffectsParseKey ||
                        key == effectType.m_ApplyLimitEffectsParseKey)
                    {
                        var applyLimit = key == effectType.m_ApplyLimitEffectsParseKey;
                        var effectGroup = GetEffectGroup(effectType, applyLimit);

                        // Only the first row for a given type and flag creates a group; a repeat
                        // logs an error and leaves parsedText false, so that row then reaches
                        // CsvParseLineInternal.
                        if (effectGroup == null)
                        {
                            effectGroup = new EffectGroup<EffectDataType>(effectType, applyLimit);
                            // The group is listed before its cells are parsed, so it stays in the
                            // list even when parsing then fails or yields no definitions.
                            m_EffectGroups.Add(effectGroup);

                            var sourceEffectDefinitions = new List<EffectDefinition>();
                            parsedText = EffectParse.ParseCellsIntoEffects(cells, GetType(), parseId, sourceEffectDefinitions);

                            if (!parsedText)
                            {
                                // Leaves parsedText false, so the row falls through to
                                // CsvParseLineInternal.
                                break;
                            }

                            var sourceDefinitions = new List<SourceDefinition<EffectDefinition>>();

                            foreach (var sourceEffectDefinition in sourceEffectDefinitions)
                            {
                                sourceDefinitions.Add(new SourceDefinition<EffectDefinition>(sourceEffectDefinition));
                            }

                            // Here parsedText is already true, so a row that yields no definitions
                            // still counts as handled.
                            if (sourceDefinitions.Count <= 0) {
                                break;
                            }

                            effectGroup.AddEffects(sourceDefinitions);
                        }
                        else
                        {
                            UnityEngine.Debug.LogErrorFormat(
                                "EffectDataContainer: Duplicate effects of type {0} already exists in {1}",
                                key,
                                parseId);
                        }

                        break;
                    }
                    else if (key == effectType.m_ApplyLimitParseKey)
                    {
                        // The apply-limit row must come after the apply-limit-effects row, since
                        // it only looks up a limited group that already exists.
                        var effectGroup = GetEffectGroup(effectType, true);

                        if (effectGroup == null)
                        {
                            UnityEngine.Debug.LogErrorFormat(
                                "EffectDataContainer: No apply limit effects effects defined before {0} in {1}",
                                key,
                                parseId);
                            break;
                        }
                        else
                        {
                            // The limit is stored even when it is too large. For example, a limit
                            // of 5 on a group of 3 effects is set and also logged as an error.
                            var applyLimit = cells[1].ToIntOrDefault();
                            effectGroup.SetApplyLimit(applyLimit);

                            if (applyLimit > effectGroup.SourceEffects.Count)
                            {
                                UnityEngine.Debug.LogErrorFormat(
                                    "EffectDataContainer: Invalid apply limit for {0}-{1} for apply limit effects of count {2} in {3}",
                                    key,
                                    applyLimit,
                                    effectGroup.SourceEffects.Count,
                                    parseId);
                            }
                        }

                        parsedText = true;
                        break;
                    }
                }

                // Reached for unmatched keys, duplicates, failed parses and limit rows that have
                // no group.
                if (!parsedText)
                {
                    parsedText = CsvParseLineInternal(key, cells);
                }

                return parsedText;
            });
        }

        protected override void AddInternal(IAddable addable)
        {
            // The other container must be this same generic type, or the cast throws.
            var container = (EffectDataContainer<EffectDataType>)addable;

            foreach (var effectGroup in container.EffectGroups)
            {
                var combined = false;

                foreach (var existingEffectGroup in m_EffectGroups)
                {
                    // Incoming effects join the first existing group that accepts them; otherwise
                    // the group is added as a new copy.
                    if (existingEffectGroup.GetCanCombine(effectGroup))
                    {
                        existingEffectGroup.AddEffects(effectGroup.SourceEffects);
                        combined = true;
                        break;
                    }
                }

                if (!combined)
                {
                    m_EffectGroups.Add(new EffectGroup<EffectDataType>(effectGroup));
                }
            }
        }

        /// <summary>
        /// Order matters: the container's own source type is set first, then every group's, then
        /// the subclass hook runs.
        /// </summary>
        public void SetSource(SourceType sourceType, string sourceId)
        {
            SetSourceType(sourceType);

            foreach (var effectData in m_EffectGroups)
            {
                effectData.SetSource(sourceType, sourceId);
            }

            SetSourceInternal(sourceType, sourceId);
        }

        /// <summary>
        /// Linear search that returns the first group matching both the type and the flag, or null
        /// when none matches.
        /// </summary>
        public EffectGroup<EffectDataType> GetEffectGroup(EffectDataType effectType, bool hasApplyLimit)
        {
            EffectGroup<EffectDataType> rv = null;

            foreach (var effectGroup in m_EffectGroups)
            {
                if (effectType == effectGroup.m_EffectType &&
                    hasApplyLimit == effectGroup.HasApplyLimit)
                {
                    rv = effectGroup;
                    break;
                }
            }

            return rv;
        }

        /// <summary>
        /// Ignores the apply-limit flag; a type whose groups are all empty returns false.
        /// </summary>
        public bool GetHasEffectsOfType(EffectDataType effectType)
        {
            bool rv = false;

            foreach (var effectGroup in m_EffectGroups)
            {
                if (effectGroup.m_EffectType == effectType &&
                    effectGroup.SourceEffects.Count > 0)
                {
                    rv = true;
                    break;
                }
            }

            return rv;
        }

        /// <summary>
        /// Gives one entry per group, so a type that has both a limited and an unlimited group
        /// appears twice; each call returns a new list.
        /// </summary>
        public IReadOnlyCollection<EffectDataType> GetEffectDataTypes()
        {
            var rv = new List<EffectDataType>();

            foreach (var effectGroup in m_EffectGroups)
            {
                rv.Add(effectGroup.m_EffectType);
            }

            return rv;
        }

        protected abstract bool CsvParseLineInternal(string key, string[] cells);
        protected abstract void SetSourceInternal(SourceType sourceType, string sourceId);

        private List<EffectGroup<EffectDataType>> m_EffectGroups;

        /// <summary>
        /// Read-only view over the live list, so it reflects later additions.
        /// </summary>
        public IReadOnlyList<EffectGroup<EffectDataType>> EffectGroups => m_EffectGroups;
    }
}

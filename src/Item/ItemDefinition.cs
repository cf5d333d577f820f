/*
 * Builds one item's definition from its CSV text and then resolves every id it names against the
 * singleton libraries: conditions, effect lists, costs, skill or effect data, run stats, node
 * replacements and torch level groups. The constructor runs the CSV parse first, because every
 * later lookup reads fields the parse filled in; it then derives the source type, tags the effect
 * lists and data children with it, and assembles the data container. Validate and ValidateUnlock
 * check the finished definition afterwards, reporting each broken reference rather than stopping
 * at the first. Equality, hashing and the filter check all compare by id alone.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.ActOut;
using Assets.Code.Buff;
using Assets.Code.Condition;
using Assets.Code.Cost;
using Assets.Code.Data;
using Assets.Code.Duration;
using Assets.Code.Effect;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Map.Generation.Node;
using Assets.Code.Profile;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Torch;
using Assets.Code.Unlock;
using Assets.Code.UI;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Item
{
    /// <summary>
    /// Item identity is m_id throughout: library key, equality, hash, ToString, and the fallback
    /// for most lookup ids and both bark ids.
    /// </summary>
    public class ItemDefinition : ILibraryElement<string>, IEquatable<ItemDefinition>, IItemDefinitionFilter, IUnlockable
    {
        public readonly bool m_rewardLinkedTooltipVisible = true;
        public readonly bool m_showTargettingInfoInTooltip = true;

        /// <summary>
        /// Keys the parse callback handles itself; for every other key the callback returns false.
        /// </summary>
        private const string CSV_KEY_SUB_TYPE = "sub_type";
        private const string CSV_KEY_CONDITION_IDS = "m_conditionIds";
        private const string CSV_KEY_EFFECT_IDS = "m_effectIds";
        private const string CSV_KEY_APPLY_LIMIT_EFFECT_IDS = "m_applyLimitEffectIds";
        private const string CSV_KEY_COMBO_EFFECT_IDS = "m_combinationEffectIds";
        private const string CSV_KEY_COMBO_APPLY_LIMIT_EFFECT_IDS = "m_combinationApplyLimitEffectIds";

        public readonly string m_id;
        public readonly string m_UnlockId;
        /// <summary>
        /// Stays null until SetUnlock is called; GetHasUnlock, GetIsUnlocked and ValidateUnlock all
        /// branch on it.
        /// </summary>
        private UnlockDefinition m_UnlockDefinition;
        public readonly int m_maxQty;
        public readonly bool m_combinable;
        public readonly bool m_isConsumable;
        public readonly string m_buyCostId;
        public readonly string m_sellCostId;
        private CostDefinition m_buyCostDefinition;
        private CostDefinition m_sellCostDefinition;
        public readonly float m_RunEndGameScorePerQty;
        public readonly float m_DiscardGameScorePerQty;
        public readonly ItemType m_type;
        private ItemSubType m_subType;        
        public readonly int m_possessionLimit;
        public readonly bool m_usedInInn;
        public readonly bool m_usedInCombat;
        public readonly bool m_usedInDriving;
        public readonly int m_useLimit;
        public readonly int m_useTagLimit;
        public readonly int m_numberOfTargets;
        public readonly string m_forcedTargetActorDataId;
        public readonly string m_actorDataSkillId;
        public readonly string m_actorDataSkillEffectsId;
        public readonly string m_dataExternalBuffsId;
        public readonly string m_runDataStatsId;
        public readonly int m_effectApplyLimit;
        public readonly int m_combinationEffectApplyLimit;
        /// <summary>
        /// Starts as an empty list so AddRange in the constructor still works when the CSV gives no
        /// tags.
        /// </summary>
        public readonly IReadOnlyList<string> m_tags = new List<string>();
        /// <summary>
        /// Defaults to NONE; Validate treats NONE as missing for stage coach upgrades.
        /// </summary>
        public readonly ItemSlotType m_slot = ItemSlotType.NONE;
        private DataContainer m_dataContainer;
        /// <summary>
        /// These five lists are filled once by the constructor and exposed read-only through the
        /// getters below.
        /// </summary>
        private List<ConditionDefinition> m_conditionDefinitions = new List<ConditionDefinition>();
        private List<SourceDefinition<EffectDefinition>> m_effectDefinitions = new List<SourceDefinition<EffectDefinition>>();
        private List<SourceDefinition<EffectDefinition>> m_applyLimitEffectDefinitions = new List<SourceDefinition<EffectDefinition>>();
        private List<SourceDefinition<EffectDefinition>> m_combinationEffectDefinitions = new List<SourceDefinition<EffectDefinition>>();
        private List<SourceDefinition<EffectDefinition>> m_combinationApplyLimitEffectDefinitions = new List<SourceDefinition<EffectDefinition>>();
        private ActorDataSkill m_actorDataSkill;
        private ActorDataEffects m_actorDataSkillEffects;
        private DataExternalBuffs m_dataExternalBuffs;
        private RunDataStats m_runDataStats;
        public readonly bool m_IsUnequipInvalid;
        public readonly DurationType m_DurationType;
        public readonly int m_DurationAmount;
        public readonly string m_BarkUseLimitOverrideId;
        public readonly string m_BarkItemAppliedOverrideId;
        /// <summary>
        /// Built once in the constructor: the id, then the type name when a type exists, then every
        /// tag.
        /// </summary>
        private List<string> m_MaxQtySubStatKeys;
        public readonly bool m_hideInCollection;
        public readonly bool m_hideRunDataStats;

        

        public readonly string m_TorchLevelGroupId;
        private TorchLevelGroupDefinition m_TorchLevelGroup;

        public readonly string m_DataNodeReplacementsId;
        private DataNodeReplacements m_DataNodeReplacements;

        public readonly string m_OverrideBackgroundFileName;
        public ItemDefinition()
        {
        }

        /// <summary>
        /// The CSV parser is given this instance and a callback for the keys above. A callback
        /// result of true means the key was consumed. Id lists are collected first and resolved
        /// only after parsing finishes.
        /// </summary>
        public ItemDefinition(string parseId, string csvText)
            : this()
        {
            m_id = parseId;
            int dataLinesCount = StringUtils.SplitLines(csvText).Length;
            List<string> conditionIds = new List<string>();
            List<string> effectIds = new List<string>();
            List<string> applyLimitEffectIds = new List<string>();
            List<string> combinationEffectIds = new List<string>();
            List<string> combinationApplyLimitEffectIds = new List<string>();
            CsvUtils.ParseText(csvText, parseId, this, true, delegate(string key, string[] cells)
            {
                bool foundInTable = false;

                switch (key)
                {
                    case CSV_KEY_SUB_TYPE:
                        // Takes the second cell as the subtype id; an id the library cannot
                        // resolve leaves m_subType null and reports the key as not found.
                        string subTypeId = cells[1];
                        m_subType = SingletonMonoBehaviour<Library<string, ItemSubType>>.Instance.GetLibraryElement(subTypeId);
                        foundInTable = m_subType != null;
                        break;
                    case CSV_KEY_CONDITION_IDS:
                        foundInTable = CsvUtils.ParseTextIntoList(cells, StringUtils.ToString, conditionIds);
                        break;
                    case CSV_KEY_EFFECT_IDS:
                        foundInTable = CsvUtils.ParseTextIntoList(cells, StringUtils.ToString, effectIds);
                        break;
                    case CSV_KEY_APPLY_LIMIT_EFFECT_IDS:
                        foundInTable = CsvUtils.ParseTextIntoList(cells, StringUtils.ToString, applyLimitEffectIds);
                        break;
                    case CSV_KEY_COMBO_EFFECT_IDS:
                        foundInTable = CsvUtils.ParseTextIntoList(cells, StringUtils.ToString, combinationEffectIds);
                        break;
                    case CSV_KEY_COMBO_APPLY_LIMIT_EFFECT_IDS:
                        foundInTable = CsvUtils.ParseTextIntoList(cells, StringUtils.ToString, combinationApplyLimitEffectIds);
                        break;
                }

                return foundInTable;
            });

            // Example: id "x", a type named "T" and tags ["a","b"] give keys ["x","T","a","b"];
            // with no type the list is ["x","a","b"].
            m_MaxQtySubStatKeys = new List<string>();
            m_MaxQtySubStatKeys.Add(m_id);
            if (m_type != null) {
                m_MaxQtySubStatKeys.Add(m_type.GetName());
            }
            m_MaxQtySubStatKeys.AddRange(m_tags);

            // Passes the item to the unlock library; GetHasUnlock is true only once SetUnlock has
            // been given a definition.
            LibraryUnlock.LibraryUnlockInstance.TrySetUnlockable(this);

            // An empty or null cost id leaves the definition null, which IsBuyable and IsSellable
            // read as "cannot be bought or sold".
            if(!string.IsNullOrEmpty(m_buyCostId)) {
                m_buyCostDefinition = SingletonMonoBehaviour<Library<string, CostDefinition>>.Instance.GetLibraryElement(m_buyCostId);
            }
            if (!string.IsNullOrEmpty(m_sellCostId)) {
                m_sellCostDefinition = SingletonMonoBehaviour<Library<string, CostDefinition>>.Instance.GetLibraryElement(m_sellCostId);
            }
            // Only null is replaced with the item id; an empty string from the CSV is kept as it
            // is.
            if(m_BarkUseLimitOverrideId == null) {
                m_BarkUseLimitOverrideId = m_id;
            }
            if(m_BarkItemAppliedOverrideId == null) {
                m_BarkItemAppliedOverrideId = m_id;
            }

            // Precedence is slot, then type, then INVENTORY. For example, a type source of A plus
            // a slot source of B gives B; with neither set, INVENTORY is used.
            SourceType sourceType = SourceType.INVENTORY;
            if (m_type != null && m_type.m_sourceType != null)
            {
                sourceType = m_type.m_sourceType;
            }
            if (m_slot != null && m_slot.m_SourceType != null)
            {
                sourceType = m_slot.m_SourceType;
            }

            // Conditions and the plain and apply-limit effect lists fall back to an entry whose id
            // equals m_id when their list is empty. The combination lists pass false, so they stay
            // empty unless ids are given.
            FetchDefinitions(conditionIds, m_conditionDefinitions, true);
            FetchSourceDefinitions(effectIds, m_effectDefinitions, true, sourceType, m_id);
            FetchSourceDefinitions(applyLimitEffectIds, m_applyLimitEffectDefinitions, true, sourceType, m_id);
            FetchSourceDefinitions(combinationEffectIds, m_combinationEffectDefinitions, false, sourceType, m_id);
            FetchSourceDefinitions(combinationApplyLimitEffectIds, m_combinationApplyLimitEffectDefinitions, false, sourceType, m_id);
            
            m_dataContainer = new DataContainer();
            // A resolved skill excludes the separate effects and external-buff data. In that
            // branch their ids are cleared, so Validate does not report them as unresolved.
            m_actorDataSkill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(m_actorDataSkillId ?? m_id);
            if (m_actorDataSkill == null) {
                m_actorDataSkillEffects = SingletonMonoBehaviour<Library<string, ActorDataEffects>>.Instance.GetLibraryElement(m_actorDataSkillEffectsId ?? m_id);
                if (m_actorDataSkillEffects != null) {
                    m_dataContainer.AddChild(m_actorDataSkillEffects);
                }
                // This library lookup also receives m_id as a second argument, unlike the generic
                // lookups around it.
                m_dataExternalBuffs = LibraryDataExternalBuffs.LibraryDataExternalBuffsInstance.GetLibraryElement(m_dataExternalBuffsId ?? m_id, m_id);
                if (m_dataExternalBuffs != null) {
                    m_dataContainer.AddChild(m_dataExternalBuffs);
                }
            } else {
                // These are readonly fields, so they can be changed here only because this is
                // still the constructor.
                m_actorDataSkillEffectsId = null;
                m_dataExternalBuffsId = null;
            }

            // Run stats and node replacements are looked up whether or not a skill exists. Each
            // one found becomes a child of the data container.
            m_runDataStats = SingletonMonoBehaviour<Library<string, RunDataStats>>.Instance.GetLibraryElement(m_runDataStatsId ?? m_id);
            if (m_runDataStats != null) {
                m_dataContainer.AddChild(m_runDataStats);
            }

            m_DataNodeReplacements = SingletonMonoBehaviour<Library<string, DataNodeReplacements>>.Instance.GetLibraryElement(m_DataNodeReplacementsId ?? m_id);
            if (m_DataNodeReplacements != null) {
                m_dataContainer.AddChild(m_DataNodeReplacements);
            }

            // Runs after every AddChild above, passing the same source type and id that tag the
            // effect lists.
            m_dataContainer.SetSourceOfChildren(sourceType, m_id);

            // Only looked up here; Validate later requires a torch group to sit on a FLAME slot.
            m_TorchLevelGroup = SingletonMonoBehaviour<Library<string, TorchLevelGroupDefinition>>.Instance.GetLibraryElement(m_TorchLevelGroupId ?? m_id);
        }


        /// <summary>
        /// Resolves ids through the library for DefinitionType and appends the results to
        /// definitions; a null ids list does nothing. Example: checkWithMatchingId true with no ids
        /// looks up m_id and adds it only if found; otherwise each id is looked up, missing ones
        /// are logged and skipped, and duplicates are added again.
        /// </summary>
        private void FetchDefinitions<DefinitionType>(List<string> ids, List<DefinitionType> definitions, bool checkWithMatchingId)
            where DefinitionType : ILibraryElement<string>
        {
            if (ids != null) {
                Library<string, DefinitionType> library = SingletonMonoBehaviour<Library<string, DefinitionType>>.Instance;
                if(ids.Count == 0 & checkWithMatchingId) {
                    DefinitionType conditionDefinitionFromId = library.GetLibraryElement(m_id);
                    if(conditionDefinitionFromId != null) {
                        definitions.Add(conditionDefinitionFromId);
                    }
                } else {
                    foreach (string id in ids) {
                        StringUtils.IsNullOrEmpty(id);
                        if (library.GetLibraryElement(id) == null) {
                            Debug.LogErrorFormat("ItemDefinition: {0} has a missing {1} with id: {2}", m_id, typeof(DefinitionType).Name, id);
                        }
                        else {
                            definitions.Add(library.GetLibraryElement(id));
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Wraps each resolved definition with the shared source type and source id; input order is
        /// kept.
        /// </summary>
        private void FetchSourceDefinitions<DefinitionType>(List<string> ids, List<SourceDefinition<DefinitionType>> sourceDefinitions, bool checkWithMatchingId, SourceType sourceType, string sourceId) where DefinitionType : IEquatable<DefinitionType>, ILibraryElement<string> {
            List<DefinitionType> definitions = new List<DefinitionType>();
            FetchDefinitions(ids, definitions, checkWithMatchingId);
            foreach (DefinitionType definition in definitions) {
                sourceDefinitions.Add(new SourceDefinition<DefinitionType>(definition, sourceType, sourceId));
            }
        }

        public bool IsKeyEqual(string key)
        {
            return m_id == key;
        }

        public string GetKey()
        {
            return m_id;
        }

        /// <summary>
        /// Runs every check instead of returning early, so one call logs all problems. The result
        /// is false if any check that sets the flag fails.
        /// </summary>
        public bool Validate()
        {
            bool validateResult = true;

            // Inn items must target at least one actor.
            if (m_usedInInn && m_numberOfTargets == 0)
            {
                validateResult = false;
                ValidationCheckUtils.LogValidationFail(string.Format("Item: {0} is an Inn item but has a numberOfTargets of 0", m_id));
            }

            if (m_maxQty == 0) {
                validateResult = false;
                ValidationCheckUtils.LogValidationFail(string.Format("Item: {0} has a maxQty of 0", m_id));
            }
            if (m_type == null) {
                validateResult = false;
                ValidationCheckUtils.LogValidationFail(string.Format("Item: {0} has an unknown item type", m_id));
            }
            // A skill whose act-out types include SKILL_ADDITIONAL is logged here.
            if (m_actorDataSkill != null) {
                if (m_actorDataSkill.m_ValidActOutTypes != null && m_actorDataSkill.m_ValidActOutTypes.Contains(ActOutType.SKILL_ADDITIONAL)) {
                    ValidationCheckUtils.LogValidationFail(string.Format("Item: {0} has invalid skill:{1}, because it has SKILL_ADDITIONAL act out defined (combo,retaliate)", m_id, m_actorDataSkillId));
                }
            }
            else if (m_actorDataSkillId != null) {
                validateResult = false;
                ValidationCheckUtils.LogValidationFail(string.Format("Item: {0} has invalid m_actorDataSkillId:{1}", m_id, m_actorDataSkillId));
            }
            // Each of these pairs fails only when an id was given explicitly and its lookup came
            // back null.
            if (m_actorDataSkillEffectsId != null && m_actorDataSkillEffects == null) {
                validateResult = false;
                ValidationCheckUtils.LogValidationFail(string.Format("Item: {0} has invalid m_actorDataSkillEffectsId:{1}", m_id, m_actorDataSkillEffectsId));
            }
            if (m_dataExternalBuffsId != null && m_dataExternalBuffs == null) {
                validateResult = false;
                ValidationCheckUtils.LogValidationFail(string.Format("Item: {0} has invalid m_dataExternalBuffsId:{1}", m_id, m_dataExternalBuffsId));
            }
            if (m_runDataStatsId != null && m_runDataStats == null) {
                validateResult = false;
                ValidationCheckUtils.LogValidationFail(string.Format("Item: {0} has invalid m_runDataStatsId:{1}", m_id, m_runDataStatsId));
            }

            if(m_DataNodeReplacementsId != null && DataNodeReplacements == null) {
                validateResult = false;
                ValidationCheckUtils.LogValidationFail(string.Format("Item: {0} has invalid m_DataNodeReplacementsId:{1}", m_id, m_DataNodeReplacementsId));
            }

            if(m_TorchLevelGroupId!= null && m_TorchLevelGroup == null) {
                validateResult = false;
                ValidationCheckUtils.LogValidationFail(string.Format("Item: {0} has invalid m_TorchLevelGroupId:{1}", m_id, m_TorchLevelGroupId));
            }

            // A torch level group found by the m_id fallback also counts here, not only one named
            // explicitly.
            if(m_TorchLevelGroup != null && m_slot != ItemSlotType.FLAME) {
                validateResult = false;
                ValidationCheckUtils.LogValidationFail(string.Format("Item: {0} has m_TorchLevelGroupId with invalid slot type:{1}", m_id, m_slot.GetName()));
            }

            if ( m_type == ItemType.STAGE_COACH_UPGRADE && m_slot == ItemSlotType.NONE )
            {
                validateResult = false;
                ValidationCheckUtils.LogValidationFail( string.Format( "Item: {0} is a SC Upgrade missing a slot type", m_id ) );
            }

            // Sell costs that define an item tag are rejected.
            if(m_sellCostDefinition != null && !StringUtils.IsNullOrEmpty(m_sellCostDefinition.ItemTag)) {
                validateResult = false;
                ValidationCheckUtils.LogValidationFail(string.Format("Item: {0} has invalid m_sellCostId {1} because it has item tag defined", m_id, m_sellCostId));
            }

            // A null duration type passes; only a type that is not flagged as valid for items
            // fails.
            if( m_DurationType != null && m_DurationType.m_IsValidForItem == false) {
                ValidationCheckUtils.LogValidationFail(string.Format("Itemr: {0} has invalid Duration Type {1}]", m_id, m_DurationType.GetName()));
                validateResult = false;
            }

            return validateResult;
        }

        /// <summary>
        /// Compares ids only, so two separately parsed definitions sharing an id are equal; a null
        /// argument gives false.
        /// </summary>
        public bool Equals(ItemDefinition itemDefinition)
        {
            bool result = false;
            if(itemDefinition != null) {
                result = this.m_id == itemDefinition.m_id;
            }
            return result;
        }

        /// <summary>
        /// Hashes the same id Equals compares, so both agree; m_id must not be null here.
        /// </summary>
        public override int GetHashCode()
        {
            return m_id.GetHashCode();
        }

        /// <summary>
        /// As a filter, an item matches only a definition with the same id.
        /// </summary>
        public bool IsValid(ItemDefinition itemDefinition)
        {
            return Equals(itemDefinition);
        }

        /// <summary>
        /// Falls back to the item id, so an item without an explicit unlock id is unlocked under
        /// its own id.
        /// </summary>
        public string GetUnlockId()
        {
            if(m_UnlockId == null) {
                return m_id;
            }

            return m_UnlockId; 
        }

        public bool GetHasUnlock()
        {
            return m_UnlockDefinition != null;
        }

        /// <summary>
        /// Items with no unlock definition count as unlocked. Otherwise the current profile is
        /// asked about the definition's id, not m_UnlockId.
        /// </summary>
        public bool GetIsUnlocked()
        {
            bool returnValue = true;
            if (m_UnlockDefinition != null)
            {
                returnValue = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().GetIsUnlocked(m_UnlockDefinition.m_Id);
            }

            return returnValue;
        }

        public void SetUnlock(UnlockDefinition unlockDefinition)
        {
            m_UnlockDefinition = unlockDefinition;
        }

        /// <summary>
        /// Formats the localized unlock text with the item's title, passing 0 as the second
        /// argument of GetTitle.
        /// </summary>
        public string GetContentDescription()
        {
            return string.Format(Singleton<Localization>.Instance.GetString("unlock_trinket_txt", true), ItemDescription.GetTitle(m_id, 0));
        }

        /// <summary>
        /// Fails when an explicit unlock id was given but no unlock definition was ever set.
        /// </summary>
        public bool ValidateUnlock()
        {
            bool validateResult = true;

            if (m_UnlockId != null && GetHasUnlock() == false) 
            {
                Debug.LogErrorFormat("Item: [{0}] has invalid m_UnlockId [{1}]", m_id, m_UnlockId);
                validateResult = false;
            }

            return validateResult;
        }

        public bool IsBuyable()
        {
            return m_buyCostDefinition != null;
        }

        public bool IsSellable()
        {
            return m_sellCostDefinition != null;
        }

        public CostDefinition BuyCostDefinition
        {
            get { return m_buyCostDefinition; }
        }
        public CostDefinition SellCostDefinition
        {
            get { return m_sellCostDefinition; }
        }

        public bool IsUsedInCombat()
        {
            return m_usedInCombat;
        }

        public bool IsUsedInInn()
        {
            return m_usedInInn;
        }

        public bool IsUsedInDriving()
        {
            return m_usedInDriving;
        }

        public int GetNumberOfTargets()
        {
            return m_numberOfTargets;
        }

        /// <summary>
        /// True when at least one condition resolved, either from listed ids or from the m_id
        /// fallback.
        /// </summary>
        public bool HasCondition()
        {
            return m_conditionDefinitions.Count > 0;
        }

        /// <summary>
        /// Holds whichever of effects, external buffs, run stats and node replacements were found;
        /// the skill itself is not added.
        /// </summary>
        public DataContainer GetDataContainer()
        {
            return m_dataContainer;
        }

        public ActorDataEffects GetActorDataSkillEffects() {
            return m_actorDataSkillEffects;
        }

        public DataExternalBuffs GetDataExternalBuffs()
        {
            return m_dataExternalBuffs;
        }

        public RunDataStats GetRunDataStats()
        {
            return m_runDataStats;
        }

        public IReadOnlyList<ConditionDefinition> GetConditions()
        {
            return m_conditionDefinitions;
        }

        public ActorDataSkill GetActorDataSkill() {
            return m_actorDataSkill;
        }

        /// <summary>
        /// Each list is returned directly as a read-only view of the stored list.
        /// </summary>
        public IReadOnlyList<SourceDefinition<EffectDefinition>> GetEffects()
        {
            return m_effectDefinitions;
        }

        public IReadOnlyList<SourceDefinition<EffectDefinition>> GetApplyLimitEffects()
        {
            return m_applyLimitEffectDefinitions;
        }

        public IReadOnlyList<SourceDefinition<EffectDefinition>> GetCombinationEffects()
        {
            return m_combinationEffectDefinitions;
        }

        public IReadOnlyList<SourceDefinition<EffectDefinition>> GetCombinationApplyLimitEffects()
        {
            return m_combinationApplyLimitEffectDefinitions;
        }

        public override string ToString()
        {
            return m_id;
        }

        /// <summary>
        /// Example: type name "T" and subtype id "S" give "T_S"; with no subtype the result is "T".
        /// The type must be non-null.
        /// </summary>
        public string GetTypeAndSubTypeId()
        {
            string typeId = m_type.GetName();
            if (m_subType != null)
            {
                typeId += "_" + m_subType.m_Id;
            }
            return typeId;
        }

        /// <summary>
        /// Requires both a duration type and a positive amount; an amount of 0 with a type set
        /// gives false.
        /// </summary>
        public bool GetHasDuration()
        {
            return m_DurationType != null && m_DurationAmount > 0; 
        }

        /// <summary>
        /// Validate reads this property to check node replacements, and it returns the same field.
        /// </summary>
        public DataNodeReplacements DataNodeReplacements
        {
            get { return m_DataNodeReplacements; }
        }

        
        public ItemSubType SubType
        {
            get { return m_subType; }
        }

        /// <summary>
        /// Built once in the constructor, so changes to m_tags afterwards are not reflected here.
        /// </summary>
        public IReadOnlyList<string> MaxQtySubStatKeys
        {
            get { return m_MaxQtySubStatKeys; }
        }

        /// <summary>
        /// May be non-null without an explicit m_TorchLevelGroupId, through the m_id fallback.
        /// </summary>
        public TorchLevelGroupDefinition TorchLevelGroup
        {
            get { return m_TorchLevelGroup; }
        }

    }
}

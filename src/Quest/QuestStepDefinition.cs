/*
 * Defines one quest step loaded from CSV text. Its fields are filled by CsvUtils.ParseText under
 * the step's id. Init then links run stats and story choice replacements, found by an optional id
 * or by the step's own id, into a DataContainer. Validate checks that the step has a type and that
 * the type's need for a quest-type string is matched. For stagecoach upgrade steps, it also checks
 * that the string names a stagecoach upgrade item. Two further checks run once the inn bonus and
 * loot libraries are available. QuestTypeString and DisplayId give the ids other code uses,
 * falling back to m_Id.
 */
using System;
using RedExternal;
using Newtonsoft.Json.Linq;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Assets.Code.Actor;
using Assets.Code.Data;
using Assets.Code.Inn;
using Assets.Code.Library;
using Assets.Code.Loot;
using Assets.Code.Item;
using Assets.Code.Profile;
using Assets.Code.Run;
using Assets.Code.Quest.Events;
using Assets.Code.Resource;
using Assets.Code.Story;

namespace Assets.Code.Quest
{ 
    /// <summary>
    /// Represents a quest step
    /// </summary>
    public class QuestStepDefinition : Assets.Code.Library.SerializedLibraryElement<QuestStepDefinition>
    {
        /// <summary>
        /// Not assigned in the shown code outside CSV parsing. Validate rejects the step when it is
        /// null.
        /// </summary>
        public readonly QuestStepType m_QuestStepType;

        /// <summary>
        /// For types with m_HasQuestTypeString, this holds another library id: an item id or an inn
        /// bonus id.
        /// </summary>
        private string m_QuestStepString;

        /// <summary>
        /// When set, it replaces m_Id in DisplayId.
        /// </summary>
        private string m_DisplayOverrideId;

        private DataContainer m_RunDataContainer;
        /// <summary>
        /// Optional lookup id for run stats. When null, m_Id is used instead.
        /// </summary>
        private readonly string m_RunDataStatsId;
        private RunDataStats m_RunDataStats;

        private readonly string m_DataStoryChoiceReplacementsId;
        private DataStoryChoiceReplacements m_DataStoryChoiceReplacements;

        public QuestStepDefinition(string id, string csvText)
            : base(id)
        {
            // Fills this object's fields from the CSV text for this id.
            Assets.Code.Utils.CsvUtils.ParseText(csvText, m_Id, this);
        }

        /// <summary>
        /// Must run before RunDataContainer or DataStoryChoiceReplacements is read. Until then both
        /// return null.
        /// </summary>
        public void Init()
        {
            m_RunDataContainer = new DataContainer();

            // Example: step "a" with no stats id looks up RunDataStats "a". If none exists,
            // nothing is added to the container.
            m_RunDataStats = Library<string, RunDataStats>.Instance.GetLibraryElement(m_RunDataStatsId ?? m_Id);
            if (m_RunDataStats != null)
            {
                m_RunDataContainer.AddChild(m_RunDataStats);
            }

            m_DataStoryChoiceReplacements = Library<string, DataStoryChoiceReplacements>.Instance.GetLibraryElement(m_DataStoryChoiceReplacementsId ?? m_Id);
            if (m_DataStoryChoiceReplacements != null)
            {
                m_RunDataContainer.AddChild(m_DataStoryChoiceReplacements);
            }
        }

        public override bool Validate()
        {
            bool isValid = true;

            // Returns at once, because every later check dereferences the type.
            if (m_QuestStepType == null)
            {
                Assets.Code.UI.ValidationCheckUtils.LogValidationFail("QuestStep: [" + m_Id + "] has no m_QuestStepType");
                return false;
            }

            // A string must be present exactly when the type declares one. Both mismatches are
            // logged.
            if (m_QuestStepType.m_HasQuestTypeString)
            {
                if (StringUtils.IsNullOrEmpty(m_QuestStepString))
                {
                    Assets.Code.UI.ValidationCheckUtils.LogValidationFail("QuestStep: [" + m_Id + "] has no quest type string but needs one for type [" + m_QuestStepType.GetName() + "]");
                }
            }
            else if (!StringUtils.IsNullOrEmpty(m_QuestStepString))
            {
                Assets.Code.UI.ValidationCheckUtils.LogValidationFail("QuestStep: [" + m_Id + "] has no quest type string but should not have one for type [" + m_QuestStepType.GetName() + "]");
            }

            if (m_QuestStepType == QuestStepType.STAGE_COACH_UPGRADE_EQUIP)
            {
                // The string has to resolve to an item whose type is STAGE_COACH_UPGRADE. Both an
                // unknown id and a wrong item type make the step invalid.
                var itemDef = Library<string, ItemDefinition>.Instance.GetLibraryElement(m_QuestStepString);
                if (itemDef != null)
                {
                    if (itemDef.m_type != ItemType.STAGE_COACH_UPGRADE)
                    {
                        Assets.Code.UI.ValidationCheckUtils.LogValidationFail("QuestStep: [" + m_Id + "] Item:[" + m_QuestStepString + "] is not of type stage_coach_upgrade");
                        isValid = false;
                    }
                }
                else
                {
                    Assets.Code.UI.ValidationCheckUtils.LogValidationFail("QuestStep: [" + m_Id + "] has invalid m_QuestStepString, needs to be an item id");
                    isValid = false;
                }
            }

            return isValid;
        }

        public bool PostInnBonusLibraryLoadValidate()
        {
            bool isValid = true;
            // Only inn bonus steps are checked. The lookup relies on the inn bonus library already
            // being populated.
            if (m_QuestStepType == QuestStepType.INN_BONUS)
            {
                var innBonus = Library<string, InnBonusDefinition>.Instance.GetLibraryElement(m_QuestStepString);
                if (innBonus == null)
                {
                    Assets.Code.UI.ValidationCheckUtils.LogValidationFail("QuestStep: [" + m_Id + "] has invalid m_QuestStepString, needs to be an inn bonus");
                    isValid = false;
                }
            }

            return isValid;
        }

        public bool PostLootLibraryLoadValidate()
        {
            bool isValid = true;
            if (m_QuestStepType == QuestStepType.LOOT)
            {
                LibraryLoot instance = LibraryLoot.LibraryLootInstance;
                // A LOOT step is valid only if some loot option references this step's id.
                if (!instance.AllQuestStepIds.Contains(m_Id))
                {
                    Assets.Code.UI.ValidationCheckUtils.LogValidationFail("QuestStep: [" + m_Id + "] has missing loot option with quest step id ["+m_Id+"]");
                    isValid = false;
                }
            }

            return isValid;
        }

        public string QuestTypeString
        {
            // Example: a LOOT step returns m_Id, while an INN_BONUS step returns its inn bonus id.
            get { return m_QuestStepType.m_HasQuestTypeString ? m_QuestStepString : m_Id; }
        }

        public string DisplayId
        {
            get { return StringUtils.IsNullOrEmpty(m_DisplayOverrideId) ? m_Id : m_DisplayOverrideId; }
        }

        public DataContainer RunDataContainer
        {
            get { return m_RunDataContainer; }
        }

        public DataStoryChoiceReplacements DataStoryChoiceReplacements
        {
            get { return m_DataStoryChoiceReplacements; }
        }
    }
}

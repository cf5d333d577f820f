/*
 * Abstract base for actor container definitions read from CSV lines. CsvParseLine handles the
 * removal-condition and token-ignore keys and hands every other key to the subclass's
 * CsvParseLineInternal. Init has to run before Validate: it resolves the skill and item blocks
 * from their libraries, builds the skill attribute tags, then calls InitInternal. Validate then
 * reports any explicit block id whose definition is still null. Subclasses supply the validation
 * label, the attribute type for their tags, and their own parse, init and validation steps.
 */
using System.Collections.Generic;
using Assets.Code.Condition;
using Assets.Code.Duration;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Skill;
using Assets.Code.Token;
using Assets.Code.UI;
using Assets.Code.Utils;

namespace Assets.Code.Actor.ActorContainer
{
    public abstract class ActorContainerDefinition<DefinitionType> : SerializedLibraryElement<DefinitionType>, IActorContainerDefinition, ISkillAttributeContainer where DefinitionType : class, ILibraryElement<string>
    {
        /// <summary>
        /// Each list starts empty so that parsing appends into an existing list.
        /// </summary>
        public ActorContainerDefinition(string id) : base(id)
        {
            m_Tags = new List<string>();
            m_RemoveAnyConditions = new List<ConditionDefinition>();
            m_RemoveAllConditions = new List<ConditionDefinition>();
            m_TokenIgnores = new List<TokenIgnoreDefinition>();
        }

        protected abstract bool CsvParseLineInternal(string key, string[] cells);

        /// <summary>
        /// Returns whether the line was handled. The two condition keys fill separate any and all
        /// lists, which instances later turn into their removal checks.
        /// </summary>
        protected bool CsvParseLine(string key, string[] cells)
        {
            bool res = false;
            switch (key)
            {
                case CSV_KEY_REMOVE_ANY_CONDITIONS:
                    res = ConditionParse.ParseCellsIntoConditions(cells, GetType(), m_Id, m_RemoveAnyConditions);
                    break;
                case CSV_KEY_REMOVE_ALL_CONDITIONS:
                    res = ConditionParse.ParseCellsIntoConditions(cells, GetType(), m_Id, m_RemoveAllConditions);
                    break;
                case "token_ignores":
                    res = TokenParse.ParseTextIntoTokenIgnores(cells, GetType(), m_Id, m_TokenIgnores);
                    break;
                default:
                    res = CsvParseLineInternal(key, cells);
                    break;
            }
            return res;
        }

        protected abstract void InitInternal();

        protected abstract string GetValidateType();

        protected abstract bool ValidateInternal();

        public override bool Validate()
        {
            // Duration and token-ignore problems are only logged and leave the result true; only
            // the block lookups and ValidateInternal can make it false.
            bool res = true;

            if (m_DurationType != null)
            {
                if (!m_DurationType.m_IsValidForActor)
                {
                    ValidationCheckUtils.LogValidationFail(string.Format("{0}: [{1}]: invalid duration for type {2}", GetValidateType(), m_Id, m_DurationType.GetName(), m_DurationAmount, m_DurationType.m_MinAmount, m_DurationType.m_MinAmount));
                }
                // The range is inclusive: with a minimum of 1 and a maximum of 3, amounts 1 to 3
                // pass and 4 is reported.
                if (m_DurationAmount < m_DurationType.m_MinAmount || m_DurationAmount > m_DurationType.m_MaxAmount)
                {
                    ValidationCheckUtils.LogValidationFail(string.Format("{0}: [{1}]: invalid duration for type {2} amount {3} needs to be between {4}-{5}", GetValidateType(), m_Id, m_DurationType.GetName(), m_DurationAmount, m_DurationType.m_MinAmount, m_DurationType.m_MaxAmount));
                }
            }

            if (m_SkillBlockId != null && m_SkillBlockDefinition == null)
            {
                ValidationCheckUtils.LogValidationFail(string.Format("{0}:{1} has invalid m_SkillBlockId {2}", GetValidateType(), m_Id, m_SkillBlockId));
                res = false;
            }

            if (m_ItemBlockId != null && m_ItemBlockDefinition == null)
            {
                ValidationCheckUtils.LogValidationFail(string.Format("{0}:{1} has invalid m_ItemBlockId {2}", GetValidateType(), m_Id, m_ItemBlockId));
                res = false;
            }

            foreach (TokenIgnoreDefinition tokenIgnore in m_TokenIgnores)
            {
                if (!tokenIgnore.IsValidOnActorContainerInstance)
                {
                    ValidationCheckUtils.LogValidationFail(string.Format("{0}:{1} has invalid for instance token ignore, needs instance configuration {2}", GetValidateType(), m_Id, tokenIgnore.m_Id));
                }
            }

            // ValidateInternal runs even after an earlier failure, so all problems are logged in
            // one pass.
            res &= ValidateInternal();
            return res;
        }

        protected abstract Skill.SkillAttributeType GetAddSkillAttributeType();

        /// <summary>
        /// Replaces any earlier map with a single entry keyed by the subclass's attribute type.
        /// That entry lists the id first and then the tags: id x with tags a and b gives x, a, b.
        /// </summary>
        public void SetSkillAttributes()
        {
            m_SkillAttributeTagsPerType = new Dictionary<SkillAttributeType, List<string>>();
            SkillAttributeType attributeType = GetAddSkillAttributeType();
            List<string> tags = new List<string>();
            tags.Add(m_Id);
            tags.AddRange(m_Tags);
            m_SkillAttributeTagsPerType[attributeType] = tags;
        }

        public IReadOnlyDictionary<SkillAttributeType, List<string>> GetSkillAttributeTagsPerType()
        {
            // Null until SetSkillAttributes has run, which Init does.
            return m_SkillAttributeTagsPerType;
        }

        public const string CSV_KEY_REMOVE_ANY_CONDITIONS = "remove_any_conditions";
        public const string CSV_KEY_REMOVE_ALL_CONDITIONS = "remove_all_conditions";

        public void Init()
        {
            // A null block id falls back to this definition's own id, so a block sharing the id is
            // picked up without being named. Validate only checks ids that were set explicitly.
            m_SkillBlockDefinition = Library.Library<string, SkillBlockDefinition>.Instance.GetLibraryElement(m_SkillBlockId != null ? m_SkillBlockId : m_Id);
            m_ItemBlockDefinition = Library.Library<string, ItemBlockDefinition>.Instance.GetLibraryElement(m_ItemBlockId != null ? m_ItemBlockId : m_Id);
            SetSkillAttributes();
            InitInternal();
        }

        public bool GetHasDuration()
        {
            // A duration type alone is not enough: an amount of 0 means no duration, and instances
            // then apply their no-duration rule.
            return m_DurationType != null && m_DurationAmount > 0;
        }

        protected IReadOnlyList<string> m_Tags;
        protected int m_DurationAmount;
        protected DurationType m_DurationType;
        protected bool m_DurationIsSingleRemove;

        private List<ConditionDefinition> m_RemoveAnyConditions;

        private List<ConditionDefinition> m_RemoveAllConditions;

        public readonly string m_SkillBlockId;
        private Skill.SkillBlockDefinition m_SkillBlockDefinition;

        public readonly string m_ItemBlockId;
        private Item.ItemBlockDefinition m_ItemBlockDefinition;

        /// <summary>
        /// Built by SetSkillAttributes and returned as is by GetSkillAttributeTagsPerType, so
        /// callers see this same map.
        /// </summary>
        private Dictionary<SkillAttributeType, List<string>> m_SkillAttributeTagsPerType;

        private List<TokenIgnoreDefinition> m_TokenIgnores;

        public string Id { get { return m_Id; } }

        public IReadOnlyList<string> Tags { get { return m_Tags; } }

        public int DurationAmount { get { return m_DurationAmount; } }
        public DurationType DurationType { get { return m_DurationType; } }
        public bool DurationIsSingleRemove { get { return m_DurationIsSingleRemove; } }

        public IReadOnlyList<ConditionDefinition> RemoveAnyConditions { get { return m_RemoveAnyConditions; } }

        public IReadOnlyList<ConditionDefinition> RemoveAllConditions { get { return m_RemoveAllConditions; } }

        public SkillBlockDefinition SkillBlockDefinition { get { return m_SkillBlockDefinition; } }

        public ItemBlockDefinition ItemBlockDefinition { get { return m_ItemBlockDefinition; } }

        public IReadOnlyList<TokenIgnoreDefinition> TokenIgnores { get { return m_TokenIgnores; } }
    }
}

/*
 * Holds one condition row read from CSV text (a condition type, actor types, a string argument, a
 * number and several flags) and checks it for consistency. The constructor hands the text to
 * CsvUtils.ParseText and then adjusts RANK numbers. Validate checks the fields against one another
 * and against enum-like types. The Post*LibraryLoadValidate methods check the string argument
 * against the item, token, dot, skill, class, affinity, quest and quest-step libraries, so each
 * one is meaningful only after the library it queries has been filled. Problems are reported
 * through Debug.LogErrorFormat or ValidationCheckUtils.LogValidationFail, and after construction
 * no method changes the fields.
 */
using Assets.Code.Actor;
using Assets.Code.Affinity;
using Assets.Code.Campaign;
using Assets.Code.Dot;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Quest;
using Assets.Code.Token;
using Assets.Code.UI;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Condition
{
    public class ConditionDefinition : SerializedLibraryElement<ConditionDefinition>, IConditionDefinition
    {
        /// <summary>
        /// Used only to split an ACTOR_STAT_VALUE condition string: only the text before the first
        /// '+' is checked as an ActorStatType, so "A+B" is checked as "A", and a string with no '+'
        /// is checked whole.
        /// </summary>
        public const char CONDITION_STRING_SEPERATOR = '+';

        private ConditionType m_ConditionType;
        private ConditionActorType m_ConditionActorType;
        private ConditionActorType m_SourceConditionActorType;
        private string m_ConditionString;
        private float m_ConditionNumber;
        /// <summary>
        /// COUNT is the default number type, and Validate expects a COUNT condition to carry a
        /// number of zero; a non-zero number needs one of the other number types.
        /// </summary>
        private ConditionNumberType m_ConditionNumberType = ConditionNumberType.COUNT;
        /// <summary>
        /// Field initializers run before the constructor body, so these defaults stand unless
        /// ParseText assigns the fields.
        /// </summary>
        private bool m_ConditionMetTarget = true;
        private bool m_IsInverse = false;
        private bool m_IsVisible = true;

        public ConditionDefinition(string id, string csvText) : base(id)
        {
            // ParseText receives this instance together with the id. Apart from the RANK
            // adjustment below, nothing else in the class assigns the m_ fields, so what it reads
            // is what every later check and property sees.
            CsvUtils.ParseText(csvText, m_Id, this);
            if (m_ConditionType == ConditionType.RANK)
            {
                // RANK numbers are stored one lower than written and then rounded; for example, a
                // CSV number of 3 is kept as 2. This happens only here, so Validate and the
                // ConditionNumber property both see the shifted value.
                m_ConditionNumber = MathUtils.Round(m_ConditionNumber - 1);
            }
        }

        /// <summary>
        /// Shared message for the token, dot and skill checks; it names the id, the condition
        /// type's name and the offending string.
        /// </summary>
        private void LogInvalidConditionStringForConditionType()
        {
            ValidationCheckUtils.LogValidationFail(string.Format("Condition: {0} has invalid {1} condition string {2}", m_Id, m_ConditionType.GetName(), m_ConditionString));
        }

        /// <summary>
        /// Cross-checks the parsed fields. Every problem is logged, and isValid is never set to
        /// false, so the method returns true whatever it finds.
        /// </summary>
        public override bool Validate()
        {
            bool isValid = true;

            // A COUNT condition must have a number that is epsilon-zero; any other value means a
            // number was given without a number type that says how to read it.
            if (m_ConditionNumberType == ConditionNumberType.COUNT && MathUtils.IsEpsilonZero(m_ConditionNumber) == false)
            {
	            Debug.LogErrorFormat("Condition: {0} has m_ConditionNumber but not m_ConditionNumberType", m_Id);
            }

            // The branches are exclusive by type. RANK needs PARAMETER. SKILL and SKILL_TAG need
            // actor type NONE and BOOL. The long list of yes/no types needs BOOL. Every other type
            // skips these number-type checks.
            if (m_ConditionType == ConditionType.RANK)
            {
                if (m_ConditionNumberType != ConditionNumberType.PARAMETER)
                {
	                Debug.LogErrorFormat("Condition: {0} has invalid m_ConditionNumberType; expecting ConditionNumberType.PARAMETER", m_Id);
                }
	        }
	        else if (m_ConditionType == ConditionType.SKILL || m_ConditionType == ConditionType.SKILL_TAG)
            {
                if (m_ConditionActorType != ConditionActorType.NONE)
                {
	                Debug.LogErrorFormat("Condition: {0} has invalid m_ConditionActorType; expecting ConditionActorType.NONE", m_Id);
                }

                if (m_ConditionNumberType != ConditionNumberType.BOOL)
                {
	                Debug.LogErrorFormat("Condition: {0} has invalid m_ConditionNumberType; expecting ConditionNumberType.BOOL", m_Id);
                }
	        }
	        else if (m_ConditionType == ConditionType.STATUS ||
	            m_ConditionType == ConditionType.PROFILE_UNLOCK ||
	            m_ConditionType == ConditionType.BOSS ||
	            m_ConditionType == ConditionType.BIOME ||
	            m_ConditionType == ConditionType.BIOME_SUB_TYPE ||
	            m_ConditionType == ConditionType.SKILL_USE_HISTORY_LAST ||
                m_ConditionType == ConditionType.SKILL_RECEIVED_HISTORY_LAST ||
                m_ConditionType == ConditionType.ITEM ||
                m_ConditionType == ConditionType.ITEM_TAG ||
                m_ConditionType == ConditionType.NODE ||
                m_ConditionType == ConditionType.ARENA_MODIFIER ||
                m_ConditionType == ConditionType.FIRST_INITIATIVE ||
                m_ConditionType == ConditionType.LAST_INITIATIVE ||
                m_ConditionType == ConditionType.QUEST_COMPLETE ||
                m_ConditionType == ConditionType.QUEST_STEP_COMPLETE ||
                m_ConditionType == ConditionType.QUEST_STEP_CURRENT)
            {
                if (m_ConditionNumberType != ConditionNumberType.BOOL)
                {
	                Debug.LogErrorFormat("Condition: {0} has invalid m_ConditionNumberType; expecting ConditionNumberType.BOOL", m_Id);
                }
            }

            // The checks below read members of m_ConditionType, so they run only when a type was
            // parsed.
            if (m_ConditionType != null)
            {
                // An ACTOR calculation needs an actor type other than NONE. Other calculation
                // types, except MULTIPLE, must leave the actor type at NONE, so MULTIPLE accepts
                // either.
                if (m_ConditionType.m_ConditionCalculationType == ConditionCalculationType.ACTOR)
                {
                    if (m_ConditionActorType == ConditionActorType.NONE)
                    {
	                    Debug.LogErrorFormat("Condition: {0} has ACTOR ConditionCalculationType but NONE m_ConditionActorType", m_Id);
                    }
                }
                else if (m_ConditionType.m_ConditionCalculationType != ConditionCalculationType.MULTIPLE && m_ConditionActorType != ConditionActorType.NONE)
                {
	                Debug.LogErrorFormat("Condition: {0} has non ACTOR ConditionCalculationType but non NONE m_ConditionActorType defined", m_Id);
                }

                // Each Cast check below confirms that the string names a member of the matching
                // enum-like type, and a null result is reported as an unknown name.
                if (m_ConditionType == ConditionType.ROSTER_STATUS_AMOUNT)
                {
                    RosterStatusType statusType = RosterStatusType.Cast(m_ConditionString);
                    if (statusType == null)
                    {
                        Debug.LogErrorFormat("Condition: {0} has non RosterStatysType m_ConditionString: [{1}]", m_Id, m_ConditionString);
                    }
                }

                // make sure string is BiomeType to enum
                if (m_ConditionType == ConditionType.BIOME)
                {
                    Map.Generation.Biome.BiomeType biomeType = Map.Generation.Biome.BiomeType.Cast(m_ConditionString);
                    if (biomeType == null)
                    {
                        Debug.LogErrorFormat("Condition: {0} has non BiomeType m_ConditionString: [{1}]", m_Id, m_ConditionString);
                    }
                }

                // make sure string is BiomeSubType to enum
                if (m_ConditionType == ConditionType.BIOME_SUB_TYPE)
                {
                    Map.Generation.Biome.BiomeSubType biomeSubType = Map.Generation.Biome.BiomeSubType.Cast(m_ConditionString);
                    if (biomeSubType == null)
                    {
                        Debug.LogErrorFormat("Condition: {0} has non BiomeSubType m_ConditionString: [{1}]", m_Id, m_ConditionString);
                    }
                }

                if (m_ConditionType == ConditionType.NODE)
                {
                    // make sure string is NodeType to enum
                    Map.Generation.NodeType nodeType = Map.Generation.NodeType.Cast(m_ConditionString);
                    if (nodeType == null)
                    {
	                    Debug.LogErrorFormat("Condition: {0} has invalid node type condition string {1}", m_Id, m_ConditionString);
                    }
                }

                if (m_ConditionType == ConditionType.ROSTER_STATUS)
                {
                    // make sure string is RosterStatusType to enum
                    RosterStatusType rosterStatusType = RosterStatusType.Cast(m_ConditionString);
                    if (rosterStatusType == null)
                    {
	                    Debug.LogErrorFormat("Condition: {0} has invalid roster status type condition string {1}", m_Id, m_ConditionString);
                    }
                }

                // Finds the first ActorCountType, in GetInstances order, whose name appears
                // anywhere in the string. It then reads the suffix that follows that name and one
                // separator character, and checks the suffix against what that count type accepts.
                if (m_ConditionType == ConditionType.ACTOR_COUNT_VALUE)
                {
                    ActorCountType.GetInstances();
                    foreach (ActorCountType actorCountType in ActorCountType.GetInstances())
                    {
                        string actorCountName = actorCountType.GetName();
                        if (m_ConditionString.Contains(actorCountName))
                        {
                            // The suffix start is computed as if the name sits at the start of the
                            // string. For a name of length 5, startIndex is 6, and a string of 6
                            // characters or fewer has no suffix, so the loop ends with nothing
                            // logged.
                            int startIndex = actorCountType.GetName().Length + "_".Length;
                            if (startIndex >= m_ConditionString.Length)
                            {
                                break;
                            }
                            string actorCountConditionStringSuffix = m_ConditionString.Substring(startIndex, m_ConditionString.Length - startIndex);

                            // Only BIOME_ENTER, NODE_REACHED, SKILL_USE, KILL_ACTOR_ID and
                            // KILL_ACTOR_TAG have suffix checks; a suffix after any other count
                            // type stays invalid and is logged.
                            bool isValidSubType = false;
                            if (actorCountType == ActorCountType.BIOME_ENTER)
                            {
                                isValidSubType = Map.Generation.Biome.BiomeType.GetIsName(actorCountConditionStringSuffix);
                            }
                            else if (actorCountType == ActorCountType.NODE_REACHED)
                            {
	                            isValidSubType = Map.Generation.NodeType.GetIsName(actorCountConditionStringSuffix);
                            }
                            else if (actorCountType == ActorCountType.SKILL_USE)
                            {
                                // SKILL_USE and KILL_ACTOR_ID suffixes must be keys in the skill
                                // and class libraries, and KILL_ACTOR_TAG suffixes must be among
                                // the class library's tags. This branch therefore reads those
                                // libraries at the moment Validate runs.
                                if (LibraryActorDataSkill.Instance.GetHasLibraryKey(actorCountConditionStringSuffix))
                                {
                                    isValidSubType = true;
                                }
                            }
                            else if (actorCountType == ActorCountType.KILL_ACTOR_ID)
                            {
                                if (LibraryActorDataClass.Instance.GetHasLibraryKey(actorCountConditionStringSuffix))
                                {
                                    isValidSubType = true;
                                }
                            }
                            else if (actorCountType == ActorCountType.KILL_ACTOR_TAG)
                            {
                                if (ListUtils.Contains(LibraryActorDataClass.LibraryActorDataClassInstance.AllTags, actorCountConditionStringSuffix))
                                {
                                    isValidSubType = true;
                                }
                            }

                            if (isValidSubType == false)
                            {
	                            Debug.LogErrorFormat("Condition: {0} has invalid actor count sub type {1} for actor count type {2}", m_Id, actorCountConditionStringSuffix, actorCountType.GetName());
                            }
                            // Only the first matching count type is examined, whether or not its
                            // suffix passed.
                            break;
                        }
                    }
                }

                // Both RUN_VALUE and RUN_VALUE_PERCENT take the whole string as a RunValueType
                // name.
                if (m_ConditionType == ConditionType.RUN_VALUE || m_ConditionType == ConditionType.RUN_VALUE_PERCENT)
                {
                    Assets.Code.Run.RunValueType runValueType = Assets.Code.Run.RunValueType.Cast(m_ConditionString);
                    if (runValueType == null)
                    {
	                    Debug.LogErrorFormat("Condition: {0} has invalid run value type condition string {1}", m_Id, m_ConditionString);
                    }
                }
            }

            // An inverse condition may use only NONE, PARTY or MONSTERS as its actor type, and its
            // condition type must have m_IsValidForInverse set.
            if (m_IsInverse)
            {
                if (m_ConditionActorType != ConditionActorType.NONE && 
                    m_ConditionActorType != ConditionActorType.PARTY &&
                    m_ConditionActorType != ConditionActorType.MONSTERS)
                {
	                Debug.LogErrorFormat("Condition: {0} has m_IsInverse set to true but not a valid actor type: [{1}]", m_Id, m_ConditionActorType.ToString());
                }

                if (m_ConditionType.m_IsValidForInverse == false)
                {
	                Debug.LogErrorFormat("Condition: {0} has m_IsInverse set to true but not a valid type: [{1}]", m_Id, m_ConditionType.ToString());
                }
            }

            return isValid;
        }

        /// <summary>
        /// Checks string arguments that name items, actor stats or actor count types. Unlike
        /// Validate, it reports through ValidationCheckUtils.LogValidationFail, and it reads
        /// LibraryItem, so that library must already hold its elements.
        /// </summary>
        public void PostItemLibraryLoadValidate()
        {
            if (m_ConditionType == ConditionType.ITEM_AMOUNT)
            {
                // ITEM_AMOUNT needs an existing item id, while ITEM_TAG_AMOUNT below needs a tag
                // from LibraryItem's AllTags.
                if (LibraryItem.Instance.GetLibraryElement(m_ConditionString) == null)
                {
                    ValidationCheckUtils.LogValidationFail(string.Format("Condition: {0} has invalid item_amount condition string {1}", m_Id, m_ConditionString));
                }
            }

            if (m_ConditionType == ConditionType.ITEM_TAG_AMOUNT)
            {
                if (ListUtils.Contains(LibraryItem.LibraryItemInstance.AllTags, m_ConditionString) == false)
                {
                    ValidationCheckUtils.LogValidationFail(string.Format("Condition: {0} has invalid item_tag_amount condition string {1}", m_Id, m_ConditionString));
                }
            }

            // Each *_EQUIPPED check first needs the item to exist and then needs its m_type to
            // match: TRINKET here, with COMBAT and STAGE_COACH_UPGRADE below. A missing item and a
            // wrong type produce different messages.
            if (m_ConditionType == ConditionType.TRINKET_EQUIPPED)
            {
                ItemDefinition libraryItem = LibraryItem.Instance.GetLibraryElement(m_ConditionString);
                if (libraryItem != null)
                {
                    if (libraryItem.m_type != ItemType.TRINKET)
                    {
                        ValidationCheckUtils.LogValidationFail(string.Format("Condition: {0} has invalid trinket_equipped condition string {1} because it is not a trinket", m_Id, m_ConditionString));
                    }
                }
                else
                {
                    ValidationCheckUtils.LogValidationFail(string.Format("Condition: {0} has invalid trinket_equipped condition string {1}", m_Id, m_ConditionString));
                }
            }

            if (m_ConditionType == ConditionType.COMBAT_ITEM_EQUIPPED)
            {
                ItemDefinition libraryItem = LibraryItem.Instance.GetLibraryElement(m_ConditionString);
                if (libraryItem != null)
                {
                    if (libraryItem.m_type != ItemType.COMBAT)
                    {
                        ValidationCheckUtils.LogValidationFail(string.Format("Condition: {0} has invalid combat_item_equipped condition string {1} because it is not a consumable", m_Id, m_ConditionString));
                    }
                }
                else
                {
                    ValidationCheckUtils.LogValidationFail(string.Format("Condition: {0} has invalid combat_item_equipped condition string {1}", m_Id, m_ConditionString));
                }
            }

            if (m_ConditionType == ConditionType.ACTOR_STAT_VALUE)
            {
                // For "A+B" the split gives ["A", "B"], and only "A" must cast to an
                // ActorStatType; whatever follows the first '+' is not checked here.
                string conditionActorStatSubType = ListUtils.First(m_ConditionString.Split(CONDITION_STRING_SEPERATOR));
                if (Actor.ActorStatType.Cast(conditionActorStatSubType) == null)
                {
                    ValidationCheckUtils.LogValidationFail(string.Format("Condition: {0} has invalid actor_stat_value condition string {1}", m_Id, m_ConditionString));
                }
            }

            // This only asks that some count type's name occurs somewhere in the string; the
            // suffix after it is checked in Validate.
            if (m_ConditionType == ConditionType.ACTOR_COUNT_VALUE)
            {
                bool isValid = false;
                foreach (ActorCountType actorCountType in ActorCountType.GetInstances())
                {
                    if (m_ConditionString.Contains(actorCountType.GetName()))
                    {
                        isValid = true;
                        break;
                    }
                }

                if (isValid == false)
                {
                    ValidationCheckUtils.LogValidationFail(string.Format("Condition: {0} has invalid actor count type condition string {1}", m_Id, m_ConditionString));
                }
            }


            if (m_ConditionType == ConditionType.STAGE_COACH_UPGRADE_EQUIPPED)
            {
                ItemDefinition libraryItem = LibraryItem.Instance.GetLibraryElement(m_ConditionString);
                if (libraryItem != null)
                {
                    if (libraryItem.m_type != ItemType.STAGE_COACH_UPGRADE)
                    {
                        ValidationCheckUtils.LogValidationFail(string.Format("Condition: {0} has invalid stage_coach_upgrade_equipped condition string {1} because it is not a stage coach upgrade", m_Id, m_ConditionString));
                    }
                }
                else
                {
                    ValidationCheckUtils.LogValidationFail(string.Format("Condition: {0} has invalid stage_coach_upgrade_equipped condition string {1}", m_Id, m_ConditionString));
                }
            }
        }

        /// <summary>
        /// TOKEN_AMOUNT needs an existing token id and TOKEN_TAG_AMOUNT a tag from LibraryToken's
        /// AllTags; both use the shared message.
        /// </summary>
        public void PostTokenLibraryLoadValidate()
        {
            if (m_ConditionType == ConditionType.TOKEN_AMOUNT)
            {
                if (LibraryToken.Instance.GetLibraryElement(m_ConditionString) == null)
                {
                    LogInvalidConditionStringForConditionType();
                }
            }

            if (m_ConditionType == ConditionType.TOKEN_TAG_AMOUNT)
            {
                if (ListUtils.Contains(LibraryToken.LibraryTokenInstance.AllTags, m_ConditionString) == false)
                {
                    LogInvalidConditionStringForConditionType();
                }
            }
        }

        /// <summary>
        /// DOT_TAG_AMOUNT needs a tag known to LibraryDot.
        /// </summary>
        public void PostDotLibraryLoadValidate()
        {
            if (m_ConditionType == ConditionType.DOT_TAG_AMOUNT)
            {
                if (ListUtils.Contains(LibraryDot.LibraryDotInstance.AllTags, m_ConditionString) == false)
                {
                    LogInvalidConditionStringForConditionType();
                }
            }
        }

        /// <summary>
        /// The four history types need an existing skill element, SKILL needs a skill key, and
        /// SKILL_TAG needs a skill tag. All three failures share the same message.
        /// </summary>
        public void PostSkillLibraryLoadValidate()
        {
            if (m_ConditionType == ConditionType.SKILL_USE_HISTORY_AMOUNT || m_ConditionType == ConditionType.SKILL_USE_HISTORY_LAST ||
                m_ConditionType == ConditionType.SKILL_RECEIVED_HISTORY_AMOUNT || m_ConditionType == ConditionType.SKILL_RECEIVED_HISTORY_LAST)
            {
                if (LibraryActorDataSkill.Instance.GetLibraryElement(m_ConditionString) == null)
                {
                    LogInvalidConditionStringForConditionType();
                }
            }

            if (m_ConditionType == ConditionType.SKILL)
            {
                if (LibraryActorDataSkill.Instance.GetHasLibraryKey(m_ConditionString) == false)
                {
                    LogInvalidConditionStringForConditionType();
                }
            }

            if (m_ConditionType == ConditionType.SKILL_TAG)
            {
                if (ListUtils.Contains(LibraryActorDataSkill.LibraryActorDataSkillInstance.AllTags, m_ConditionString) == false)
                {
                    LogInvalidConditionStringForConditionType();
                }
            }
        }

        /// <summary>
        /// A CLASS condition's string must be an existing actor class id.
        /// </summary>
        public void PostActorClassLibraryLoadValidate()
        {
            if (m_ConditionType == ConditionType.CLASS)
            {
                if (LibraryActorDataClass.Instance.GetLibraryElement(m_ConditionString) == null)
                {
                    ValidationCheckUtils.LogValidationFail(string.Format("Condition: {0} has invalid class condition string {1}", m_Id, m_ConditionString));
                }
            }
        }

        /// <summary>
        /// Relationship ids are looked up through the generic library singleton, while tags come
        /// from LibraryAffinityRelationship. Failures here go to Debug.LogErrorFormat rather than
        /// ValidationCheckUtils.
        /// </summary>
        public void PostAffinityRelationshipLibraryLoadValidate()
        {
            if (m_ConditionType == ConditionType.IN_RELATIONSHIP || m_ConditionType == ConditionType.RELATIONSHIP)
            {
                if (SingletonMonoBehaviour<Library<string, AffinityRelationshipDefinition>>.Instance.GetLibraryElement(m_ConditionString) == null)
                {
	                Debug.LogErrorFormat("Condition: {0} has invalid affinity relationship string {1}", m_Id, m_ConditionString);
                }
            }

            if (m_ConditionType == ConditionType.IN_RELATIONSHIP_TAG || m_ConditionType == ConditionType.RELATIONSHIP_TAG)
            {
                if (ListUtils.Contains(LibraryAffinityRelationship.LibraryAffinityRelationshipInstance.AllTags, m_ConditionString) == false)
                {
	                Debug.LogErrorFormat("Condition: {0} has invalid affinity relationship tag string {1}", m_Id, m_ConditionString);
                }
            }
        }

        /// <summary>
        /// QUEST_COMPLETE needs a key in the quest library.
        /// </summary>
        public void PostQuestLibraryLoadValidate()
        {
            if (m_ConditionType == ConditionType.QUEST_COMPLETE)
            {
                if (SingletonMonoBehaviour<Library<string, QuestDefinition>>.Instance.GetHasLibraryKey(m_ConditionString) == false)
                {
	                Debug.LogErrorFormat("Condition: {0} has invalid quest string {1}", m_Id, m_ConditionString);
                }
            }
        }

        /// <summary>
        /// Both quest-step types need a key in the quest-step library.
        /// </summary>
        public void PostQuestStepLibraryLoadValidate()
        {
            if (m_ConditionType == ConditionType.QUEST_STEP_COMPLETE ||
                m_ConditionType == ConditionType.QUEST_STEP_CURRENT)
            {
                if (SingletonMonoBehaviour<Library<string, QuestStepDefinition>>.Instance.GetHasLibraryKey(m_ConditionString) == false)
                {
	                Debug.LogErrorFormat("Condition: {0} has invalid quest step string {1}", m_Id, m_ConditionString);
                }
            }
        }

        /// <summary>
        /// Read-only accessors used through IConditionDefinition; ConditionNumber for a RANK
        /// condition comes back already reduced by one.
        /// </summary>
        public string Id => m_Id;

        public ConditionType ConditionType => m_ConditionType;
        public ConditionActorType ConditionActorType => m_ConditionActorType;
        public ConditionActorType SourceConditionActorType => m_SourceConditionActorType;
        public string ConditionString => m_ConditionString;
        public float ConditionNumber => m_ConditionNumber;
        public ConditionNumberType ConditionNumberType => m_ConditionNumberType;
        public bool ConditionMetTarget => m_ConditionMetTarget;
        public bool IsInverse => m_IsInverse;
        public bool IsVisible => m_IsVisible;
    }
}

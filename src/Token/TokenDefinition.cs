/*
 * Loads a token definition from CSV text, links it to the library records it refers to, checks
 * those links, and answers rule queries used when tokens are added, limited or shown. The
 * constructor parses the CSV at once. InitInternal then looks up effect, external-buff, skill and
 * condition records, falling back to the token's own id when no explicit id is set. PostInit
 * resolves the inverted token, and PostInitValidate checks every cross-token id against the token
 * library. TokenDescription builds localized names, counts and tooltips from keys formed as
 * "token_" plus the id.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.ActorContainer;
using Assets.Code.Actor.Queries;
using Assets.Code.Buff;
using Assets.Code.Condition;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Math;
using Assets.Code.Skill;
using Assets.Code.Source;
using Assets.Code.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Token
{
    public class TokenDefinition : ActorContainerDefinition<TokenDefinition>
    {
        /// <summary>
        /// A replace row lists original ids, then a literal WITH cell, then replacement ids. For
        /// example, the cells [replace, a, b, WITH, c] map {a, b} to {c}.
        /// </summary>
        private const string CSV_KEY_REPLACE = "replace";
        private const string CSV_KEY_REPLACE_WITH = "WITH";

        /// <summary>
        /// These tag strings are matched against Tags by IsPositive, IsNegative and IsHidden. The
        /// hidden tag is OR'd with m_IsHidden.
        /// </summary>
        private const string POSITIVE_TOKEN_TAG = "positive";
        private const string NEGATIVE_TOKEN_TAG = "negative";
        private const string HIDDEN_TOKEN_TAG = "bottom";

        public readonly float m_Chance;
        public readonly bool m_AlwaysRemove;
        public readonly IReadOnlyList<TokenType> m_ConsumeTypes;
        public readonly IReadOnlyList<TokenType> m_RemoveTypes;
        public readonly IReadOnlyList<TokenType> m_HighlightTypes;
        private readonly bool m_IsPerformer;
        private readonly bool m_IsTarget;
        private readonly List<BuffDefinition> m_ConsumeBuffs;
        private readonly int m_Limit;
        private readonly int m_TeamLimit;
        public readonly int m_ConsumeLimit;
        public readonly IReadOnlyList<string> m_NegateIds;
        public readonly IReadOnlyList<string> m_NegateAllIds;
        public readonly int m_ConsumePriority;
        public readonly bool m_IsExclusiveSource;
        public readonly bool m_IsRemovedOnSourceDeath;
        public readonly bool m_IsRemovedOnSourceCapture;
        /// <summary>
        /// Keys compare by list reference, so every replace row adds its own entry, even when its
        /// original ids repeat another row's.
        /// </summary>
        public readonly Dictionary<List<string>, List<string>> m_ReplaceIds;
        /// <summary>
        /// These default to true. GetDescription(TokenInstance, int) uses ShowName and
        /// ShowDescription to choose which of the name and the detail text it returns.
        /// </summary>
        public readonly bool m_ShowName = true;
        public readonly bool m_ShowDescription = true;
        public readonly bool m_ShowConsumePopText = true;
        private readonly bool m_IsHidden;
        public readonly string m_InvertTokenId;
        /// <summary>
        /// This is null until PostInit runs, and stays null when m_InvertTokenId does not resolve.
        /// </summary>
        private TokenDefinition m_InvertToken;
        private readonly string m_ActorDataEffectsId;
        /// <summary>
        /// Each *Id field holds an explicit library id. When an *Id field is null, InitInternal
        /// looks the record up by m_Id instead.
        /// </summary>
        private ActorDataEffects m_ActorDataEffects;
        private readonly string m_DataExternalBuffsId;
        private DataExternalBuffs m_DataExternalBuffs;
        private readonly string m_ActorDataSkillId;
        private ActorDataSkill m_ActorDataSkill;
        private readonly string m_ConditionId;
        private ConditionDefinition m_ConditionDefinition;
        private List<ActorStatusType> m_PreviewValidStatuses;

        public TokenDefinition(string id, string csvText) : base(id)
        {
            // The collections are created before ParseText because the parse callback appends into
            // them during construction.
            m_ConsumeTypes = new List<TokenType>();
            m_RemoveTypes = new List<TokenType>();
            m_HighlightTypes = new List<TokenType>();
            m_ConsumeBuffs = new List<BuffDefinition>();
            m_NegateIds = new List<string>();
            m_NegateAllIds = new List<string>();
            m_ReplaceIds = new Dictionary<List<string>, List<string>>();
            m_PreviewValidStatuses = new List<ActorStatusType>();
            CsvUtils.ParseText(csvText, id, this, true, CsvParseLine);
        }
        protected override bool CsvParseLineInternal(string key, string[] cells)
        {
            bool returnIsParseSuccess = false;
            // Keys other than the two cases below make this method return false.
            switch (key)
            {
                case "consume_buffs":
                    returnIsParseSuccess = BuffParse.ParseTextIntoBuffs(cells, GetType(), m_Id, m_ConsumeBuffs);
                    break;
                case CSV_KEY_REPLACE:
                    {
                        bool isParsingOriginal = true;
                        List<string> originalIds = new List<string>();
                        List<string> replaceIds = new List<string>();
                        // Index 0 is skipped. Cells up to the first WITH are originals, and every
                        // later cell is a replacement, including a second WITH.
                        for (int i = 1; i < cells.Length; ++i)
                        {
                            string cell = cells[i];
                            if (isParsingOriginal)
                            {
                                if (cell == CSV_KEY_REPLACE_WITH)
                                {
                                    isParsingOriginal = false;

                                }
                                else
                                {
                                    originalIds.Add(cell);
                                }
                            }
                            else
                            {
                                replaceIds.Add(cell);
                            }
                        }
                        // A row with no WITH, or with nothing on one side, is logged and rejected.
                        // For example, [replace, a, WITH] has no replacements and returns false.
                        if (originalIds.Count > 0 && replaceIds.Count > 0)
                        {
                            m_ReplaceIds[originalIds] = replaceIds;
                            returnIsParseSuccess = true;
                        }
                        else
                        {
                            Debug.LogErrorFormat("Token: {0} has invalid replace ids {1}", m_Id, cells);
                        }
                        break;
                    }
            }
            return returnIsParseSuccess;

        }
        protected override void InitInternal()
        {
            // A null lookup result is accepted here. ValidateInternal only reports a missing
            // record when an explicit id was given. Found records are tagged with the TOKEN source
            // and this token's id.
            m_ActorDataEffects = SingletonMonoBehaviour<Library<string, ActorDataEffects>>.Instance.GetLibraryElement(m_ActorDataEffectsId ?? m_Id);
            if (m_ActorDataEffects != null)
            {
                m_ActorDataEffects.SetSource(SourceType.TOKEN, m_Id);
            }
            m_DataExternalBuffs = SingletonMonoBehaviour<Library<string, DataExternalBuffs>>.Instance.GetLibraryElement(m_DataExternalBuffsId ?? m_Id);
            if (m_DataExternalBuffs != null)
            {
                m_DataExternalBuffs.SetSource(SourceType.TOKEN, m_Id);
            }
            // The skill and condition records are looked up but not tagged with a source.
            m_ActorDataSkill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(m_ActorDataSkillId ?? m_Id);
            m_ConditionDefinition = SingletonMonoBehaviour<Library<string, ConditionDefinition>>.Instance.GetLibraryElement(m_ConditionId ?? m_Id);
        }

        /// <summary>
        /// The inverted token is looked up separately from InitInternal. The lookup finds it only
        /// if that token is already in the token library.
        /// </summary>
        public void PostInit()
        {
            if (m_InvertTokenId != null)
            {
                m_InvertToken = SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.GetLibraryElement(m_InvertTokenId);
            }
        }

        protected override string GetValidateType()
        {
            return "Token";
        }

        protected override bool ValidateInternal()
        {
            // Failures are accumulated rather than returned early, so every problem in one
            // definition is logged.
            bool returnIsValid = true;

            // This local function captures returnIsValid and the token's performer/target flags. A
            // listed type fails when the token is marked performer but the type is not valid for
            // performers, and likewise for targets.
            void ValidateTokenTypes(IReadOnlyList<TokenType> tokenTypes)
            {
                foreach (TokenType type in tokenTypes)
                {
                    if (!type.m_IsValidForPerformer && m_IsPerformer)
                    {
                        Debug.LogErrorFormat("Token:{0} has invalid type as performer {1}", m_Id, type.GetName());
                        returnIsValid = false;
                    }
                    if (!type.m_IsValidForTarget && m_IsTarget)
                    {
                        Debug.LogErrorFormat("Token:{0} has invalid type as target {1}", m_Id, type.GetName());
                        returnIsValid = false;
                    }
                }
            }

            // Only explicit ids are checked. A fallback lookup by m_Id that finds nothing is not
            // an error.
            if (m_ActorDataEffectsId != null && m_ActorDataEffects == null)
            {
                Debug.LogErrorFormat("Token:{0} has invalid m_ActorDataEffectsId {1}", m_Id, m_ActorDataEffectsId);
                returnIsValid = false;
            }
            if (m_ActorDataSkillId != null && m_ActorDataSkill == null)
            {
                Debug.LogErrorFormat("Token:{0} has invalid m_ActorDataSkill {1}", m_Id, m_ActorDataSkillId);
                returnIsValid = false;
            }
            if (m_ConditionId != null && m_ConditionDefinition == null)
            {
                Debug.LogErrorFormat("Token:{0} has invalid m_ConditionId {1}", m_Id, m_ConditionId);
                returnIsValid = false;
            }
            ValidateTokenTypes(m_ConsumeTypes);
            ValidateTokenTypes(m_HighlightTypes);
            ValidateTokenTypes(m_RemoveTypes);

            // A token and its skill sharing the same ActorDataEffects object is logged, but it
            // does not make validation fail.
            if (m_ActorDataSkill != null && m_ActorDataEffects != null && ReferenceEquals(m_ActorDataSkill.ActorDataEffects, m_ActorDataEffects))
            {
                Debug.LogErrorFormat("Token:{0} and it's Skill:{1} have the same ActorDataEffects", m_Id, m_ActorDataSkill.Id);
            }
            return returnIsValid;
        }
        protected override SkillAttributeType GetAddSkillAttributeType()
        {
            return SkillAttributeType.TOKEN_ADD;
        }
        
        /// <summary>
        /// Must happen after all definitions are loaded
        /// </summary>
        public void PostInitValidate()
        {
            // Problems are only logged; nothing is returned or thrown, so loading continues.
            foreach (string negateId in m_NegateIds)
            {
                if (!SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.GetHasLibraryKey(negateId))
                {
                    Debug.LogError($"Token:[{m_Id}] has invalid negateId:[{negateId}]");
                }
            }
            foreach (string negateAllId in m_NegateAllIds)
            {
                if (!SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.GetHasLibraryKey(negateAllId))
                {
                    Debug.LogError($"Token:[{m_Id}] has invalid negateAllId:[{negateAllId}]");
                }
            }
            // Every pair is compared, so an id present in both lists logs once per match.
            foreach (string negateAllId in m_NegateAllIds) 
            { 
                foreach (string negateId in m_NegateIds)
                {
                    if (negateAllId == negateId) 
                    { 
                        Debug.LogError($"Token:[{m_Id}] has negateAllId:[{negateAllId}] that is also a negateId");
                    }
                }
            }
            foreach (KeyValuePair<List<string>, List<string>> replacePair in m_ReplaceIds)
            {
                foreach (string matchKeyId in replacePair.Key)
                {
                    if (!SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.GetHasLibraryKey(matchKeyId))
                    {
                        Debug.LogError($"Token:[{m_Id}] has invalid replaceKeyId:[{matchKeyId}]");
                    }
                }
                foreach (string replaceValueId in replacePair.Value)
                {
                    if (!SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.GetHasLibraryKey(replaceValueId))
                    {
                        Debug.LogError($"Token:[{m_Id}] has invalid replaceKeyId:[{replaceValueId}]");
                    }
                }
            }
            // This check only means something after PostInit has tried the lookup.
            if (m_InvertTokenId != null && m_InvertToken == null)
            {
                Debug.LogError($"Token:[{m_Id}] has invalid m_InvertTokenId:[{m_InvertTokenId}]");
            }
        }

        public bool IsHidden
        {
            get
            {
                return m_IsHidden || Tags.Contains(HIDDEN_TOKEN_TAG);
            }
        }

        public bool IsPositive
        {
            get
            {
                return Tags.Contains(POSITIVE_TOKEN_TAG);
            }
        }

        public bool IsNegative
        {
            get
            {
                return Tags.Contains(NEGATIVE_TOKEN_TAG);
            }
        }
        public bool ShowName => m_ShowName;
        public bool ShowDescription => m_ShowDescription;

        public bool GetHasType(TokenType type)
        {
            // Returns true when the type appears in any of the consume, remove or highlight lists.
            return m_ConsumeTypes.Contains(type) || m_RemoveTypes.Contains(type) || m_HighlightTypes.Contains(type);
        }

        /// <summary>
        /// A team limit of zero or less returns addAmount unchanged. Team actors missing from the
        /// actor library contribute nothing to the count.
        /// </summary>
        public int ClampAddAmount(ActorInstance actor, int addAmount)
        {
            int returnClampedAddAmount = addAmount;
            // If this token has a team limit
            if (m_TeamLimit > 0)
            {
                // Get the amount of tokens on each team actor
                int teamInstances = 0;
                QueryTeamActors query = QueryTeamActors.Trigger(actor.TeamIndex, true);
                foreach (uint actorGuid in query.m_TeamActorGuids)
                {
                    ActorInstance teamActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
                    if (teamActor != null)
                    {
                        teamInstances += teamActor.TokenContainer.GetNumberOfInstancesWithId(m_Id);
                    }
                }
                // Example: with a limit of 3, teammates holding 2 and a request of 4, the result
                // is Min(1, 4) = 1. If the team already holds 5, the result is -2.
                returnClampedAddAmount = MathUtils.Min(m_TeamLimit - teamInstances, addAmount);
            }
            return returnClampedAddAmount;
        }

        /// <summary>
        /// The result is the base limit plus the actor's TOKEN_LIMIT stat for this id, truncated to
        /// int. For example, a base of 2 and a stat of 1.7 give 3. A null actor gets the base limit
        /// only.
        /// </summary>
        public int GetPostAddLimit(ActorInstance actor)
        {
            int postAddLimit = 0;
            postAddLimit += m_Limit;
            if (actor != null)
            {
                postAddLimit += (int)actor.GetClampedStatValue(ActorStatType.TOKEN_LIMIT, m_Id);
            }
            return postAddLimit;
        }

        /// <summary>
        /// When the type is valid for one side only, the caller's matching flag decides, whatever
        /// the token's flags are. A type valid for neither side always returns false.
        /// </summary>
        public bool GetIsPerformerTargetValid(TokenType type, bool isPerformer, bool isTarget)
        {
            bool isValid = false;
            // If the definition is for both performer/target use the type to check
            if (type.m_IsValidForPerformer && type.m_IsValidForTarget)
            {
                // If neither or both are true, it doesn't matter if it is not for performer or not for target (super special case)
                if (((!m_IsPerformer && !m_IsTarget) || (isPerformer && isTarget)))
                {
                    isValid = true;
                }
                else if (isPerformer)
                {
                    // Example: with a type valid for both sides, a token marked target only, and a
                    // call with isPerformer true and isTarget false, this yields false.
                    isValid = type.m_IsValidForPerformer && m_IsPerformer;
                }
                else if (isTarget)
                {
                    isValid = type.m_IsValidForTarget && m_IsTarget;
                }
            }
            else if (type.m_IsValidForPerformer)
            {
                isValid = isPerformer;
            }
            else if (type.m_IsValidForTarget)
            {
                isValid = isTarget;
            }
            return isValid;
        }

        public TokenDefinition InvertToken
        {
            get
            {
                return m_InvertToken;
            }
        }

        public ActorDataEffects ActorDataEffects
        {
            get
            {
                return m_ActorDataEffects;
            }
        }

        public DataExternalBuffs DataExternalBuffs
        {
            get
            {
                return m_DataExternalBuffs;
            }
        }

        public ActorDataSkill ActorDataSkill
        {
            get
            {
                return m_ActorDataSkill;
            }
        }

        public ConditionDefinition ConditionDefinition
        {
            get
            {
                return m_ConditionDefinition;
            }
        }

        public IReadOnlyList<BuffDefinition> ConsumeBuffs
        {
            get
            {
                return m_ConsumeBuffs;
            }
        }

        public IReadOnlyList<ActorStatusType> PreviewValidStatuses
        {
            get
            {
                return m_PreviewValidStatuses;
            }
        }
    }

    /// <summary>
    /// Each format property queries localization on every access, so nothing is cached.
    /// </summary>
    public static class TokenDescription
    {
        private static string TokenDescriptionFormat
        {
            get
            {
                return Singleton<Localization>.Instance.GetString("token_tooltip_format");
            }
        }
        private static string TokenAmountFormatSingular
        {
            get
            {
                return Singleton<Localization>.Instance.GetString("token_amount_format_singular");
            }
        }
        private static string TokenAmountFormatPlural
        {
            get
            {
                return Singleton<Localization>.Instance.GetString("token_amount_format_plural");
            }
        }
        private static string TokenAmountFormatRange
        {
            get
            {
                return Singleton<Localization>.Instance.GetString("token_amount_format_range");
            }
        }

        private static string GetNameString(TokenDefinition tokenDef)
        {
            return Singleton<Localization>.Instance.GetString("token_" + tokenDef.m_Id);
        }
        public static string GetNameString(string id)
        {
            return Singleton<Localization>.Instance.GetString("token_" + id);
        }
        public static string GetUnglyphedNameString(TokenDefinition tokenDef)
        {
            string glyphlessKey = "token_name_" + tokenDef.m_Id;
            string nameString = Singleton<Localization>.Instance.GetString(glyphlessKey);
            // A result that contains the lookup key is treated as not found, and the plain
            // "token_" name is used instead.
            if (nameString.Contains(glyphlessKey))
            {
                return GetNameString(tokenDef);
            }
            else
            {
                return nameString;
            }
        }
        /// <summary>
        /// Unlike the TokenDefinition overload, this one has no fallback when the "token_name_" key
        /// is missing.
        /// </summary>
        private static string GetUnglyphedNameString(string id)
        {
            string glyphlessKey = "token_name_" + id;
            return Singleton<Localization>.Instance.GetString(glyphlessKey);
        }
        public static string GetNameStringWithCount(TokenDefinition tokenDef, int count)
        {
            string unGlpyhedname = GetNameString(tokenDef);
            // A count of 1, or of 99 or more, uses the singular format with no number. For
            // example, 5 gives the plural format with 5, while 120 gives the singular. The
            // unglyphed variant below has no 99 cap.
            if (count != 1 && count < 99)
            {
                return string.Format(TokenAmountFormatPlural, unGlpyhedname, count);
            }
            else
            {
                return string.Format(TokenAmountFormatSingular, unGlpyhedname);
            }
        }
        public static string GetUnglyphedNameStringWithCount(TokenDefinition tokenDef, int count)
        {
            string unGlpyhedname = GetUnglyphedNameString(tokenDef);
            if (count != 1)
            {
                return string.Format(TokenAmountFormatPlural, unGlpyhedname, count);
            }
            else
            {
                return string.Format(TokenAmountFormatSingular, unGlpyhedname);
            }
        }
        /// <summary>
        /// The caller's predicate decides the form. When it returns true, only minValue is shown
        /// through the count form; otherwise the range format receives both bounds.
        /// </summary>
        public static string GetNameStringWithIntRange(TokenDefinition tokenDef, int minValue, int maxValue, Func<int, int, bool> onlyMinValueFunc)
        {
            if (!onlyMinValueFunc(minValue, maxValue))
            {
                string tokenName = GetNameString(tokenDef);
                return string.Format(TokenAmountFormatRange, tokenName, minValue, maxValue);
            }
            else
            {
                return GetNameStringWithCount(tokenDef, minValue);
            }
        }

        /// <summary>
        /// Any count other than 1, including 0, gets a " (n)" suffix. A count of exactly 1 gets
        /// none.
        /// </summary>
        private static string GetTokenCountString(int tokenCount)
        {
            if (tokenCount != 1)
            {
                return string.Format(" ({0})", tokenCount);
            }
            else
            {
                return string.Empty;
            }
        }

        public static string GetDetailString(TokenInstance tokenInst)
        {
            TokenDefinition tokenDef = tokenInst.Definition;
            string tokenId = tokenDef.m_Id;
            string descriptionKey = "token_" + tokenId + "_description";
            // Guard descriptions take the source actor's name as a format argument; when the source
            // actor no longer resolves in the library, the unsourced text is used.
            if (tokenDef.GetHasType(TokenType.GUARD))
            {
                uint sourceActorGuid = tokenInst.SourceActorGuid;
                ActorInstance sourceActorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(sourceActorGuid);
                if (sourceActorInstance == null)
                {
                    return GetDetailString(tokenDef);
                }
                Singleton<ResourceDatabaseActors>.Instance.GetResource(sourceActorInstance.ActorDataId);
                // An empty or null ActorName falls back to the localized string for the actor's
                // data id.
                string actorName = !string.IsNullOrEmpty(sourceActorInstance.ActorName) ? sourceActorInstance.ActorName : Singleton<Localization>.Instance.GetString(sourceActorInstance.ActorDataId);
                return string.Format(Singleton<Localization>.Instance.GetString(descriptionKey), actorName);
            }
            else
            {
                return Singleton<Localization>.Instance.GetString(descriptionKey);
            }
        }
        /// <summary>
        /// With no instance there is no source actor, so guard tokens use the "_unsourced"
        /// description key.
        /// </summary>
        public static string GetDetailString(TokenDefinition tokenDef)
        {
            string tokenId = tokenDef.m_Id;
            string descriptionKey = "token_" + tokenId + "_description";
            if (tokenDef.GetHasType(TokenType.GUARD))
            {
                descriptionKey = "token_" + tokenId + "_description_unsourced";
            }
            return Singleton<Localization>.Instance.GetString(descriptionKey);
        }
        public static string GetDetailString(string id)
        {
            string descriptionKey = "token_" + id + "_description";
            // An id that is not in the token library is treated as a non-guard token.
            TokenDefinition tokenDef = SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.GetLibraryElement(id);
            if (tokenDef != null && tokenDef.GetHasType(TokenType.GUARD))
            {
                descriptionKey = "token_" + id + "_description_unsourced";
            }
            return Singleton<Localization>.Instance.GetString(descriptionKey);
        }
        public static string GetLinkedString(string id)
        {
            string linkedDescriptionKey = "token_" + id + "_linked_description";
            return Singleton<Localization>.Instance.GetString(linkedDescriptionKey);
        }
        public static string GetDescription(string tokenId, bool showIcon = true)
        {
            // The format receives the icon name (or empty when showIcon is false), the
            // "token_name_" string, and the detail text.
            string unglyphedName = showIcon ? GetNameString(tokenId) : string.Empty;
            string fullDescription = GetUnglyphedNameString(tokenId);
            string detailString = GetDetailString(tokenId);
            return string.Format(TokenDescriptionFormat, unglyphedName, fullDescription, detailString);
        }
        public static string GetLinkedDescription(string tokenId)
        {
            return GetLinkedString(tokenId);
        }
        public static string GetDescription(TokenDefinition tokenDef)
        {
            string unglyphedName = GetNameString(tokenDef);
            string glyphedName = GetUnglyphedNameString(tokenDef);
            // When both name lookups give identical text, the second slot is blanked so the name
            // does not appear twice.
            if (string.Compare(unglyphedName, glyphedName) == 0)
            {
                glyphedName = string.Empty;
            }
            string detailString = GetDetailString(tokenDef);
            return string.Format(TokenDescriptionFormat, unglyphedName, glyphedName, detailString);
        }

        public static string GetDescription(TokenInstance tokenInst, int tokenCount)
        {
            TokenDefinition tokenDef = tokenInst.Definition;

            string unglyphedName = GetUnglyphedNameString(tokenDef);
            string countString = GetTokenCountString(tokenCount);
            string detailString = GetDetailString(tokenInst);
            // All four ShowName/ShowDescription combinations are covered. Hiding both yields an
            // empty string.
            if (tokenDef.ShowName && tokenDef.ShowDescription)
            {
                return string.Format(TokenDescriptionFormat, unglyphedName, countString, detailString);
            }
            else if (tokenDef.ShowName && !tokenDef.ShowDescription)
            {
                return unglyphedName + countString;
            }
            else if (!tokenDef.ShowName && tokenDef.ShowDescription)
            {
                return detailString;
            }
            else
            {
                return string.Empty;
            }
        }

        public static string GetTokenIgnoreDescription(TokenIgnoreDefinition tokenIgnore)
        {
            string tokenIgnoredDescription = string.Empty;
            // Ignored type names come first, then ignored token names, joined by ", ". That list
            // is then passed into the condition descriptions.
            for (int i = 0; i < tokenIgnore.m_IgnoredTokenTypes.Count; ++i)
            {
                if (tokenIgnoredDescription.Length > 0)
                {
                    tokenIgnoredDescription += ", ";
                }
                tokenIgnoredDescription += Singleton<Localization>.Instance.GetString(tokenIgnore.m_IgnoredTokenTypes[i].ToString());
            }
            for (int i = 0; i < tokenIgnore.m_IgnoredTokenIds.Count; ++i)
            {
                if (tokenIgnoredDescription.Length > 0)
                {
                    tokenIgnoredDescription += ", ";
                }
                tokenIgnoredDescription += Singleton<Localization>.Instance.GetString("token_" + tokenIgnore.m_IgnoredTokenIds[i]);
            }
            string returnDescription = string.Empty;
            if (tokenIgnore.AllConditions.Count > 0)
            {
                returnDescription += ConditionDescription.GetAllConditionStrings(tokenIgnore.AllConditions, false, tokenIgnoredDescription);
            }
            if (tokenIgnore.AnyConditions.Count > 0)
            {
                returnDescription += ConditionDescription.GetAnyConditionStrings(tokenIgnore.AnyConditions, false, tokenIgnoredDescription);
            }
            // The All and Any texts are concatenated. When neither produces text, the bare list is
            // returned.
            if (returnDescription.IsNullOrEmpty())
            {
                returnDescription = tokenIgnoredDescription;
            }
            return returnDescription;
        }
    }
}

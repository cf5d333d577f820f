using System.Collections.Generic;
using System.Text;
using Assets.Code.ActOut;
using Assets.Code.Actor;
using Assets.Code.Affinity;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.Assertions;

namespace Assets.Code.Locale
{
    /// <summary>
    /// Get a locstring's Loc Key, allowing for more specific match to be attempted if the loc key for the more specific string is not found.
    /// Possible Parameters: Prefix (bark_act_out), Trigger (death), Class1 (mephisto), Class2 (judged). And bark_act_out_death_mephisto_judged can be made but it should be falled back on if judged is not present in the loc yaml.
    /// </summary>
    public static class LocalizationCascadingLookup
    {
        /// <summary>
        /// Shared static buffers. Every public entry clears them first, so calls must not overlap
        /// or nest.
        /// </summary>
        static List<string> s_BaseIds = new List<string>();
        static List<string> s_OptionalIds = new List<string>();
        static StringBuilder s_LocKeyStringBuilder = new StringBuilder();
        
        public const string BARK_ACT_OUT_PREFIX = "bark_act_out";
        public const string BARK_AFFINITY_CHANGE_PREFIX = "affinity_change_bark";
        public const string BARK_DISEASE_PREFIX = "bark_bark_disease";
        public const string BARK_EFFECT_PREFIX = "bark_effect";
        public const string BARK_ITEM_PREFIX = "bark_item";
        public const string BARK_NODE_EXIT_PREFIX = "bark_node_exit";
        public const string BARK_NODE_EXIT_SUCCESS_PREFIX = "bark_node_exit_success";
        public const string BARK_NODE_EXIT_FAILURE_PREFIX = "bark_node_exit_failure";
        public const string BARK_STORY_PREFIX = "story_bark";
        public const string BARK_TRAVELING_STRESS_PREFIX = "bark_act_out_traveling_stress";
        public const string BARK_SKILL_HOVER = "skill_hover_bark";

        const char BASE_ID_SEPARATOR = '_';
        const char OPTIONAL_ID_SEPARATOR = '+';

        /// <summary>
        /// Base ids are joined with '_' and optional ids with '+'. ["bark_act_out","death"] plus
        /// ["mephisto","judged"] gives "bark_act_out_death+mephisto+judged".
        /// </summary>
        static string GenerateLocKey()
        {
            s_LocKeyStringBuilder.Clear();
            
            for (int i = 0; i != s_BaseIds.Count; ++i)
            {
                if (s_LocKeyStringBuilder.Length > 0)
                {
                    s_LocKeyStringBuilder.Append(BASE_ID_SEPARATOR);
                }
                s_LocKeyStringBuilder.Append(s_BaseIds[i]);
            }
            
            for (int i = 0; i != s_OptionalIds.Count; ++i)
            {
                if (s_LocKeyStringBuilder.Length > 0)
                {
                    s_LocKeyStringBuilder.Append(OPTIONAL_ID_SEPARATOR);
                }
                s_LocKeyStringBuilder.Append(s_OptionalIds[i]);
            }

            return s_LocKeyStringBuilder.ToString();
        }
        
        /// <summary>
        /// Each step drops one optional id and retries. When none are left, the base-only key is
        /// returned even if it is missing too.
        /// </summary>
        static string GetMostSpecificLocKeyRecursive()
        {
            string locKey = GenerateLocKey();

            // If found, successful.
            if (Singleton<Localization>.Instance.TryGetString(locKey) != null
                || s_OptionalIds.IsEmpty())
            {
                return locKey;
            }

            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.AFFINITY_TEST_MISSING_BARK))
            {
                PrintMissingStringWarning(locKey);
            }

            s_OptionalIds.Pop();
            return GetMostSpecificLocKeyRecursive();
        }
        
        /// <summary>
        /// Tries the optional list from each starting index in turn, shortening each run until
        /// empty. So a match without the first id, e.g. without the source, is still found.
        /// </summary>
        static string GetMostSpecificLocKeyFromSublists(string[] optionalIds)
        {
            Assert.IsTrue(!optionalIds.IsNullOrEmpty());
            for (var startingIndex = 0; startingIndex < optionalIds.Length; startingIndex++)
            {
                s_OptionalIds.Clear();
                s_OptionalIds.AddRange(optionalIds.Subset(startingIndex, optionalIds.Length));

                while (!s_OptionalIds.IsEmpty())
                {
                    string locKey = GenerateLocKey();

                    // If found, successful.
                    if (Singleton<Localization>.Instance.TryGetString(locKey) != null)
                    {
                        return locKey;
                    }

                    if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.AFFINITY_TEST_MISSING_BARK))
                    {
                        PrintMissingStringWarning(locKey);
                    }

                    s_OptionalIds.Pop();
                }
            }
            // All tries failed, and the optional list is empty here, so this is the base-only key.
            return GenerateLocKey();
        }

        static string GetMostSpecificLocKeyInternal(string[] baseIds, string[] optionalIds, bool iterateSublists)
        {
            ClearStrings();

            s_BaseIds.AddRange(baseIds);
            
            if (iterateSublists)
            {
                return GetMostSpecificLocKeyFromSublists(optionalIds);
            }
            else
            {
                s_OptionalIds.AddRange(optionalIds);
                return GetMostSpecificLocKeyRecursive();
            }
        }

        /// <summary>
        /// Uses an exact base ID, and then tries to find a loc key with an exact match to the optional list, then checking iterations of the array in top-down order minus the front element until there's only the most base.
        /// In other words, ["a", "b", "c", "d"] will check in order: "a+b+c+d" then "a+b+c" then "a+b" then "a" - that returns the first found.
        /// </summary>
        public static string GetLocKey(string prefixId, string triggerId, string class1Id)
        {
            var baseIds = new[] { prefixId, triggerId };
            var optionalIdsList = new List<string>();
            // Empty ids are skipped so keys never get an empty '+' segment.
            if (!string.IsNullOrEmpty(class1Id))
            {
                optionalIdsList.Add(class1Id);
            }
            var optionalIds = optionalIdsList.ToArray();
            return GetMostSpecificLocKeyInternal(baseIds, optionalIds, false);
        }

        /// <summary>
        /// Uses an exact base ID, and then tries to find a loc key with an exact match to the optional list, then checking iterations of the array in top-down order minus the front element until there's only the most base.
        /// In other words, ["a", "b", "c", "d"] will check in order: "a+b+c+d" then "a+b+c" then "a+b" then "a" - that returns the first found.
        /// </summary>
        public static string GetLocKey(string prefixId, string triggerId, string class1Id, string class2Id)
        {
            var baseIds = new[] { prefixId, triggerId };
            var optionalIdsList = new List<string>();
            if (!string.IsNullOrEmpty(class1Id))
            {
                optionalIdsList.Add(class1Id);
            }
            if (!string.IsNullOrEmpty(class2Id))
            {
                optionalIdsList.Add(class2Id);
            }
            var optionalIds = optionalIdsList.ToArray();
            return GetMostSpecificLocKeyInternal(baseIds, optionalIds, false);
        }

        public static string GetLocKey(string baseId, string optionalId)
        {
            string locKey = null;
            // A null optional id returns baseId as is, with no lookup.
            if (optionalId != null)
            {
                var baseIds = new[] {baseId};
                var optionalIds = new[] {optionalId};
                locKey = GetMostSpecificLocKeyInternal(baseIds, optionalIds, false);
            }
            else
            {
                locKey = baseId;
            }

            return locKey;
        }

        /// <summary>
        /// Uses an exact base ID, and then tries to find a loc key with an exact match to the optional list, then checking iterations of the array in top-down order minus the front element until there's only the most base.
        /// In other words, ["a", "b", "c", "d"] will check in order: "a+b+c+d" then "a+b+c" then "a+b" then "a" - that returns the first found.
        /// </summary>
        public static string GetLocKey(string baseId, string[] optionalIds)
        {
            string locKey = null;
            if (optionalIds != null)
            {
                locKey = GetMostSpecificLocKeyInternal(new[] { baseId }, optionalIds, false);
            }
            else
            {
                locKey = baseId;
            }

            return locKey;
        }
        
        public static string GetBarkActOutLocKey(ActOutQueueElement actOutQueueElement)
        {
            var actOutDef = actOutQueueElement.m_SourceActOut.Definition;

            string performerActorDataId = null;
            // When the performer is not in the library, the class id is left out of the key.
            ActorInstance performerActorInstance = SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(actOutQueueElement.m_BarkActorguids.m_PerformerActorGuid);
            if (performerActorInstance != null)
            {
                performerActorDataId = performerActorInstance.ActorDataId;
            }

            return GetBarkActOutLocKey(BARK_ACT_OUT_PREFIX, actOutDef.m_Id, actOutQueueElement.m_SourceActOut.SourceId, performerActorDataId);
        }

        public static string GetBarkAffinityTickTriggerKey(AffinityTickTriggerInstance affinityTickTriggerQueueElement)
        {
            string speakerActorDataId = null;
            ActorInstance speakerActorInstance = SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(affinityTickTriggerQueueElement.BarkingSpeakerActorGuid);
            if (speakerActorInstance != null)
            {
                speakerActorDataId = speakerActorInstance.ActorDataId;
            }

            string otherPartyActorDataId = null;
            ActorInstance otherPartyActorInstance = SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(affinityTickTriggerQueueElement.BarkingTargetActorGuid);
            if (otherPartyActorInstance != null)
            {
                otherPartyActorDataId = otherPartyActorInstance.ActorDataId;
            }
            
            // A missing speaker or target is simply left out of the optional ids.
            return GetLocKey(BARK_AFFINITY_CHANGE_PREFIX, affinityTickTriggerQueueElement.m_Definition.m_Id, speakerActorDataId, otherPartyActorDataId);
        }

        static string GetBarkActOutLocKey(string prefixId, string actOutId, string sourceId = null, string classId = null)
        {
            var baseIds = new[] { prefixId, actOutId };
            var optionalIdsList = new List<string>();
            if (!string.IsNullOrEmpty(sourceId))
            {
                optionalIdsList.Add(sourceId);
            }
            if (!string.IsNullOrEmpty(classId))
            {
                optionalIdsList.Add(classId);
            }
            var optionalIds = optionalIdsList.ToArray();
            // Sublists are iterated, so a class-specific line is found even when no
            // source-specific one exists.
            return GetMostSpecificLocKeyInternal(baseIds, optionalIds, true);
        }

        static void PrintMissingStringWarning(string locKey)
        {
            Debug.LogWarning("Bark string \"" + locKey + "\" not found, trying more generic.");
        }
        
        static void ClearStrings()
        {
            s_BaseIds.Clear();
            s_OptionalIds.Clear();
        }
    }
}

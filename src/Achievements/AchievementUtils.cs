/*
 * Static helpers that gather counts and tags for achievement checks. Actor queries use the
 * singleton actor library: roster guids come from filtering every library actor against the
 * campaign roster, and counts come from looking up each guid and testing a predicate. Inn counts
 * walk every inn definition by index and skip those flagged to be ignored for the visit-all
 * achievement. Relationship helpers read each affinity connection's current relationship tags,
 * either counting matches or building a tag list for one pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Actor;
using Assets.Code.Affinity;
using Assets.Code.Audio;
using Assets.Code.Campaign;
using Assets.Code.Inn;
using Assets.Code.Library;
using Assets.Code.Profile;
using Assets.Code.Utils;

namespace Assets.Code.Achievements
{
    public static class AchievementUtils
    {
        /// <summary>
        /// Built from the two constants below. Const values are fixed at compile time, so declaring
        /// them later is fine. Positive comes before negative.
        /// </summary>
        public static readonly string[] PARTY_RELATIONSHIPS_TAGS =
        {
            PARTY_RELATIONSHIPS_POSITIVE_TAG,
            PARTY_RELATIONSHIPS_NEGATIVE_TAG
        };

        public const string PARTY_RELATIONSHIPS_POSITIVE_TAG = "positive";
        public const string PARTY_RELATIONSHIPS_NEGATIVE_TAG = "negative";
        public const string ROSTER_CONFIRM_MEMORY_TAG = "memory";

        public static bool IsHeroStoryCombat => AudioConditionUtils.IsHeroStoryCombat;

        /// <summary>
        /// Returns null rather than an empty list when there is no campaign or it has no roster, so
        /// callers must check the result before passing it to CountActorsIf.
        /// </summary>
        public static IReadOnlyList<uint> GetRosterActorGuids()
        {
            if (!CampaignBhv.HasInstance())
            {
                return null;
            }

            if (CampaignBhv.Instance.Roster == null)
            {
                return null;
            }

            return SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElementKeys(actorInstance =>
                CampaignBhv.Instance.Roster.GetIsActorInRoster(actorInstance.m_ActorGuid));
        }

        public static bool ActorHasAnyMemoriesPredicate(ActorInstance actor)
        {
            return actor.GetMemoryInventory().GetNumberOfFilledSlots() > 0;
        }

        /// <summary>
        /// Looks up and tests each guid once, so a repeated guid is counted twice. The list must
        /// not be null, because foreach over null throws.
        /// </summary>
        public static int CountActorsIf(IReadOnlyList<uint> actorGuids, Predicate<ActorInstance> predicate)
        {
            var count = 0;
            foreach (var actorGuid in actorGuids)
            {
                var actorInst = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);

                if (predicate.Invoke(actorInst))
                {
                    count++;
                }
            }

            return count;
        }

        private static int CountInnsIf(Predicate<InnDefinition> predicate)
        {
            var count = 0;
            var numberInns = SingletonMonoBehaviour<Library<string, InnDefinition>>.Instance.GetNumberOfLibraryElements();
            for (var index = 0; index < numberInns; index++)
            {
                var innDef = SingletonMonoBehaviour<Library<string, InnDefinition>>.Instance.GetLibraryElementAtIndex(index);
                if (predicate.Invoke(innDef))
                {
                    count++;
                }
            }

            return count;
        }
        
        public static int GetTotalValidInnCount() =>
            CountInnsIf(innDef => !innDef.m_IgnoreVisitAllAchievement);

        /// <summary>
        /// Counts inns that are not ignored and whose id the profile has visited. For example, with
        /// five inns and one ignored, the total is four; visiting three inns including the ignored
        /// one gives two.
        /// </summary>
        public static int GetValidVisitedInnCount(ProfileInstance profileInst) => CountInnsIf(innDef =>
            !innDef.m_IgnoreVisitAllAchievement &&
            profileInst.m_VisitedInns.Contains(innDef.m_Id));

        /// <summary>
        /// Returns an empty list when the current relationship lacks the tag. Otherwise the tag
        /// comes first, followed by the data id of each actor in the connection, such as positive
        /// and then both ids.
        /// </summary>
        public static List<string> GetAffinityConnectionPairTags(AffinityConnection relationshipConnection, string tag)
        {
            var pairTags = new List<string>();
            if (relationshipConnection.GetCurrentRelationship().m_Tags.Contains(tag))
            {
                pairTags.Add(tag);
                foreach (var actorGuid in relationshipConnection.ActorGuids)
                {
                    var actorInst = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
                    pairTags.Add(actorInst.ActorDataId);
                }
            }

            return pairTags;
        }

        public static int GetAffinityConnectionCountWithTag(IReadOnlyList<AffinityConnection> relationshipConnections,
            string tag)
        {
            var count = 0;
            foreach (var relationshipScore in relationshipConnections)
            {
                if (relationshipScore.GetCurrentRelationship().m_Tags.Contains(tag))
                {
                    count++;
                }
            }

            return count;
        }
    }
}

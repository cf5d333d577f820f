/*
 * Evaluates data-defined conditions against the current game state. GetConditionValue routes each
 * condition by its type's calculation category to one helper. That helper reads actors, campaign,
 * run, profile or battle state, or the source definition named in Input, and returns a raw float.
 * GetConditionMetCount turns that float into a met count through the condition's number
 * comparison. IsConditionMet then compares the count with ConditionMetTarget, and IsConditionsMet
 * counts met conditions to answer the all and any queries. Nothing is cached between calls, so
 * results follow whatever state the singleton behaviours hold at call time.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Actor.Queries;
using Assets.Code.Affinity;
using Assets.Code.Campaign;
using Assets.Code.Combat;
using Assets.Code.Combat.Queries;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Map.Generation;
using Assets.Code.Math;
using Assets.Code.Profile;
using Assets.Code.Resist;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Stress;
using Assets.Code.Story;
using Assets.Code.Token;
using Assets.Code.Utils;
using RedExternal;
using UnityEngine;

namespace Assets.Code.Condition
{
    /// <summary>
    /// Stateless. Every public entry point takes condition definitions plus an Input and returns a
    /// fresh result, so callers can evaluate the same definitions again with different Inputs.
    /// </summary>
    public static class ConditionCalculation
    {
        /// <summary>
        /// Evaluation context for condition checks. Actor-category conditions read the performer
        /// and target. Source-category conditions (skill, item, node, resist, roster status,
        /// relationship, overstress) read m_SourceType and m_SourceId, and they yield 0 unless the
        /// source type matches the category. All fields are readonly, so one Input can be reused
        /// across many checks without being changed by them.
        /// </summary>
        public class Input
        {
            /// <summary>
            /// Either actor may be null; the actor helper returns 0 for a null actor, so a missing
            /// performer or target reads as a zero value rather than an error.
            /// </summary>
            public readonly ActorInstance m_PerformerActor;
            public readonly ActorInstance m_TargetActor;

            /// <summary>
            /// Pairs with m_SourceId: the type decides which library or enum GetConditionValue
            /// looks the id up in. An id whose type does not match the condition's category is
            /// ignored.
            /// </summary>
            public readonly SourceType m_SourceType;
            public readonly string m_SourceId;

            /// <summary>
            /// Empty context for conditions that need neither actor nor source; m_SourceId also
            /// stays at its default null. Performer and target actor conditions then evaluate to 0,
            /// because the actor helper returns 0 for a null actor.
            /// </summary>
            public Input()
            {
                this.m_PerformerActor = null;
                this.m_TargetActor = null;
                this.m_SourceType = null;
            }

            /// <summary>
            /// Every other constructor chains here, so this is the single place where the four
            /// fields are assigned.
            /// </summary>
            public Input(ActorInstance performerActor, ActorInstance targetActor, SourceType sourceType, string sourceId)
            {
                this.m_PerformerActor = performerActor;
                this.m_TargetActor = targetActor;
                this.m_SourceType = sourceType;
                this.m_SourceId = sourceId;
            }

            public Input(ActorInstance performer)
                : this(performer, null, null, null)
            {

            }

            public Input(ActorInstance performer, ActorInstance target)
                : this(performer, target, null, null)
            {

            }

            /// <summary>
            /// Looks up both guids in the ActorInstance library once, at construction. The Input
            /// then holds those references instead of looking the guids up again on each condition
            /// check.
            /// </summary>
            public Input(uint performerActorGuid, uint targetActorGuid)
                 : this(Library<uint, ActorInstance>.Instance.GetLibraryElement(performerActorGuid), Library<uint, ActorInstance>.Instance.GetLibraryElement(targetActorGuid), null, null)
            {

            }

            /// <summary>
            /// A null skill leaves both the source type and the id null. Skill-category conditions
            /// then find no skill and evaluate to 0 instead of looking up a missing id.
            /// </summary>
            public Input(ActorInstance performer, ActorInstance target, ActorDataSkill actorDataSkill)
                : this(performer, target, actorDataSkill != null ? SourceType.SKILL : null, actorDataSkill != null ? actorDataSkill.Id : null)
            {

            }

            public Input(uint performerActorGuid, uint targetActorGuid, ActorDataSkill actorDataSkill)
                : this(Library<uint, ActorInstance>.Instance.GetLibraryElement(performerActorGuid), Library<uint, ActorInstance>.Instance.GetLibraryElement(targetActorGuid), actorDataSkill != null ? SourceType.SKILL : null, actorDataSkill != null ? actorDataSkill.Id : null)
            {

            }

            public Input(ActorInstance actorInstance, SourceType sourceType, string sourceId)
                : this(actorInstance, null, sourceType, sourceId)
            {

            }

            public Input(SourceType sourceType, string sourceId)
             : this(null, null, sourceType, sourceId)
            {

            }

            /// <summary>
            /// Builds a short description for the condition debug log written in IsConditionMet.
            /// Actors come out as data id, dash, guid, separated by commas, and the source follows
            /// with no separator. For example, performer A with guid 12 and target B with guid 7
            /// from a skill give 'A-12,B-7from:' followed by the source type name, a dash and the
            /// id. The id part is skipped when the id is null, and the whole source part is skipped
            /// when the type is null.
            /// </summary>
            public string BuildLogString()
            {
                var returnLogString = "";

                // Captures returnLogString. The comma is written only when something already
                // precedes it, so a null performer with a set target starts directly with the
                // target and no leading comma.
                void LogActor(ActorInstance actor)
                {
                    if (actor != null)
                    {
                        if (returnLogString.Length > 0)
                        {
                            returnLogString += ",";
                        }
                        returnLogString += actor.ActorDataId;
                        returnLogString += "-";
                        returnLogString += actor.ActorGuid.ToString();
                    }
                }

                LogActor(this.m_PerformerActor);
                LogActor(this.m_TargetActor);
                if (this.m_SourceType != null)
                {
                    returnLogString += "from:";
                    returnLogString += this.m_SourceType.GetName();
                    if (this.m_SourceId != null)
                    {
                        returnLogString += "-";
                        returnLogString += this.m_SourceId;
                    }
                }

                return returnLogString;
            }

            /// <summary>
            /// Looks the skill up through SourceUtils on every read. GetConditionValue does its own
            /// skill lookup from m_SourceId and does not go through this property.
            /// </summary>
            public ActorDataSkill ActorDataSkill
            {
                get
                {
                    return SourceUtils.GetActorDataSkill(this.m_SourceType, this.m_SourceId);
                }
            }

            public ItemDefinition ItemDefinition
            {
                get
                {
                    return SourceUtils.GetItemDefinition(this.m_SourceType, this.m_SourceId);
                }
            }
        }

        /// <summary>
        /// Reads one number from a single actor for the actor calculation category, and returns 0
        /// for a null actor. Amount types return counts and membership types return 1 or 0. Health,
        /// stress, size and stat types return the raw value, which the condition's number type
        /// compares later. conditionNumber is read only by RANK, and sourceActorGuids only by the
        /// two token types.
        /// </summary>
        static float GetActorValueForConditionType(string conditionId, ConditionType conditionType, string conditionString, float conditionNumber, ActorInstance actor, IReadOnlyList<uint> sourceActorGuids)
        {
            var value = 0f;

            if (actor != null)
            {
                // Counts the actor's tokens that match the id or tag and, when sourceActorGuids is
                // given, were placed by one of those actors. Example: three tokens with the id,
                // two of them from actor guid 5; filter [5] gives 2 and no filter gives 3. An
                // empty filter list matches no token and gives 0.
                if (conditionType == ConditionType.TOKEN_AMOUNT || conditionType == ConditionType.TOKEN_TAG_AMOUNT)
                {
                    value = actor.TokenContainer.GetInstances(delegate (TokenInstance tokenInstance)
                    {
                        var returnBool = true;

                        if (conditionType == ConditionType.TOKEN_AMOUNT)
                        {
                            returnBool &= tokenInstance.Definition.m_Id == conditionString;
                        }
                        else if (conditionType == ConditionType.TOKEN_TAG_AMOUNT)
                        {
                            returnBool &= tokenInstance.Definition.Tags.Contains(conditionString);
                        }

                        if (sourceActorGuids != null)
                        {
                            returnBool &= sourceActorGuids.Contains(tokenInstance.SourceActorGuid);
                        }

                        return returnBool;
                    }).Count;
                }
                else if (conditionType == ConditionType.HEALTH_PERCENT)
                {
                    value = actor.HpPercent;
                }
                else if (conditionType == ConditionType.TAG)
                {
                    // An actor without class data yields 0 here, and its active tags are not read.
                    if (actor.ActorDataClass != null && actor.GetActiveTags().Contains(conditionString))
                    {
                        value = 1f;
                    }
                }
                else if (conditionType == ConditionType.CLASS)
                {
                    if (actor.ActorDataClass != null && actor.ActorDataClass.Id == conditionString)
                    {
                        value = 1f;
                    }
                }
                else if (conditionType == ConditionType.SIZE)
                {
                    // Adds the class size to the starting 0, so an actor without class data counts
                    // as size 0.
                    if (actor.ActorDataClass != null)
                    {
                        value += actor.ActorDataClass.m_Size;
                    }
                }
                else if (conditionType == ConditionType.PATH)
                {
                    if (actor.ActorDataPath != null && actor.ActorDataPath.Id == conditionString)
                    {
                        value = 1f;
                    }
                }
                else if (conditionType == ConditionType.PATH_TAG_AMOUNT)
                {
                    // Yields 1 or 0, not a count: it only checks whether the path's tags contain
                    // the string.
                    if (actor.ActorDataPath != null && actor.ActorDataPath.m_Tags.Contains(conditionString))
                    {
                        value = 1f;
                    }
                }
                else if (conditionType == ConditionType.DOT_TAG_AMOUNT)
                {
                    value = actor.DotContainer.GetNumberOfInstancesWithTag(conditionString);
                }
                else if (conditionType == ConditionType.STRESS)
                {
                    value = actor.GetStress();
                }
                else if (conditionType == ConditionType.STRESS_PERCENT)
                {
                    value = actor.GetStressPercent();
                }
                else if (conditionType == ConditionType.QUIRK)
                {
                    // Actors without a quirk container yield 0 here and in the quirk tag branch
                    // below.
                    if (actor.QuirkContainer != null)
                    {
                        value = actor.QuirkContainer.GetNumberOfInstancesWithId(conditionString);
                    }
                }
                else if (conditionType == ConditionType.QUIRK_TAG_AMOUNT)
                {
                    if (actor.QuirkContainer != null)
                    {
                        value = actor.QuirkContainer.GetNumberOfInstancesWithTag(conditionString);
                    }
                }
                else if (conditionType == ConditionType.BUFF_TAG_AMOUNT)
                {
                    value = actor.BuffContainer.GetNumberOfInstancesWithTag(conditionString);
                }
                else if (conditionType == ConditionType.RANK)
                {
                    // Uses conditionNumber as the rank to check, truncated to int, so 2.7 checks
                    // rank 2. It tests only after confirming a rank is set. Because the number
                    // names the rank here, the later comparison sees only 1 or 0 for this type.
                    if(actor.GetIsRankSet() && actor.GetContainsRank((int)conditionNumber))
                    {
                        value = 1f;
                    }
                }
                else if (conditionType == ConditionType.STATUS)
                {
                    // The string is cast to an ActorStatusType by name before the status lookup.
                    var actorStatusType = CustomEnum<ActorStatusType>.Cast(conditionString);
                    if (actor.GetIsStatusActive(actorStatusType))
                    {
                        value = 1f;
                    }
                }
                else if (conditionType == ConditionType.SKILL_USE_HISTORY_AMOUNT)
                {
                    value = actor.GetSkillUseCount(conditionString);
                }
                else if (conditionType == ConditionType.SKILL_USE_HISTORY_LAST)
                {
                    if (actor.GetWasLastSkillUsed(conditionString))
                    {
                        value = 1f;
                    }
                }
                else if (conditionType == ConditionType.SKILL_RECEIVED_HISTORY_AMOUNT)
                {
                    value = actor.GetSkillReceivedCount(conditionString);
                }
                else if (conditionType == ConditionType.SKILL_RECEIVED_HISTORY_LAST)
                {
                    if (actor.GetWasLastSkillReceived(conditionString))
                    {
                        value = 1f;
                    }
                }
                else if (conditionType == ConditionType.TRINKET_EQUIPPED)
                {
                    // Looks the item id up in the ItemDefinition library, then counts that item in
                    // the actor's trinket inventory. The combat item branch below does the same
                    // against the combat skill inventory.
                    var itemDefinition = Library<string, ItemDefinition>.Instance.GetLibraryElement(conditionString);
                    value = actor.GetTrinketInventory().GetItemQty(itemDefinition);
                }
                else if (conditionType == ConditionType.TRINKET_EQUIPPED_TAG)
                {
                    value = actor.GetTrinketInventory().GetItemTagQty(conditionString);
                }
                else if (conditionType == ConditionType.COMBAT_ITEM_EQUIPPED)
                {
                    var itemDefinition = Library<string, ItemDefinition>.Instance.GetLibraryElement(conditionString);
                    value = actor.GetCombatSkillInventory().GetItemQty(itemDefinition);
                }
                else if (conditionType == ConditionType.COMBAT_ITEM_EQUIPPED_TAG)
                {
                    value = actor.GetCombatSkillInventory().GetItemTagQty(conditionString);
                }
                else if (conditionType == ConditionType.ACTOR_STAT_VALUE)
                {
                    // The string has the form stat+category and is split on '+'. The first piece
                    // names the ActorStatType and, when there is more than one piece, the last
                    // piece is the bonus category; middle pieces are ignored. Example: 'A+B' reads
                    // stat A with category B, while 'A' alone reads stat A with a null category.
                    var actorStatTypeArray = conditionString.Split('+');
                    var actorStatType = CustomEnum<ActorStatType>.Cast(actorStatTypeArray.First());
                    string bonusCategory = null;
                    if (actorStatTypeArray.Length > 1)
                    {
                        bonusCategory = actorStatTypeArray.Last();
                    }

                    value = actor.GetClampedStatValue(actorStatType, bonusCategory);
                }
                else if (conditionType == ConditionType.ACTOR_COUNT_VALUE)
                {
                    value = actor.GetActorCount(conditionString);
                }
                else if (conditionType == ConditionType.FIRST_INITIATIVE)
                {
                    // Queries the turn order on every evaluation and compares guids. It gives 1
                    // only for the actor currently first in that order; LAST_INITIATIVE below does
                    // the same with the last-turn guid.
                    var queryTurnOrder = QueryTurnOrder.Trigger(true);
                    if (actor.ActorGuid == queryTurnOrder.m_CurrentFirstTurnActorGuid)
                    {
                        value = 1f;
                    }
                }
                else if (conditionType == ConditionType.LAST_INITIATIVE)
                {
                    var queryTurnOrder = QueryTurnOrder.Trigger(true);
                    if (actor.ActorGuid == queryTurnOrder.m_CurrentLastTurnActorGuid)
                    {
                        value = 1f;
                    }
                }
                else if (conditionType == ConditionType.IN_RELATIONSHIP || conditionType == ConditionType.IN_RELATIONSHIP_TAG)
                {
                    // Scans every connection that has a relationship. It sets 1 if any connection
                    // that includes this actor has a current relationship matching the id or tag.
                    // The value is never reset inside the loop, so a later non-matching connection
                    // cannot clear it. Several matching connections still give 1, not a count.
                    foreach (var affinityConnection in RunBhv.Instance.AffinityManager.GetConnectionsWithRelationships())
                    {
                        if (affinityConnection.ActorGuids.Contains(actor.ActorGuid))
                        {
                            var foundRelationship = false;
                            var affinityRelationshipDefinition = affinityConnection.GetCurrentRelationship();
                            if (affinityRelationshipDefinition != null)
                            {
                                if (conditionType == ConditionType.IN_RELATIONSHIP)
                                {
                                    foundRelationship = affinityRelationshipDefinition.m_Id == conditionString;
                                }
                                else
                                {
                                    foundRelationship = affinityRelationshipDefinition.m_Tags.Contains(conditionString);
                                }
                            }

                            if (foundRelationship)
                            {
                                value = 1f;
                            }
                        }
                    }
                }
                else if (conditionType == ConditionType.INCOMPLETE_HERO_STORY_CHOICES_AMOUNT)
                {
                    value = StoryUtils.GetNumberOfIncompleteHeroStoryChoices(actor);
                }
                else
                {
                    // Unhandled types log an error and leave the value at 0. That 0 still flows
                    // on: with a bool or parameter number type, it counts as met when
                    // ConditionMetTarget is false.
                    Debug.LogErrorFormat("Condition: Unhandled actor condition type {0}", conditionType.GetName());
                }
            }

            return value;
        }

        /// <summary>
        /// Campaign-wide values. GetConditionValue calls this only after the campaign has started,
        /// so none of these roster or quest reads happen before that.
        /// </summary>
        static float GetCampaignValueForConditionType(ConditionType conditionType, string conditionString)
        {
            var value = 0f;

            if (conditionType == ConditionType.PARTY_CLASS)
            {
                // Counts party actors whose data id equals the string, so two party members with
                // the same data id give 2.
                var actorInstancesInParty = CampaignBhv.Instance.Roster.GetPartyActors();
                foreach (var actorInstance in actorInstancesInParty)
                {
                    if (actorInstance.ActorDataId == conditionString)
                    {
                        value++;
                    }
                }
            }
            else if (conditionType == ConditionType.ROSTER_STATUS_AMOUNT)
            {
                // When the cast yields null, the value stays 0 and the roster is not queried.
                var status = CustomEnum<RosterStatusType>.Cast(conditionString);

                if (status != null)
                {
                    value = (float)CampaignBhv.Instance.Roster.GetStatusCount(status);
                }
            }
            else if (conditionType == ConditionType.QUEST_COMPLETE)
            {
                if (CampaignBhv.Instance.QuestManager.GetIsQuestComplete(conditionString))
                {
                    value = 1f;
                }
            }
            else if (conditionType == ConditionType.QUEST_STEP_COMPLETE)
            {
                if (CampaignBhv.Instance.QuestManager.GetIsQuestStepComplete(conditionString))
                {
                    value = 1f;
                }
            }
            else if (conditionType == ConditionType.QUEST_STEP_CURRENT)
            {
                if (CampaignBhv.Instance.QuestManager.GetIsQuestStepCurrent(conditionString))
                {
                    value = 1f;
                }
            }
            else
            {
                Debug.LogErrorFormat("Condition: Unhandled campaign condition type {0}", conditionType.GetName());
            }

            return value;
        }

        /// <summary>
        /// Run-wide values. GetConditionValue calls this only while a run is started.
        /// conditionIsInverse is read here only by BIOME_TYPICAL_COUNT.
        /// </summary>
        static float GetRunValueForConditionType(ConditionType conditionType, bool conditionIsInverse, string conditionString)
        {
            var value = 0f;

            if (conditionType == ConditionType.RUN_VALUE)
            {
                value = RunBhv.Instance.RunValues.GetValue(CustomEnum<RunValueType>.Cast(conditionString));
            }
            else if (conditionType == ConditionType.RUN_VALUE_PERCENT)
            {
                value = RunBhv.Instance.RunValues.GetPercentage(CustomEnum<RunValueType>.Cast(conditionString));
            }
            else if (conditionType == ConditionType.BOSS)
            {
                if (RunBhv.Instance.RunManager.Boss != null && RunBhv.Instance.RunManager.Boss.m_Id == conditionString)
                {
                    value = 1f;
                }
            }
            else if (conditionType == ConditionType.BIOME)
            {
                // Compares the active biome's string form with the condition string. With no
                // active biome, the CONDITION_TEST_BIOME value from TextBasedEditorPrefs is
                // compared instead, so outside a biome the result depends on that pref.
                string biomeId = null;
                var activeBiome = RunBhv.ActiveBiome;
                if (activeBiome != null)
                {
                    biomeId = activeBiome.ToString();
                }
                else
                {
                    biomeId = TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.CONDITION_TEST_BIOME);
                }

                if (biomeId == conditionString)
                {
                    value = 1f;
                }
            }
            else if (conditionType == ConditionType.BIOME_SUB_TYPE)
            {
                // Has no pref fallback: with no active biome the id stays null, and the comparison
                // gives 0 for any non-null condition string.
                string biomeSubTypeId = null;
                var activeBiome = RunBhv.ActiveBiome;
                if (activeBiome != null)
                {
                    biomeSubTypeId = activeBiome.m_SubType.GetName();
                }

                if (biomeSubTypeId == conditionString)
                {
                    value = 1f;
                }
            }
            else if (conditionType == ConditionType.BIOME_COUNT)
            {
                value = RunBhv.Instance.RunManager.BiomeCount;
            }
            else if (conditionType == ConditionType.BIOME_TYPICAL_COUNT)
            {
                // Inverse turns the count of typical biomes done into the number still to go. With
                // 5 typical biomes in the run and 2 counted, the value is 3.
                if (conditionIsInverse)
                {
                    value = RunBhv.Instance.RunManager.GetRunNumberOfTypicalBiomes() - RunBhv.Instance.RunManager.BiomeTypicalCount;
                }
                else
                {
                    value = RunBhv.Instance.RunManager.BiomeTypicalCount;
                }
            }
            else if (conditionType == ConditionType.ITEM_AMOUNT)
            {
                var itemDefinition = Library<string, ItemDefinition>.Instance.GetLibraryElement(conditionString);
                value = RunBhv.Instance.PlayerInventory.GetItemQty(itemDefinition);
            }
            else if (conditionType == ConditionType.ITEM_TAG_AMOUNT)
            {
                // Counts the quantity of player inventory items whose definition tags contain the
                // string. Items with no definition add nothing.
                value = RunBhv.Instance.PlayerInventory.GetItemQty(itemInstance =>
                {
                    var returnBool = false;

                    if (itemInstance.GetItemDefinition() != null)
                    {
                        returnBool = itemInstance.GetItemDefinition().m_tags.Contains(conditionString);
                    }

                    return returnBool;
                });
            }
            else if (conditionType == ConditionType.ITEM_TOTAL_PERCENT)
            {
                // Fraction of inventory slots in use, computed in float. 3 filled slots out of 12
                // give 0.25, where integer division would give 0.
                value = (float)RunBhv.Instance.PlayerInventory.GetNumberOfFilledSlots() / (float)RunBhv.Instance.PlayerInventory.GetNumberOfTotalSlots();
            }
            else if (conditionType == ConditionType.STAGE_COACH_UPGRADE_EQUIPPED)
            {
                // The stage coach branches add to the starting 0, which is the same as assigning.
                value += RunBhv.Instance.StageCoach.GetStageCoachUpgradeItemQty(conditionString);
            }
            else if (conditionType == ConditionType.STAGE_COACH_UPGRADE_EQUIPPED_TAG)
            {
                value += RunBhv.Instance.StageCoach.GetStageCoachUpgradeItemTagQty(conditionString);
            }
            else if (conditionType == ConditionType.STAGE_COACH_UPGRADE_EQUIPPED_GENERAL_AMOUNT)
            {
                value += RunBhv.Instance.StageCoach.GetStageCoachUpgradesEquippedGeneralAmount();
            }
            else if (conditionType == ConditionType.STAGE_COACH_UPGRADE_EQUIPPED_TROPHY_AMOUNT)
            {
                value += RunBhv.Instance.StageCoach.GetStageCoachUpgradesEquippedTrophyAmount();
            }
            else if (conditionType == ConditionType.STAGE_COACH_UPGRADE_EQUIPPED_PET_AMOUNT)
            {
                value += RunBhv.Instance.StageCoach.GetStageCoachUpgradesEquippedPetAmount();
            }
            else if (conditionType == ConditionType.DOOM_RESET_COUNT)
            {
                value = RunBhv.Instance.RunManager.DoomResetCount;
            }
            else
            {
                Debug.LogErrorFormat("Condition: Unhandled run condition type {0}", conditionType.GetName());
            }

            return value;
        }

        /// <summary>
        /// Values from the current profile. Unlike campaign and run, GetConditionValue calls this
        /// without any started check.
        /// </summary>
        static float GetProfileValueForConditionType(ConditionType conditionType, string conditionString)
        {
            var value = 0f;

            if (conditionType == ConditionType.PROFILE_UNLOCK)
            {
                // When the CONDITION_TEST_UNLOCK editor pref is set, every PROFILE_UNLOCK
                // condition reads as 1 whatever the id.
                if (ProfileBhv.Instance.GetCurrentProfile().GetIsUnlocked(conditionString) || TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.CONDITION_TEST_UNLOCK))
                {
                    value = 1f;
                }
            }
            else if (conditionType == ConditionType.PROFILE_VALUE)
            {
                value = ProfileBhv.Instance.GetCurrentProfile().ProfileValues.GetValue(CustomEnum<ProfileValueType>.Cast(conditionString));
            }
            else if (conditionType == ConditionType.PROFILE_RUN_END_STREAK_VICTORY)
            {
                // true asks for the victory streak; the branch below passes false for the failure
                // streak.
                value = ProfileBhv.Instance.GetCurrentProfile().GetRunEndStreak(true);
            }
            else if (conditionType == ConditionType.PROFILE_RUN_END_STREAK_FAILURE)
            {
                value = ProfileBhv.Instance.GetCurrentProfile().GetRunEndStreak(false);
            }
            else
            {
                Debug.LogErrorFormat("Condition: Unhandled profile condition type {0}", conditionType.GetName());
            }

            return value;
        }

        /// <summary>
        /// Compares against the resist named by the Input's source. GetConditionValue calls this
        /// only with a resist it found, never with null.
        /// </summary>
        static float GetResistValueForConditionType(ConditionType conditionType, string conditionString, ResistDefinition resist)
        {
            var value = 0f;

            if (conditionType == ConditionType.RESIST)
            {
                if (resist.m_Id == conditionString)
                {
                    value = 1f;
                }
            }
            else if (conditionType == ConditionType.RESIST_TAG)
            {
                // RESIST_TAG matches when the string is in any of the resist's buff, dot, token or
                // quirk tag lists.
                if (resist.BuffTags.Contains(conditionString) || resist.DotTags.Contains(conditionString) || resist.TokenTags.Contains(conditionString) || resist.QuirkTags.Contains(conditionString))
                {
                    value = 1f;
                }
            }
            else
            {
                Debug.LogErrorFormat("Condition: Unhandled resist condition type {0}", conditionType.GetName());
            }

            return value;
        }

        /// <summary>
        /// Matches the roster status named by the Input's source by comparing its name with the
        /// condition string.
        /// </summary>
        static float GetRosterValueForConditionType(ConditionType conditionType, string conditionString, RosterStatusType rosterStatusType)
        {
            var value = 0f;

            if (conditionType == ConditionType.ROSTER_STATUS)
            {
                if (rosterStatusType.GetName() == conditionString)
                {
                    value = 1f;
                }
            }
            else
            {
                Debug.LogErrorFormat("Condition: Unhandled roster condition type {0}", conditionType.GetName());
            }

            return value;
        }

        /// <summary>
        /// Matches the relationship named by the Input's source, by id or by tag. The caller passes
        /// it only when the library lookup found it.
        /// </summary>
        static float GetRelationshipValueForConditionType(ConditionType conditionType, string conditionString, AffinityRelationshipDefinition affinityRelationship)
        {
            var value = 0f;

            if (conditionType == ConditionType.RELATIONSHIP)
            {
                if (affinityRelationship.m_Id == conditionString)
                {
                    value = 1f;
                }
            }
            else if (conditionType == ConditionType.RELATIONSHIP_TAG)
            {
                if (affinityRelationship.m_Tags.Contains(conditionString))
                {
                    value = 1f;
                }
            }
            else
            {
                Debug.LogErrorFormat("Condition: Unhandled roster condition type {0}", conditionType.GetName());
            }

            return value;
        }

        /// <summary>
        /// Matches the overstress named by the Input's source, by id or by tag. It is called only
        /// with a definition that was found.
        /// </summary>
        static float GetOverstressValueForConditionType(ConditionType conditionType, string conditionString, OverstressDefinition overstress)
        {
            var value = 0f;

            if (conditionType == ConditionType.OVERSTRESS)
            {
                if (overstress.m_Id == conditionString)
                {
                    value = 1f;
                }
            }
            else if (conditionType == ConditionType.OVERSTRESS_TAG)
            {
                if (overstress.m_Tags.Contains(conditionString))
                {
                    value = 1f;
                }
            }
            else
            {
                Debug.LogErrorFormat("Condition: Unhandled roster condition type {0}", conditionType.GetName());
            }

            return value;
        }

        /// <summary>
        /// Combat values. Every branch checks CombatBhv.HasInstance first, so outside combat each
        /// one returns 0.
        /// </summary>
        static float GetBattleValueForConditionType(ConditionType conditionType, string conditionString)
        {
            var value = 0f;

            if (conditionType == ConditionType.ROUND)
            {
                if (CombatBhv.HasInstance())
                {
                    value = CombatBhv.Instance.CurrentRound;
                }
            }
            else if (conditionType == ConditionType.KILLED_CLASS_AMOUNT)
            {
                if (CombatBhv.HasInstance())
                {
                    // Duplicates count: killed data ids a, a, b with the string a give 2.
                    var killedActorDataIds = CombatBhv.Instance.GetKilledActorDataIds();
                    foreach (var killedActorDataId in killedActorDataIds)
                    {
                        if (killedActorDataId == conditionString)
                        {
                            value++;
                        }
                    }
                }
            }
            else if (conditionType == ConditionType.ARENA_MODIFIER)
            {
                // Gives 1 when the current arena modifier id equals the string; the increment
                // starts from 0.
                if (CombatBhv.HasInstance() && conditionString == CombatBhv.Instance.CurrentArenaModifierId)
                {
                    value++;
                }
            }
            else
            {
                Debug.LogErrorFormat("Condition: Unhandled battle condition type {0}", conditionType.GetName());
            }

            return value;
        }

        /// <summary>
        /// SKILL compares against the skill's ConditionId, not its Id; SKILL_TAG checks the skill's
        /// tags.
        /// </summary>
        static float GetSkillValueForConditionType(ConditionType conditionType, string conditionString, ActorDataSkill skill)
        {
            var value = 0f;

            if (conditionType == ConditionType.SKILL)
            {
                if (skill.ConditionId == conditionString)
                {
                    value = 1f;
                }
            }
            else if (conditionType == ConditionType.SKILL_TAG)
            {
                if (skill.m_Tags.Contains(conditionString))
                {
                    value = 1f;
                }
            }
            else
            {
                Debug.LogErrorFormat("Condition: Unhandled skill condition type {0}", conditionType.GetName());
            }

            return value;
        }

        /// <summary>
        /// Reached only for rest items, because GetConditionValue looks an item up only for
        /// REST_ITEM sources.
        /// </summary>
        static float GetItemValueForConditionType(ConditionType conditionType, string conditionString, ItemDefinition item)
        {
            var value = 0f;

            if (conditionType == ConditionType.ITEM)
            {
                if (item.m_id == conditionString)
                {
                    value = 1f;
                }
            }
            else if (conditionType == ConditionType.ITEM_TAG)
            {
                if (item.m_tags.Contains(conditionString))
                {
                    value = 1f;
                }
            }
            else
            {
                Debug.LogErrorFormat("Condition: Unhandled skill condition type {0}", conditionType.GetName());
            }

            return value;
        }

        /// <summary>
        /// Compares the node type's name, cast from the Input's source id, with the string.
        /// </summary>
        static float GetNodeValueForConditionType(ConditionType conditionType, string conditionString, NodeType nodeType)
        {
            var value = 0f;

            if (conditionType == ConditionType.NODE)
            {
                if (nodeType.GetName() == conditionString)
                {
                    value = 1f;
                }
            }
            else
            {
                Debug.LogErrorFormat("Condition: Unhandled skill condition type {0}", conditionType.GetName());
            }

            return value;
        }

        /// <summary>
        /// Composite type evaluated as the sum of other condition types. ITEM_EQUIPPED_TAG reuses
        /// one override wrapper and switches its type between three GetConditionValue calls. Each
        /// part is therefore routed by its own type's calculation category, with that category's
        /// gating. Example: one tagged trinket, no tagged combat items and two tagged stage coach
        /// upgrades give 3.
        /// </summary>
        static float GetMultipleValueForCondition(IConditionDefinition conditionDefinition, Input input)
        {
            var value = 0f;

            if (conditionDefinition.ConditionType == ConditionType.ITEM_EQUIPPED_TAG)
            {
                var overrideConditionDefinition = new OverrideConditionDefinition(conditionDefinition);

                overrideConditionDefinition.OverrideConditionType(ConditionType.TRINKET_EQUIPPED_TAG);
                value += GetConditionValue(overrideConditionDefinition, input);

                overrideConditionDefinition.OverrideConditionType(ConditionType.COMBAT_ITEM_EQUIPPED_TAG);
                value += GetConditionValue(overrideConditionDefinition, input);

                overrideConditionDefinition.OverrideConditionType(ConditionType.STAGE_COACH_UPGRADE_EQUIPPED_TAG);
                value += GetConditionValue(overrideConditionDefinition, input);
            }
            else
            {
                Debug.LogErrorFormat("Condition: Unhandled skill condition type {0}", conditionDefinition.ConditionType.GetName());
            }

            return value;
        }

        /// <summary>
        /// Requires every condition to be met by asking for as many met conditions as the list
        /// holds. An empty list returns true.
        /// </summary>
        public static bool IsAllConditionsMet(IReadOnlyList<IConditionDefinition> conditionDefinitions, Input input)
        {
            return IsConditionsMet(conditionDefinitions, conditionDefinitions.Count, input);
        }

        /// <summary>
        /// Stops at the first met condition. An empty list also returns true, not false, because
        /// IsConditionsMet treats an empty list as met before counting.
        /// </summary>
        public static bool IsAnyConditionsMet(IReadOnlyList<IConditionDefinition> conditionDefinitions, Input input)
        {
            return IsConditionsMet(conditionDefinitions, 1, input);
        }

        /// <summary>
        /// Appends one ConditionVariableInstance per definition, in list order, each built with the
        /// same Input. The caller's list is not cleared first, so existing entries stay in front.
        /// </summary>
        public static void GenerateConditionVariableInstances(IReadOnlyList<ConditionDefinition> conditionDefinitions, Input input, ref List<ConditionVariableInstance> conditionVariableInstances)
        {
            foreach (var conditionDefinition in conditionDefinitions)
            {
                var conditionVariableInstance = new ConditionVariableInstance(conditionDefinition, input);
                conditionVariableInstances.Add(conditionVariableInstance);
            }
        }

        /// <summary>
        /// Counts numberOfConditionsToMeet down as conditions pass and returns true as soon as it
        /// reaches 0, so later conditions are not evaluated. Example: need 1 of three, the first
        /// fails and the second passes, so it returns true without evaluating the third. A null
        /// entry counts as met, because IsConditionMet returns true for null.
        /// </summary>
        static bool IsConditionsMet(IReadOnlyList<IConditionDefinition> conditionDefinitions, int numberOfConditionsToMeet, Input input)
        {
            var returnBool = true;

            if (conditionDefinitions.Count > 0)
            {
                // A non-empty list starts at false, so failing to reach the required count returns
                // false.
                returnBool = false;

                foreach (var conditionDefinition in conditionDefinitions)
                {
                    if (IsConditionMet(conditionDefinition, input))
                    {
                        numberOfConditionsToMeet -= 1;
                        if (numberOfConditionsToMeet == 0)
                        {
                            returnBool = true;
                            break;
                        }
                    }
                }
            }

            return returnBool;
        }

        /// <summary>
        /// A null definition counts as met. Otherwise the met count is tested against
        /// ConditionMetTarget: a true target needs a count above 0, and a false target needs
        /// exactly 0, which negates the condition.
        /// </summary>
        public static bool IsConditionMet(IConditionDefinition conditionDefinition, Input input)
        {
            var returnBool = false;

            if (conditionDefinition != null)
            {
                var conditionMetCount = GetConditionMetCount(conditionDefinition, input);
                if (conditionDefinition.ConditionMetTarget)
                {
                    returnBool = conditionMetCount > 0;
                }
                else
                {
                    returnBool = conditionMetCount == 0;
                }

                // The message, including BuildLogString, is formatted on every call before
                // RedDebug receives it, whatever the CONDITION_TAG setting.
                RedDebug.Log(TextBasedEditorPrefsBaseType.CONDITION_TAG, string.Format("Condition: {0} met: {1} with input: {2}", conditionDefinition.Id, returnBool, input.BuildLogString()));
            }
            else
            {
                returnBool = true;
            }

            return returnBool;
        }

        /// <summary>
        /// Returns how many times the condition is satisfied. A null definition or ALWAYS gives 1
        /// without any evaluation. Otherwise the result comes from the number comparison, which can
        /// be 0 or, for the MULTIPLE number type, above 1.
        /// </summary>
        public static int GetConditionMetCount(IConditionDefinition conditionDefinition, Input input)
        {
            var value = 0;

            if (conditionDefinition != null && conditionDefinition.ConditionType != ConditionType.ALWAYS)
            {
                var conditionValue = GetConditionValue(conditionDefinition, input);
                value += GetConditionMetCountFromValue(conditionDefinition.ConditionNumberType, conditionValue, conditionDefinition.ConditionNumber);
            }
            else
            {
                value++;
            }

            return value;
        }

        /// <summary>
        /// Routes by the condition type's calculation category to one helper and returns the raw
        /// value before any number comparison. Categories whose state is absent return 0: campaign
        /// before it starts, run when not started, and source categories whose Input source type
        /// does not match.
        /// </summary>
        public static float GetConditionValue(IConditionDefinition conditionDefinition, Input input)
        {
            var value = 0f;

            switch (conditionDefinition.ConditionType.m_ConditionCalculationType)
            {
                case ConditionCalculationType.CAMPAIGN:
                    {
                        if (CampaignBhv.Instance.IsCampaignStarted)
                        {
                            value += GetCampaignValueForConditionType(conditionDefinition.ConditionType, conditionDefinition.ConditionString);
                        }

                        break;
                    }
                case ConditionCalculationType.RUN:
                    {
                        if (RunBhv.Instance.IsRunStarted)
                        {
                            value += GetRunValueForConditionType(conditionDefinition.ConditionType, conditionDefinition.IsInverse, conditionDefinition.ConditionString);
                        }

                        break;
                    }
                case ConditionCalculationType.ACTOR:
                    {
                        // Null means no token source filter. Once SourceConditionActorType is set
                        // the list exists even if it stays empty, and an empty list makes token
                        // counts 0 instead of unfiltered.
                        List<uint> sourceActorActorGuids = null;
                        if (conditionDefinition.SourceConditionActorType != ConditionActorType.NONE)
                        {
                            sourceActorActorGuids = new List<uint>();

                            switch (conditionDefinition.SourceConditionActorType)
                            {
                                case ConditionActorType.PERFORMER:
                                    if (input.m_PerformerActor != null)
                                    {
                                        sourceActorActorGuids.Add(input.m_PerformerActor.ActorGuid);
                                    }
                                    break;
                                case ConditionActorType.TARGET:
                                    // A target-sourced filter falls back to the performer when the
                                    // Input has no target.
                                    var sourceActor = input.m_TargetActor ?? input.m_PerformerActor;
                                    if (sourceActor != null)
                                    {
                                        sourceActorActorGuids.Add(sourceActor.ActorGuid);
                                    }
                                    break;
                                default:
                                    Debug.LogErrorFormat("Condition: Unhandled SourceConditionActorType {0}", conditionDefinition.SourceConditionActorType.ToString());
                                    break;
                            }
                        }
                        // BOTH adds the performer and target values. Each difference type starts
                        // with one actor's value here and subtracts the other's further down. So
                        // PERFORMER_TARGET_DIFFERENCE with performer 3 and target 1 gives 2, and
                        // the reverse type gives -2.
                        if (conditionDefinition.ConditionActorType == ConditionActorType.BOTH || conditionDefinition.ConditionActorType == ConditionActorType.PERFORMER || conditionDefinition.ConditionActorType == ConditionActorType.PERFORMER_TARGET_DIFFERENCE)
                        {
                            value += GetActorValueForConditionType(conditionDefinition.Id, conditionDefinition.ConditionType, conditionDefinition.ConditionString, conditionDefinition.ConditionNumber, input.m_PerformerActor, sourceActorActorGuids);
                        }

                        if (conditionDefinition.ConditionActorType == ConditionActorType.BOTH || conditionDefinition.ConditionActorType == ConditionActorType.TARGET || conditionDefinition.ConditionActorType == ConditionActorType.TARGET_PERFORMER_DIFFERENCE)
                        {
                            value += GetActorValueForConditionType(conditionDefinition.Id, conditionDefinition.ConditionType, conditionDefinition.ConditionString, conditionDefinition.ConditionNumber, input.m_TargetActor, sourceActorActorGuids);
                        }

                        // Sums over a whole side, counting living actors only, each looked up by
                        // guid on every evaluation.
                        if (conditionDefinition.ConditionActorType == ConditionActorType.PARTY || conditionDefinition.ConditionActorType == ConditionActorType.MONSTERS)
                        {
                            IReadOnlyList<uint> actorGuids = null;
                            var teamSize = 0;

                            if (conditionDefinition.ConditionActorType == ConditionActorType.PARTY)
                            {
                                var queryFriendlyTeamActors = QueryFriendlyTeamActors.Trigger();
                                actorGuids = queryFriendlyTeamActors.m_FriendlyActorGuids;
                                teamSize = queryFriendlyTeamActors.m_TeamSize;

                                // When the friendly team query returns no guids, the roster's
                                // PARTY guids are used instead, with a team size of 4.
                                if (ListUtils.IsEmpty(actorGuids))
                                {
                                    actorGuids = CampaignBhv.Instance.Roster.GetActorGuids(RosterStatusType.PARTY);
                                    teamSize = 4;
                                }
                            }
                            else
                            {
                                var queryEnemyTeamActors = QueryEnemyTeamActors.Trigger();
                                actorGuids = queryEnemyTeamActors.m_EnemyActorGuids;
                                teamSize = queryEnemyTeamActors.m_TeamSize;
                            }

                            var conditionValue = 0f;
                            var numberOfSizeBonus = 0;

                            foreach (var actorGuid in actorGuids)
                            {
                                var actorInstance = Library<uint, ActorInstance>.Instance.GetLibraryElement(actorGuid);
                                if (actorInstance != null && actorInstance.IsLiving)
                                {
                                    var iterationConditionValue = GetActorValueForConditionType(conditionDefinition.Id, conditionDefinition.ConditionType, conditionDefinition.ConditionString, conditionDefinition.ConditionNumber, actorInstance, sourceActorActorGuids);

                                    // Actors that take more than one slot and give a non-zero
                                    // value add their extra slots to numberOfSizeBonus, which only
                                    // the inverse below uses.
                                    if (actorInstance.Size > 1)
                                    {
                                        var numberOfSlotForActor = actorInstance.Size - 1;
                                        if (iterationConditionValue > 0f)
                                        {
                                            numberOfSizeBonus += numberOfSlotForActor;
                                        }
                                    }

                                    conditionValue += iterationConditionValue;
                                }
                            }

                            // Inverse gives teamSize minus the extra slots of matching large
                            // actors minus the summed value. Example: team size 4, one size-2
                            // matching actor, one size-1 matching and one size-1 not matching:
                            // value 2, bonus 1, inverse 4 - 1 - 2 = 1. Count-type values above 1
                            // subtract their full amount.
                            if (conditionDefinition.IsInverse)
                            {
                                var invertedValue = 0f;
                                invertedValue += teamSize;
                                invertedValue -= numberOfSizeBonus;
                                invertedValue -= conditionValue;
                                value += invertedValue;
                            }
                            else
                            {
                                value += conditionValue;
                            }
                        }

                        if (conditionDefinition.ConditionActorType == ConditionActorType.PERFORMER_TARGET_DIFFERENCE)
                        {
                            value -= GetActorValueForConditionType(conditionDefinition.Id, conditionDefinition.ConditionType, conditionDefinition.ConditionString, conditionDefinition.ConditionNumber, input.m_TargetActor, sourceActorActorGuids);
                        }

                        if (conditionDefinition.ConditionActorType == ConditionActorType.TARGET_PERFORMER_DIFFERENCE)
                        {
                            value -= GetActorValueForConditionType(conditionDefinition.Id, conditionDefinition.ConditionType, conditionDefinition.ConditionString, conditionDefinition.ConditionNumber, input.m_PerformerActor, sourceActorActorGuids);
                        }

                        // Neighbor types evaluate one adjacent actor: GetNeighborActor(true) gives
                        // the front neighbor and false gives the back one. With no neighbor,
                        // nothing is added.
                        ActorInstance neighborActor = null;
                        if (conditionDefinition.ConditionActorType == ConditionActorType.PERFORMER_NEIGHBOR_FRONT)
                        {
                            neighborActor = input.m_PerformerActor.GetNeighborActor(true);
                        }

                        if (conditionDefinition.ConditionActorType == ConditionActorType.PERFORMER_NEIGHBOR_BACK)
                        {
                            neighborActor = input.m_PerformerActor.GetNeighborActor(false);
                        }

                        if (conditionDefinition.ConditionActorType == ConditionActorType.TARGET_NEIGHBOR_FRONT)
                        {
                            neighborActor = input.m_TargetActor.GetNeighborActor(true);
                        }

                        if (conditionDefinition.ConditionActorType == ConditionActorType.TARGET_NEIGHBOR_BACK)
                        {
                            neighborActor = input.m_TargetActor.GetNeighborActor(false);
                        }

                        if (neighborActor != null)
                        {
                            value += GetActorValueForConditionType(conditionDefinition.Id, conditionDefinition.ConditionType, conditionDefinition.ConditionString, conditionDefinition.ConditionNumber, neighborActor, sourceActorActorGuids);
                        }

                        break;
                    }
                case ConditionCalculationType.SKILL:
                    {
                        ActorDataSkill actorDataSkill = null;
                        // Only skill sources resolve here; the skill is looked up by the source id
                        // in the ActorDataSkill library.
                        if (input.m_SourceType == SourceType.SKILL)
                        {
                            actorDataSkill = Library<string, ActorDataSkill>.Instance.GetLibraryElement(input.m_SourceId);
                        }

                        if (actorDataSkill != null)
                        {
                            value += GetSkillValueForConditionType(conditionDefinition.ConditionType, conditionDefinition.ConditionString, actorDataSkill);
                        }

                        break;
                    }
                case ConditionCalculationType.ITEM:
                    {
                        ItemDefinition itemDefinition = null;
                        // Only REST_ITEM sources resolve an item; any other source type leaves the
                        // value at 0.
                        if (input.m_SourceType == SourceType.REST_ITEM)
                        {
                            itemDefinition = Library<string, ItemDefinition>.Instance.GetLibraryElement(input.m_SourceId);
                        }

                        if (itemDefinition != null)
                        {
                            value += GetItemValueForConditionType(conditionDefinition.ConditionType, conditionDefinition.ConditionString, itemDefinition);
                        }

                        break;
                    }
                case ConditionCalculationType.NODE:
                    {
                        NodeType nodeType = null;
                        if (input.m_SourceType == SourceType.NODE)
                        {
                            // Node sources carry the node type name as their id, which is cast to
                            // NodeType.
                            nodeType = CustomEnum<NodeType>.Cast(input.m_SourceId);
                        }

                        if (nodeType != null)
                        {
                            value += GetNodeValueForConditionType(conditionDefinition.ConditionType, conditionDefinition.ConditionString, nodeType);
                        }

                        break;
                    }
                case ConditionCalculationType.BATTLE:
                    {
                        // No gating here; the battle helper checks for a combat instance itself.
                        value += GetBattleValueForConditionType(conditionDefinition.ConditionType, conditionDefinition.ConditionString);

                        break;
                    }
                case ConditionCalculationType.PROFILE:
                    {
                        value += GetProfileValueForConditionType(conditionDefinition.ConditionType, conditionDefinition.ConditionString);

                        break;
                    }
                case ConditionCalculationType.RESIST:
                    {
                        ResistDefinition resist = null;

                        if (input.m_SourceType == SourceType.RESIST)
                        {
                            resist = Library<string, ResistDefinition>.Instance.GetLibraryElement(input.m_SourceId);
                        }

                        if (resist != null)
                        {
                            value += GetResistValueForConditionType(conditionDefinition.ConditionType, conditionDefinition.ConditionString, resist);
                        }

                        break;
                    }
                case ConditionCalculationType.ROSTER_STATUS:
                    {
                        RosterStatusType rosterStatusType = null;

                        // Roster sources carry the status name as their id, which is cast to
                        // RosterStatusType.
                        if (input.m_SourceType == SourceType.ROSTER)
                        {
                            rosterStatusType = CustomEnum<RosterStatusType>.Cast(input.m_SourceId);
                        }

                        if (rosterStatusType != null)
                        {
                            value += GetRosterValueForConditionType(conditionDefinition.ConditionType, conditionDefinition.ConditionString, rosterStatusType);
                        }

                        break;
                    }
                case ConditionCalculationType.RELATIONSHIP:
                    {
                        AffinityRelationshipDefinition Relationship = null;

                        if (input.m_SourceType == SourceType.RELATIONSHIP)
                        {
                            Relationship = Library<string, AffinityRelationshipDefinition>.Instance.GetLibraryElement(input.m_SourceId);
                        }

                        if (Relationship != null)
                        {
                            value += GetRelationshipValueForConditionType(conditionDefinition.ConditionType, conditionDefinition.ConditionString, Relationship);
                        }

                        break;
                    }
                case ConditionCalculationType.OVERSTRESS:
                    {
                        OverstressDefinition Overstress = null;

                        if (input.m_SourceType == SourceType.OVERSTRESS)
                        {
                            Overstress = Library<string, OverstressDefinition>.Instance.GetLibraryElement(input.m_SourceId);
                        }

                        if (Overstress != null)
                        {
                            value += GetOverstressValueForConditionType(conditionDefinition.ConditionType, conditionDefinition.ConditionString, Overstress);
                        }

                        break;
                    }
                case ConditionCalculationType.MULTIPLE:
                    {
                        // Recurses through GetConditionValue once for each part of the composite.
                        value += GetMultipleValueForCondition(conditionDefinition, input);
                        break;
                    }
                default:
                    {
                        // Unknown categories log an error and return 0.
                        Debug.LogErrorFormat("Condition: Unhandled ConditionCalculationType {0}", conditionDefinition.ConditionType.m_ConditionCalculationType.ToString());
                        break;
                    }
            }

            return value;
        }

        /// <summary>
        /// Turns a raw value into a met count. PARAMETER and BOOL give 1 for any positive value.
        /// The other types check equality with MathUtils.IsEqual first, and equality settles the
        /// result at once, before any strict comparison.
        /// </summary>
        static int GetConditionMetCountFromValue(ConditionNumberType conditionNumberType, float value, float conditionNumber)
        {
            var returnInt = 0;

            if (conditionNumberType == ConditionNumberType.PARAMETER || conditionNumberType == ConditionNumberType.BOOL)
            {
                if (value > 0f)
                {
                    returnInt = 1;
                }
            }
            else
            {
                if (MathUtils.IsEqual(value, conditionNumber))
                {
                    // On equality, EQUAL, the or-equal types and MULTIPLE give 1, while LESS_THAN
                    // and GREATER_THAN give 0.
                    switch (conditionNumberType)
                    {
                        case ConditionNumberType.EQUAL:
                        case ConditionNumberType.LESS_THAN_OR_EQUAL:
                        case ConditionNumberType.GREATER_THAN_OR_EQUAL:
                        case ConditionNumberType.MULTIPLE:
                            returnInt = 1;
                            break;
                    }

                    return returnInt;
                }

                // Strict comparisons for values that are not equal. EQUAL has no case here, so an
                // unequal value gives 0.
                switch (conditionNumberType)
                {
                    case ConditionNumberType.LESS_THAN:
                    case ConditionNumberType.LESS_THAN_OR_EQUAL:
                        if (value < conditionNumber)
                        {
                            returnInt = 1;
                        }
                        break;
                    case ConditionNumberType.GREATER_THAN:
                    case ConditionNumberType.GREATER_THAN_OR_EQUAL:
                        if (value > conditionNumber)
                        {
                            returnInt = 1;
                        }
                        break;
                    case ConditionNumberType.MULTIPLE:
                        // MULTIPLE counts whole multiples: value 7 with number 3 gives 2, value 2
                        // gives 0, and a number of 0 or below gives 0 without dividing.
                        if (conditionNumber > 0f)
                        {
                            returnInt = (int)Mathf.Floor(value / conditionNumber);
                        }
                        break;
                }
            }

            return returnInt;
        }
    }
}

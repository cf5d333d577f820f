/*
 * Keeps one affinity connection for each pair of roster actors who qualify, and turns combat and
 * game events into changes on those connections. It builds connections from the roster and removes
 * them when an actor dies or stops qualifying. Overstress shifts leaning. Entering the inn
 * archives relationships, and embarking recalculates them. During skills it collects candidate
 * tick triggers from effects, heals, moves, follow-ups and revenge, then filters them by chance
 * and picks one. InitPreLoad hooks the event handlers before save data is applied, InitPostLoad
 * fills in missing pairs afterwards, and Destroy unhooks the handlers.
 */
using Assets.Code.ActOut;
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Actor.Queries;
using Assets.Code.Affinity.Events;
using Assets.Code.Campaign;
using Assets.Code.Campaign.Events;
using Assets.Code.Condition;
using Assets.Code.Data;
using Assets.Code.Effect;
using static Assets.Code.Effect.AppliedEffects;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Math.Randomizer;
using Assets.Code.Rules;
using Assets.Code.Run;
using Assets.Code.Skill;
using static Assets.Code.Skill.SkillCalculation;
using Assets.Code.Source;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using RedExternal;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Assets.Code.Events.EventManager;
using static Assets.Code.Utils.TextBasedEditorPrefs;
using static Assets.Code.Utils.Serialization.SaveUtils;

namespace Assets.Code.Affinity
{
    /// <summary>
    /// Save and load go through per-field JSON helpers, so adding or renaming a field changes the
    /// shape of the saved data. The cached trigger list opts out with an attribute.
    /// </summary>
    public class AffinityManager : IRunSaveFileTarget
    {
       /// <summary>
       /// Each entry links two actor guids. RefreshRosterConections builds them from index pairs
       /// i&lt;j and skips pairs that are already connected, so a pair has at most one connection.
       /// Lookups ignore the order of the two guids. Entries must be destroyed before they are
       /// dropped, and RemoveAllConnections does both steps.
       /// </summary>
       List<AffinityConnection> m_Connections;

        /// <summary>
        /// Base tick trigger definitions summed from the run data. They are left out of the save,
        /// so after a load this is null until GetCachedBaseAffinityTickTriggers fills it on first
        /// use or on the next game mode entry.
        /// </summary>
        [DontSerializeToJson]
        IReadOnlyList<AffinityTickTriggerDefinition> m_CachedBaseAffinityTickTriggers;

        public AffinityManager()
        {
            m_Connections = new List<AffinityConnection>();
        }

        /// <summary>
        /// Called before save data is applied. It only hooks up event handlers; connections come
        /// from LoadFromJson and InitPostLoad.
        /// </summary>
        public void InitPreLoad()
        {
            AddEventListeners();
        }

        /// <summary>
        /// After a load, creates a connection with the normal (non-reserve) start leaning for every
        /// valid roster pair missing from the save. It also destroys saved connections whose actors
        /// no longer qualify.
        /// </summary>
        public void InitPostLoad()
        {
            RefreshRosterConections(false);
        }

        /// <summary>
        /// Destroys every connection and unhooks the handlers. The list itself is not cleared, so
        /// its entries remain as destroyed objects.
        /// </summary>
        public void Destroy()
        {
            foreach (AffinityConnection connection in m_Connections)
            {
                connection.Destroy();
            }

            RemoveEventListeners();
        }

        /// <summary>
        /// Debug setup driven by text-based editor prefs, run when a test party is built. For each
        /// connection it first may assign a test relationship, then may set the leaning according
        /// to whichever leaning pref is on first.
        /// </summary>
        public void SetEditorPrefs()
        {
            // Guids of actors whose connection already received a test relationship in this pass.
            // A later connection that shares either actor skips the relationship step. Example:
            // for connections (A,B), (A,C), (B,C) in that order, only (A,B) is rebuilt, because
            // the other two contain A or B.
            List<uint> rebuiltActorGuids = new();

            // Flips after each connection in all-combinations mode, so leanings alternate max,
            // min, max and so on, starting with max for the first connection.
            bool isInvertRoll = false;
            // Counts every connection visited, whichever branch runs, so in hero-relationships
            // mode the nth listed id goes to the nth connection in m_Connections.
            int relationshipIndex = 0;
            foreach (AffinityConnection connection in m_Connections)
            {
                if (GetBool(TextBasedEditorPrefsBaseType.AFFINITY_TEST_RELATIONSHIP_START)
                    && !rebuiltActorGuids.ContainsAny(connection.ActorGuids))
                {
                    AffinityRelationshipDefinition testAffinityRelationship = null;

                    if (testAffinityRelationship == null)
                    {
                        testAffinityRelationship = SingletonMonoBehaviour<Library<string, AffinityRelationshipDefinition>>.Instance.GetLibraryElement(GetString(TextBasedEditorPrefsBaseType.AFFINITY_TEST_RELATIONSHIP));
                    }

                    // Set Act Out
                    if (GetBool(TextBasedEditorPrefsBaseType.AFFINITY_TEST_ACT_OUT))
                    {
                        string testActOutId = GetString(TextBasedEditorPrefsBaseType.AFFINITY_TEST_ACT_OUT);

                        // With a relationship already chosen, the act out id is only checked and a
                        // mismatch is logged; the relationship is still applied. Without one, a
                        // random library relationship is chosen with weight m_Chance if its act
                        // outs include the id and weight zero otherwise, so only matching
                        // relationships can come up. A null result is reported.
                        if (testAffinityRelationship != null)
                        {
                            bool isTestActOutFound = false;
                            // Stops at the first act out whose definition id equals the pref
                            // string.
                            foreach (SourceDefinition<ActOutDefinition> sourceActOut in testAffinityRelationship.ActorDataActOut.SourceActOuts)
                            {
                                if (testActOutId == sourceActOut.Definition.m_Id)
                                {
                                    isTestActOutFound = true;
                                    break;
                                }
                            }

                            if (!isTestActOutFound)
                            {
                                Debug.LogErrorFormat("Affinity: Test Relationship: {0} doesnt have Test Act Out: {1}", testAffinityRelationship.m_Id, testActOutId);
                            }
                        }
                        else
                        {
                            // We dont have a test relationship set but we do have a test act out id
                            testAffinityRelationship = SingletonMonoBehaviour<Library<string, AffinityRelationshipDefinition>>.Instance.GetLibraryElementRandom((affinityRelationship) =>
                            {
                                float chance = 0f;

                                if (affinityRelationship.ActorDataActOut != null)
                                {
                                    foreach (SourceDefinition<ActOutDefinition> sourceActOut in affinityRelationship.ActorDataActOut.SourceActOuts)
                                    {
                                        if (testActOutId == sourceActOut.Definition.m_Id)
                                        {
                                            chance = affinityRelationship.m_Chance;
                                            break;
                                        }
                                    }
                                }


                                return chance;
                            }, RandomIdentifier.AFFINITY);

                            if(testAffinityRelationship == null)
                            {
                                Debug.LogErrorFormat("Affinity: Cant select relationship for act out {0}", testActOutId);
                            }
                        }
                    }

                    if (GetBool(TextBasedEditorPrefsBaseType.AFFINITY_TEST_SKILL_MODIFIER))
                    {
                        string testSkillModifierId = GetString(TextBasedEditorPrefsBaseType.AFFINITY_TEST_SKILL_MODIFIER);

                        // Same scheme for a skill modifier id. A chosen relationship is only
                        // checked. Otherwise a relationship is weighted by m_Chance when one of
                        // the loops in the selector finds the id, and by zero when none does.
                        if (testAffinityRelationship != null)
                        {
                            bool isTestSkillModifierFound = false;
                            foreach (SkillModifierDefinition skillModifier in testAffinityRelationship.SkillModifiers)
                            {
                                if(testSkillModifierId == skillModifier.m_Id)
                                {
                                    isTestSkillModifierFound = true;
                                    break;
                                }
                            }

                            if(!isTestSkillModifierFound)
                            {
                                Debug.LogErrorFormat("Affinity: Test Relationship: {0} doesnt have Test Skill Modifier: {1}", testAffinityRelationship.m_Id, testSkillModifierId);
                            }
                        }
                        else
                        {
                            // We dont have a test relationship set but we do have a test skill modifier id
                            testAffinityRelationship = SingletonMonoBehaviour<Library<string, AffinityRelationshipDefinition>>.Instance.GetLibraryElementRandom((affinityRelationship) =>
                            {
                                float chance = 0f;

                                foreach (SkillModifierDefinition skillModifier in affinityRelationship.SkillModifiers)
                                {
                                    if (testSkillModifierId == skillModifier.m_Id)
                                    {
                                        chance = affinityRelationship.m_Chance;
                                        break;
                                    }
                                }

                                if (affinityRelationship.ActorDataActOut != null)
                                {
                                    foreach (SourceDefinition<ActOutDefinition> sourceActOut in affinityRelationship.ActorDataActOut.SourceActOuts)
                                    {
                                        if (testSkillModifierId == sourceActOut.Definition.m_Id)
                                        {
                                            chance = affinityRelationship.m_Chance;
                                            break;
                                        }
                                    }
                                }

                                return chance;
                            }, RandomIdentifier.AFFINITY);

                            if (testAffinityRelationship == null)
                            {
                                Debug.LogErrorFormat("Affinity: Cant select relationship for skill modifier {0}", testSkillModifierId);
                            }
                        }
                    }

                    // Fallback when no pref picked a relationship: any library relationship at
                    // random. This means the test relationship flag on its own assigns random
                    // relationships.
                    if (testAffinityRelationship == null)
                    {
                        testAffinityRelationship = SingletonMonoBehaviour<Library<string, AffinityRelationshipDefinition>>.Instance.GetLibraryElementRandom();
                    }

                    if (testAffinityRelationship != null)
                    {
                        // Runs the calculated, pending and applied steps back to back, so the
                        // relationship takes effect at once. CalculateRelationship, by contrast,
                        // only sets the calculated one.
                        connection.SetCalculatedRelationship(testAffinityRelationship);
                        connection.SetCalculatedRelationshipToPending();
                        connection.ApplyPendingRelationship();
                    }

                    rebuiltActorGuids.AddRange(connection.ActorGuids);
                }

                // Set Leaning
                if (GetBool(TextBasedEditorPrefsBaseType.AFFINITY_TEST_LEANING))
                {
                    // A fixed leaning change read from prefs. This branch takes precedence over
                    // the other leaning modes below.
                    connection.ChangeLeaning(GetInt(TextBasedEditorPrefsBaseType.AFFINITY_TEST_LEANING), null, SourceType.DEBUG);
                }
                else if (GetBool(TextBasedEditorPrefsBaseType.AFFINITY_TEST))
                {
                    // min and max are the offsets from the current leaning to its bounds, so the
                    // random change lands the leaning between GetLeaningMin and GetLeaningMax.
                    // Example: with bounds -10..10 and leaning 3, the offsets are -13 and 7.
                    int min = connection.GetLeaningMin() - connection.GetLeaning();
                    int max = connection.GetLeaningMax() - connection.GetLeaning();
                    connection.ChangeLeaning(RandomContainer.Range(RandomIdentifier.AFFINITY, min, max), null, SourceType.DEBUG);
                }
                else if (GetBool(TextBasedEditorPrefsBaseType.AFFINITY_TEST_RELATIONSHIP_ALL_COMBINATIONS))
                {
                    int newLeaning = isInvertRoll ? connection.GetLeaningMin() : connection.GetLeaningMax();
                    connection.ChangeLeaning(newLeaning, null, SourceType.DEBUG);
                    isInvertRoll = !isInvertRoll;
                }
                else if (GetBool(TextBasedEditorPrefsBaseType.AFFINITY_TEST_HERO_RELATIONSHIPS))
                {
                    string[] heroRelationships = GetStrings(TextBasedEditorPrefsBaseType.AFFINITY_TEST_HERO_RELATIONSHIPS);
                    // Connections past the end of the listed ids are left unchanged, and an id
                    // missing from the library is skipped without a log.
                    if (relationshipIndex < heroRelationships.Length)
                    {
                        string heroRelationship = heroRelationships[relationshipIndex];
                        AffinityRelationshipDefinition testAffinityRelationship = SingletonMonoBehaviour<Library<string, AffinityRelationshipDefinition>>.Instance.GetLibraryElement(heroRelationship);

                        if (testAffinityRelationship != null)
                        {
                            connection.SetCalculatedRelationship(testAffinityRelationship);
                            connection.SetCalculatedRelationshipToPending();
                            connection.ApplyPendingRelationship();
                        }
                    }
                }

                relationshipIndex++;
            }
        }

        private void AddEventListeners()
        {
            // Every handler added here has a matching RemoveListener in RemoveEventListeners, so
            // the two lists must change together.
            AddListener<EventRosterEntryStatusChanged>(HandleEventRosterEntryStatusChanged, false);

            AddListener<EventActorDeath>(HandleEventActorDeath, false);
            AddListener<EventActorOverstress>(HandleEventActorOverstress, false);
            AddListener<EventTestPartyBuilt>(HandleEventTestPartyBuilt, false);

            AddListener<EventAffinityRelationshipApplied>(HandleEventAffinityRelationshipApplied, false);
        }

        private void RemoveEventListeners()
        {
            RemoveListener<EventRosterEntryStatusChanged>(HandleEventRosterEntryStatusChanged);

            RemoveListener<EventActorDeath>(HandleEventActorDeath);
            RemoveListener<EventActorOverstress>(HandleEventActorOverstress);
            RemoveListener<EventTestPartyBuilt>(HandleEventTestPartyBuilt);

            RemoveListener<EventAffinityRelationshipApplied>(HandleEventAffinityRelationshipApplied);
        }

        private void HandleEventActorDeath(EventActorDeath actorDeathEvent)
        {
            // Every connection that includes the dead actor is destroyed and dropped, whether
            // active or not.
            RemoveAllConnectionsWithActor(actorDeathEvent.m_DyingActorGuid);
        }

        private void HandleEventActorOverstress(EventActorOverstress actorOverstressEvent)
        {
            foreach (AffinityConnection connection in m_Connections)
            {
                // Only the overstressed actor's active connections take the overstress
                // definition's leaning change, with that actor recorded as the source.
                if (connection.IsActive && connection.ActorGuids.Contains(actorOverstressEvent.m_ActorGuid))
                {
                    connection.ChangeLeaning(actorOverstressEvent.m_OverstressDefinition.m_LeaningChange, actorOverstressEvent.m_ActorGuid, SourceType.OVERSTRESS);
                }
            }
        }

        private void HandleEventTestPartyBuilt(EventTestPartyBuilt testPartyBuiltEvent)
        {
            SetEditorPrefs();
        }

        private void HandleEventAffinityRelationshipApplied(EventAffinityRelationshipApplied affinityRelationshipApplied)
        {
            // Events raised from LoadFromJson carry m_IsLoad true, so restoring a save does not
            // write one straight away. Any other relationship application saves the current game
            // mode.
            if (!affinityRelationshipApplied.m_IsLoad)
            {
                SaveCurrentGameMode(null);
            }
        }

        private void HandleEventRosterEntryStatusChanged(EventRosterEntryStatusChanged rosterEntryStatusChangedEvent)
        {
            // Refreshes only when affinity validity differs between the old and new status; null
            // statuses are ignored. If the old status is RESERVE, every connection created in this
            // refresh starts at m_LeaningStartReserve.
            if (rosterEntryStatusChangedEvent.m_FromRosterStatus != null
                && rosterEntryStatusChangedEvent.m_ToRosterStatus != null
                && rosterEntryStatusChangedEvent.m_FromRosterStatus.m_IsAffinityValid != rosterEntryStatusChangedEvent.m_ToRosterStatus.m_IsAffinityValid)
            {
                bool isFromReserve = rosterEntryStatusChangedEvent.m_FromRosterStatus == RosterStatusType.RESERVE;
                RefreshRosterConections(isFromReserve);
            }
        }

        public JToken SaveToJson()
        {
            return this.PerFieldToJson();
        }

        /// <summary>
        /// Announces each restored relationship with isLoad true, so listeners see it while
        /// HandleEventAffinityRelationshipApplied skips saving.
        /// </summary>
        public void LoadFromJson(JObject data)
        {
            this.PerFieldApplyTo(data);

            foreach (AffinityConnection affinityConnection in m_Connections)
            {
                if (affinityConnection.GetHasRelationship())
                {
                    EventAffinityRelationshipApplied.Trigger(affinityConnection.ActorGuids, affinityConnection.GetCurrentRelationship().m_Id, true);
                }
            }
        }

        /// <summary>
        /// Only fresh entries (isLoad false) change relationships, so loading into a mode keeps the
        /// saved state. The trigger cache is refreshed on every entry, whatever the mode.
        /// </summary>
        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            // apply or clear changes due to affinity uptime
            if (enteringGameMode == GameModeType.INN)
            {
                if (!isLoad)
                {
                    // Entering the inn moves each current relationship into the previous slot and
                    // clears the current one. CalculateRelationship later reads that previous
                    // value and keeps it if its tag is rolled again.
                    foreach (AffinityConnection affinityConnection in m_Connections)
                    {
                        affinityConnection.SetPreviousRelationship();
                        affinityConnection.ResetCurrentRelationship();
                    }
                }
            }
            else if (enteringGameMode == GameModeType.EMBARK)
            {
                if (!isLoad)
                {
                    // Counts the active connections handled so far, in list order, for the embark
                    // test cap.
                    int activeCount = 0;
                    foreach (AffinityConnection affinityConnection in m_Connections)
                    {
                        if (affinityConnection.IsActive)
                        {
                            AffinityRelationshipDefinition testAffinityRelationship = null;

                            // The pref is read for each connection. An unknown id logs an error
                            // and leaves the test relationship null, which falls through to the
                            // normal calculation or, under the cap, to a random pick.
                            string testRelationshipId = GetString(TextBasedEditorPrefsBaseType.AFFINITY_TEST_RELATIONSHIP);
                            if (testRelationshipId.Length > 0)
                            {
                                testAffinityRelationship = SingletonMonoBehaviour<Library<string, AffinityRelationshipDefinition>>.Instance.GetLibraryElement(testRelationshipId);

                                if (testAffinityRelationship == null)
                                {
                                    Debug.LogErrorFormat("Affinity: Text based editor prefs battle_test_affinity_relationship has invalid relationship id [{0}]", testRelationshipId);
                                }
                            }

                            // When positive, the first N active connections get the test
                            // relationship (or a random library one if none is set) and the rest
                            // are not calculated at all. Example: with N = 2 and three active
                            // connections, the first two get it and the third is skipped. Zero or
                            // less leaves every active connection on the normal path.
                            int testRelationshipEmbarkAmount = GetInt(TextBasedEditorPrefsBaseType.AFFINITY_TEST_RELATIONSHIP_EMBARK_AMOUNT);
                            bool isCalculateRelationship = true;
                            if (testRelationshipEmbarkAmount > 0)
                            {
                                if (activeCount < testRelationshipEmbarkAmount)
                                {
                                    if (testAffinityRelationship == null)
                                    {
                                        testAffinityRelationship = SingletonMonoBehaviour<Library<string, AffinityRelationshipDefinition>>.Instance.GetLibraryElementRandom();
                                    }
                                }
                                else
                                {
                                    testAffinityRelationship = null;
                                    isCalculateRelationship = false;
                                }
                            }

                            if (isCalculateRelationship)
                            {
                                CalculateRelationship(
                                affinityConnection: affinityConnection,
                                testAffinityRelationship: testAffinityRelationship);
                            }

                            activeCount++;
                        }
                    }
                }
            }

            // Forces a reread so the base tick triggers match the run data at this mode entry.
            GetCachedBaseAffinityTickTriggers(true);
        }

        /// <summary>
        /// Creates a connection for every unordered pair of affinity-valid roster actors whose
        /// classes allow relationships, then drops connections with an actor that no longer
        /// qualifies. Example: four valid actors give index pairs (0,1), (0,2), (0,3), (1,2),
        /// (1,3), (2,3), so six pairs. Existing pairs keep their leaning; only new ones get
        /// leaningStart.
        /// </summary>
        private void RefreshRosterConections(bool isFromReserve)
        {
            IReadOnlyList<uint> affinityValidActorGuids = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids((rosterStatusType) =>
                {
                    return rosterStatusType.m_IsAffinityValid;
                });

            int leaningStart = isFromReserve ? RulesManager.GetRules<AffinityRules>().m_LeaningStartReserve : RulesManager.GetRules<AffinityRules>().m_LeaningStart;
            int numAffinityValidActorGuids = affinityValidActorGuids.Count;

            for (int actorGuidAIndex = 0; actorGuidAIndex < numAffinityValidActorGuids; ++actorGuidAIndex)
            {
                for (int actorGuidBIndex = actorGuidAIndex + 1; actorGuidBIndex < numAffinityValidActorGuids; ++actorGuidBIndex)
                {
                    uint actorGuidA = affinityValidActorGuids[actorGuidAIndex];
                    uint actorGuidB = affinityValidActorGuids[actorGuidBIndex];

                    if (CanActorHaveRelationship(actorGuidA) && CanActorHaveRelationship(actorGuidB) && GetConnection(actorGuidA, actorGuidB) == null)
                    {
                        AffinityConnection connection = new AffinityConnection(new List<uint>() { actorGuidA, actorGuidB }, leaningStart);

                        m_Connections.Add(connection);
                    }
                }
            }

            // A connection stays only when both its guids are in the current valid list. Removed
            // connections are destroyed first.
            RemoveAllConnections((connection) => !affinityValidActorGuids.ContainsAll(connection.ActorGuids));
        }

        /// <summary>
        /// The order of the guids does not matter: (A,B) and (B,A) return the same connection.
        /// Returns null when none exists.
        /// </summary>
        public AffinityConnection GetConnection(uint performerActorGuid, uint targetActorGuid)
        {
            return GetConnection(new List<uint>() { performerActorGuid, targetActorGuid });
        }

        /// <summary>
        /// Linear scan that returns the first connection whose guids include all the given ones, or
        /// null.
        /// </summary>
        private AffinityConnection GetConnection(List<uint> actorGuids)
        {
            AffinityConnection affinityConnection = null;
            foreach (AffinityConnection connection in m_Connections)
            {
                if (connection.ActorGuids.ContainsAll(actorGuids))
                {
                    affinityConnection = connection;
                    break;
                }
            }

            return affinityConnection;
        }

        public int GetNumberOfConnections()
        {
            return m_Connections.Count;
        }

        /// <summary>
        /// Returns null past the end of the list. Only the upper bound is checked, so callers must
        /// not pass a negative index.
        /// </summary>
        public AffinityConnection GetConnectionAtIndex(int index)
        {
            AffinityConnection rosterConnection = null;
            if (index < m_Connections.Count)
            {
                rosterConnection = m_Connections[index];
            }

            return rosterConnection;
        }

        /// <summary>
        /// False when the actor is not in the library or has no class data. Otherwise the class
        /// flag decides.
        /// </summary>
        private bool CanActorHaveRelationship(uint actorGuid)
        {
            bool canActorHaveRelationship = false;

            ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
            if (actorInstance != null && actorInstance.ActorDataClass != null)
            {
                canActorHaveRelationship = actorInstance.ActorDataClass.m_IsRelationshipValid;
            }

            return canActorHaveRelationship;
        }

        private void RemoveAllConnectionsWithActor(uint actorGuid)
        {
            RemoveAllConnections((connection) => connection.ActorGuids.Contains(actorGuid));
        }

        /// <summary>
        /// The predicate runs twice per connection, once to decide destruction and once in
        /// RemoveAll, so it must give the same answer both times.
        /// </summary>
        private void RemoveAllConnections(System.Predicate<AffinityConnection> removePredicate)
        {
            foreach (AffinityConnection connection in m_Connections)
            {
                if(removePredicate(connection))
                {
                    connection.Destroy();
                }
            }

            m_Connections.RemoveAll(removePredicate);
        }

        /// <summary>
        /// The set removes duplicates, so an actor in several connections appears once. The list
        /// order follows the set and carries no meaning.
        /// </summary>
        public List<uint> GetConnectionActorGuids(bool isOnlyActiveConnections)
        {
            HashSet<uint> result = new HashSet<uint>();

            foreach (AffinityConnection connection in m_Connections)
            {
                bool isAddConnection = true;
                if (isOnlyActiveConnections)
                {
                    isAddConnection = connection.IsActive;
                }

                if (isAddConnection)
                {
                    result.AddRange(connection.ActorGuids);
                }
            }

            return result.ToList();
        }

        /// <summary>
        /// Looks at all connections, active or not.
        /// </summary>
        public bool GetIsConnectionActor(uint actorGuid)
        {
            bool isActorGuidUsed = false;
            foreach (AffinityConnection connection in m_Connections)
            {
                if (connection.ActorGuids.Contains(actorGuid))
                {
                    isActorGuidUsed = true;
                    break;
                }
            }
            return isActorGuidUsed;
        }

        /// <summary>
        /// Builds a new list on each call and filters on the current relationship only.
        /// </summary>
        public IReadOnlyList<AffinityConnection> GetConnectionsWithRelationships()
        {
            List<AffinityConnection> connections = new List<AffinityConnection>();

            foreach (AffinityConnection connection in m_Connections)
            {
                if (connection.GetHasCurrentRelationship())
                {
                    connections.Add(connection);
                }
            }

            return connections;
        }

        /// <summary>
        /// Keeps the source order and returns an empty list when nothing matches.
        /// </summary>
        public static IReadOnlyList<AffinityTickTriggerDefinition> GetAffinityTickTriggersByType(
            IReadOnlyList<AffinityTickTriggerDefinition> sourceAffinityTickTriggers,
            AffinityTickTriggerType type)
        {
            List<AffinityTickTriggerDefinition> outAffinityTickTriggers = new List<AffinityTickTriggerDefinition>();
            foreach (AffinityTickTriggerDefinition affinityTickTrigger in sourceAffinityTickTriggers)
            {
                if (affinityTickTrigger.m_Type == type)
                {
                    outAffinityTickTriggers.Add(affinityTickTrigger);
                }
            }

            return outAffinityTickTriggers;
        }

        /// <summary>
        /// Fetches on first use or when forced. Otherwise the last fetched list is reused even if
        /// the run data changed since.
        /// </summary>
        private IReadOnlyList<AffinityTickTriggerDefinition> GetCachedBaseAffinityTickTriggers(bool forceRefresh)
        {
            if(m_CachedBaseAffinityTickTriggers == null || forceRefresh)
            {
                m_CachedBaseAffinityTickTriggers = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.RunData.GetDataContainerSum<DataAffinityTickTriggers>().AffinityTickTriggers;
            }

            return m_CachedBaseAffinityTickTriggers;
        }

        /// <summary>
        /// A skill with its own tick trigger data replaces the base list entirely; it does not add
        /// to it.
        /// </summary>
        public IReadOnlyList<AffinityTickTriggerDefinition> GetSkillAffinityTickTriggers(SkillResult skillResult)
        {
            IReadOnlyList<AffinityTickTriggerDefinition> skillAffinityTickTriggers = null;

            ActorDataSkill actorDataSkill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(skillResult.m_SkillId);
            if (actorDataSkill != null && actorDataSkill.DataAffinityTickTriggers != null)
            {
                skillAffinityTickTriggers = actorDataSkill.DataAffinityTickTriggers.AffinityTickTriggers;
            }

            // skill does not override tick triggers so use global defaults
            if (skillAffinityTickTriggers == null)
            {
                skillAffinityTickTriggers = GetCachedBaseAffinityTickTriggers(false);
            }

            return skillAffinityTickTriggers;
        }

        /// <summary>
        /// Drops every rolled trigger in which a killed actor is performer or target, so a dead
        /// actor cannot take part in the tick.
        /// </summary>
        public void RemoveKilledActors(SkillResult skillResult, List<AffinityTickTriggerInstance> outRolledTickTriggers)
        {
            IReadOnlyList<uint> killedActorGuids = skillResult.GetKilledActorGuids();
            foreach (uint killedActorGuid in killedActorGuids)
            {
                RemoveTickTriggersWithActorGuid(outRolledTickTriggers, killedActorGuid);
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when the skill is unknown or not flagged for tick
        /// triggers, so callers must check for null. A result passes when
        /// GetIsAffinityValidActorResult holds and, if the target's class data is found, that class
        /// allows tick triggers.
        /// </summary>
        public List<ActorResult> GetAffinityTickTriggerValidActorResults(SkillResult skillResult)
        {
            List<ActorResult> affinityValidActorResults = null;

            bool isSkillValid = false;
            ActorDataSkill actorDataSkill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(skillResult.m_SkillId);
            if (actorDataSkill != null)
            {
                isSkillValid = actorDataSkill.IsAffinityTickTriggerValid;
            }

            if (isSkillValid)
            {
                affinityValidActorResults = new List<ActorResult>();

                foreach (ActorResult actorResult in skillResult.ActorResults)
                {
                    bool isValid = GetIsAffinityValidActorResult(actorResult);

                    ActorInstance targetActorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorResult.m_TargetActorGuid);
                    if (targetActorInstance != null && targetActorInstance.ActorDataClass != null)
                    {
                        isValid &= targetActorInstance.ActorDataClass.m_IsTickTriggerValid;
                    }

                    if (isValid)
                    {
                        affinityValidActorResults.Add(actorResult);
                    }
                }
            }

            return affinityValidActorResults;
        }

        /// <summary>
        /// Bitwise AND of 0/1 flags, true only for a TARGET result that does not target the
        /// performer itself. Example: a TARGET result that is self-targeting gives 1 &amp; 0 = 0,
        /// so false.
        /// </summary>
        public bool GetIsAffinityValidActorResult(ActorResult actorResult)
        {
            return ((actorResult.m_Type == ResultType.TARGET ? 1 : 0)
                & ((!actorResult.IsSelfTargeting ? 1 : 0)
                )) != 0;
        }

        /// <summary>
        /// Observers are the active-connection actors minus every performer, target and guarding
        /// actor in any of the results. Anyone involved in one result therefore never observes
        /// another result of the same skill.
        /// </summary>
        public void RollTickTriggers(
            IReadOnlyList<AffinityTickTriggerDefinition> skillAffinityTickTriggers,
            IReadOnlyList<ActorResult> affinityValidActorResults,
            List<AffinityTickTriggerInstance> outRolledTickTriggers)
        {
            List<uint> connectionActorGuids = new List<uint>(GetConnectionActorGuids(true));
            foreach(ActorResult affinityValidActorResult in affinityValidActorResults)
            {
                connectionActorGuids.Remove(affinityValidActorResult.m_PerformerActorGuid);
                connectionActorGuids.Remove(affinityValidActorResult.m_TargetActorGuid);
                connectionActorGuids.Remove(affinityValidActorResult.m_GuardingActorGuid);
            }

            foreach (ActorResult affinityValidActorResult in affinityValidActorResults)
            {
                RollTickTriggers(
                    affinityValidActorResult: affinityValidActorResult,
                    observingActorGuids: connectionActorGuids,
                    affinityTickTriggers: skillAffinityTickTriggers,
                    outRolledTickTriggers: outRolledTickTriggers);
            }
        }

        /// <summary>
        /// Uses only SKILL triggers whose friendliness matches the skill. Each matching attribute
        /// rolls once per target, so one trigger may be rolled several times; the single-trigger
        /// overload skips instances already in the output.
        /// </summary>
        public void RollTickTriggers(
            IReadOnlyList<AffinityTickTriggerDefinition> skillAffinityTickTriggers,
            uint performerActorGuid,
            IReadOnlyList<uint> targetActorGuids,
            ActorDataSkill actorDataSkill,
            List<AffinityTickTriggerInstance> outRolledTickTriggers)
        {
            if(actorDataSkill != null)
            {
                List<uint> connectionActorGuids = new List<uint>(GetConnectionActorGuids(true));
                connectionActorGuids.Remove(performerActorGuid);
                connectionActorGuids.RemoveMultiple(targetActorGuids);

                foreach (AffinityTickTriggerDefinition affinityTickTrigger in skillAffinityTickTriggers)
                {
                    if (affinityTickTrigger.m_Type == AffinityTickTriggerType.SKILL
                        && affinityTickTrigger.m_SkillIsFriendly == actorDataSkill.m_IsFriendly)
                    {
                        foreach (SkillAttributeType skillAttributeType in affinityTickTrigger.m_SkillAttributes)
                        {
                            if (actorDataSkill.HasSkillAttributeTags(skillAttributeType, affinityTickTrigger.m_SkillAttributeTags))
                            {
                                foreach (uint targetActorGuid in targetActorGuids)
                                {
                                    RollTickTriggers(
                                        participatingPerformerActorGuid: performerActorGuid,
                                        participatingTargetActorGuid: targetActorGuid,
                                        observingActorGuids: connectionActorGuids,
                                        affinityTickTrigger: affinityTickTrigger,
                                        outRolledTickTriggers: outRolledTickTriggers);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares the team order before the move, by index from the team query, with the
        /// precomputed order after it, so the post-move list must be at least as long. Example:
        /// before [A,B,C], after [B,A,C], performer A. Slot 0 now holds B, so (A,B) rolls; slot 1
        /// holds the performer; slot 2 is unchanged.
        /// </summary>
        public void RollTickTriggers(
            IReadOnlyList<AffinityTickTriggerDefinition> skillAffinityTickTriggers,
            uint performerActorGuid,
            int performerTeamIndex,
            IReadOnlyList<uint> preCalculatedPostPerformerMoveActorGuids,
            List<AffinityTickTriggerInstance> outRolledTickTriggers)
        {
            if (preCalculatedPostPerformerMoveActorGuids != null)
            {
                QueryTeamActors queryTeamActors = QueryTeamActors.Trigger(performerTeamIndex, true);

                for (int actorGuidIndex = 0, numActors = queryTeamActors.m_TeamActorGuids.Count; actorGuidIndex < numActors; actorGuidIndex++)
                {
                    uint preMoveActorGuid = queryTeamActors.m_TeamActorGuids[actorGuidIndex];
                    uint postMoveActorGuid = preCalculatedPostPerformerMoveActorGuids[actorGuidIndex];

                    if (preMoveActorGuid != postMoveActorGuid && preMoveActorGuid != performerActorGuid)
                    {
                        // No observers are passed, so only PARTICIPATING triggers can be queued
                        // here. Observer roles log an error in the single-trigger overload.
                        RollTickTriggers(
                            participatingPerformerActorGuid: performerActorGuid,
                            participatingTargetActorGuid: preMoveActorGuid,
                            observingActorGuids: null,
                            affinityTickTriggers: skillAffinityTickTriggers,
                            affinityTickTriggerType: AffinityTickTriggerType.PERFORMER_MOVED,
                            outRolledTickTriggers: outRolledTickTriggers);
                    }
                }
            }
        }

        /// <summary>
        /// For each result, checks the earlier skill histories for follow-up or revenge patterns
        /// against that result's performer and target.
        /// </summary>
        public void RollTickTriggers(
            IReadOnlyList<AffinityTickTriggerDefinition> affinityTickTriggers,
            IReadOnlyList<ActorResult> affinityValidActorResults,
            IReadOnlyList<AffinitySkillHistory> lastSkillAffinitySkillHistories,
            List<AffinityTickTriggerInstance> outRolledTickTriggers)
        {
            foreach (ActorResult actorResult in affinityValidActorResults)
            {
                RollTickTriggers(
                    affinityTickTriggers: affinityTickTriggers,
                    performerActorGuid: actorResult.m_PerformerActorGuid,
                    performerTeamIndex: actorResult.m_PerformerTeamIndex,
                    targetActorGuid: actorResult.m_TargetActorGuid,
                    targetTeamIndex: actorResult.m_TargetTeamIndex,
                    lastSkillAffinitySkillHistories: lastSkillAffinitySkillHistories,
                    outRolledTickTriggers: outRolledTickTriggers);
            }
        }

        private void RollTickTriggers(
            IReadOnlyList<AffinityTickTriggerDefinition> affinityTickTriggers,
            uint performerActorGuid,
            int performerTeamIndex,
            uint targetActorGuid,
            int targetTeamIndex,
            IReadOnlyList<AffinitySkillHistory> lastSkillAffinitySkillHistories,
            List<AffinityTickTriggerInstance> outRolledTickTriggers)
        {
            // A history matches only when the current performer is not that history's performer
            // and the current action crosses teams. Follow-up example: X hit enemy E, then Y hits
            // E, giving FOLLOW_UP between Y and X. Revenge example: E hit X, then Y hits E, giving
            // REVENGE between Y and X.
            foreach (AffinitySkillHistory lastSkillAffinitySkillHistory in lastSkillAffinitySkillHistories)
            {
                AffinityTickTriggerType triggerTickType = null;

                // A new list is fetched for each history entry, and the observer list below is a
                // copy, so removals never carry over between entries.
                List<uint> connectionActorGuids = GetConnectionActorGuids(true);

                uint existingTargetActorGuid = 0u;

                if (performerActorGuid != lastSkillAffinitySkillHistory.m_PerformerActorGuid
                    && performerTeamIndex != targetTeamIndex)
                {
                    if (targetActorGuid == lastSkillAffinitySkillHistory.m_TargetActorGuid)
                    {
                        triggerTickType = AffinityTickTriggerType.FOLLOW_UP;
                        existingTargetActorGuid = lastSkillAffinitySkillHistory.m_PerformerActorGuid;
                    }
                    else if (targetActorGuid == lastSkillAffinitySkillHistory.m_PerformerActorGuid)
                    {
                        triggerTickType = AffinityTickTriggerType.REVENGE;
                        existingTargetActorGuid = lastSkillAffinitySkillHistory.m_TargetActorGuid;
                    }
                }

                // A null type means neither pattern matched. The partner from the earlier skill
                // must also belong to an active connection.
                if (triggerTickType != null
                    && connectionActorGuids.Contains(existingTargetActorGuid))
                {
                    foreach (AffinityTickTriggerDefinition affinityTickTrigger in affinityTickTriggers)
                    {
                        if (affinityTickTrigger.m_Type == triggerTickType)
                        {
                            bool isValid = true;

                            // Crit triggers need the earlier skill to have been a crit. Each
                            // listed attribute must be found on at least one effect the earlier
                            // skill applied; with no attributes, only the crit check remains.
                            if (affinityTickTrigger.m_SkillIsCrit)
                            {
                                isValid &= lastSkillAffinitySkillHistory.m_IsCrit;
                            }

                            foreach (SkillAttributeType skillAttributeType in affinityTickTrigger.m_SkillAttributes)
                            {
                                bool isValidAppliedEffects = false;

                                foreach (SourceDefinition<EffectDefinition> sourceEffect in lastSkillAffinitySkillHistory.AppliedSourceEffects)
                                {
                                    if (sourceEffect.Definition.HasSkillAttributeTags(skillAttributeType, affinityTickTrigger.m_SkillAttributeTags))
                                    {
                                        isValidAppliedEffects = true;
                                        break;
                                    }
                                }

                                isValid &= isValidAppliedEffects;
                            }

                            if (isValid)
                            {
                                uint participatingPerformerActorGuid = performerActorGuid;
                                // Observers are the active-connection actors other than the two
                                // participants.
                                List<uint> observingActorGuids = new List<uint>(connectionActorGuids);
                                observingActorGuids.Remove(participatingPerformerActorGuid);
                                observingActorGuids.Remove(existingTargetActorGuid);
                                RollTickTriggers(
                                    participatingPerformerActorGuid: participatingPerformerActorGuid,
                                    participatingTargetActorGuid: existingTargetActorGuid,
                                    observingActorGuids: observingActorGuids,
                                    affinityTickTrigger: affinityTickTrigger,
                                    outRolledTickTriggers: outRolledTickTriggers);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A heal always rolls HEALTH_HEAL triggers. After that, every trigger whose friendliness
        /// matches the result, of any type, is rolled once for each applied effect instance and
        /// attribute whose tags match.
        /// </summary>
        private void RollTickTriggers(
            ActorResult affinityValidActorResult,
            List<uint> observingActorGuids,
            IReadOnlyList<AffinityTickTriggerDefinition> affinityTickTriggers,
            List<AffinityTickTriggerInstance> outRolledTickTriggers)
        {
            if (GetBool(TextBasedEditorPrefsBaseType.AFFINITY_DISABLE))
            {
                return;
            }

            if (affinityValidActorResult.IsHealthHeal)
            {
                RollTickTriggers(
                    participatingPerformerActorGuid: affinityValidActorResult.m_PerformerActorGuid,
                    participatingTargetActorGuid: affinityValidActorResult.m_TargetActorGuid,
                    observingActorGuids: observingActorGuids,
                    affinityTickTriggers: affinityTickTriggers,
                    affinityTickTriggerType: AffinityTickTriggerType.HEALTH_HEAL,
                    outRolledTickTriggers: outRolledTickTriggers);
            }

            foreach (AffinityTickTriggerDefinition affinityTickTrigger in affinityTickTriggers)
            {
                if (affinityTickTrigger.m_SkillIsFriendly == affinityValidActorResult.IsFriendly)
                {
                    foreach (Output<SourceDefinition<EffectDefinition>> effectOutput in affinityValidActorResult.m_AppliedEffectsOutputContainer.Outputs)
                    {
                        foreach (EffectInstance effectInstance in effectOutput.EffectInstancesToApply)
                        {
                            foreach (SkillAttributeType skillAttributeType in affinityTickTrigger.m_SkillAttributes)
                            {
                                // for every skill attribute this tick trigger looks for
                                if (effectInstance.EffectDefinition.HasSkillAttributeTags(skillAttributeType, affinityTickTrigger.m_SkillAttributeTags))
                                {
                                    RollTickTriggers(
                                        participatingPerformerActorGuid: affinityValidActorResult.m_PerformerActorGuid,
                                        participatingTargetActorGuid: affinityValidActorResult.m_TargetActorGuid,
                                        observingActorGuids: observingActorGuids,
                                        affinityTickTrigger: affinityTickTrigger,
                                        outRolledTickTriggers: outRolledTickTriggers);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each active connection, a coin flip on the AFFINITY stream decides which of the two
        /// actors is the performer, so directional triggers can go either way. Observers are null,
        /// so only PARTICIPATING triggers can queue.
        /// </summary>
        public void RollTickTriggers(AffinityTickTriggerType affinityTickTriggerType, List<AffinityTickTriggerInstance> outRolledAffinityTickTriggerInstances)
        {
            if (GetBool(TextBasedEditorPrefsBaseType.AFFINITY_DISABLE))
            {
                return;
            }

            IReadOnlyList<AffinityTickTriggerDefinition> affinityTickTriggers = GetCachedBaseAffinityTickTriggers(false);

            foreach (AffinityConnection connection in m_Connections)
            {
                if (connection.IsActive)
                {
                    bool isInverted = RandomContainer.GetBoolValue(RandomIdentifier.AFFINITY);
                    // Indexes ActorGuids at 0 and 1, which relies on each connection holding two
                    // guids, as RefreshRosterConections builds them.
                    uint performerActorGuid = isInverted ? connection.ActorGuids[0] : connection.ActorGuids[1];
                    uint targetActorGuid = isInverted ? connection.ActorGuids[1] : connection.ActorGuids[0];

                    RollTickTriggers(
                        participatingPerformerActorGuid: performerActorGuid,
                        participatingTargetActorGuid: targetActorGuid,
                        observingActorGuids: null,
                        affinityTickTriggers: affinityTickTriggers,
                        affinityTickTriggerType: affinityTickTriggerType,
                        outRolledTickTriggers: outRolledAffinityTickTriggerInstances);
                }
            }
        }

        /// <summary>
        /// Narrows the given definitions to one type, then rolls each one through the
        /// single-trigger overload.
        /// </summary>
        private void RollTickTriggers(
            uint participatingPerformerActorGuid,
            uint participatingTargetActorGuid,
            List<uint> observingActorGuids,
            IReadOnlyList<AffinityTickTriggerDefinition> affinityTickTriggers,
            AffinityTickTriggerType affinityTickTriggerType,
            List<AffinityTickTriggerInstance> outRolledTickTriggers)
        {
            if (GetBool(TextBasedEditorPrefsBaseType.AFFINITY_DISABLE))
            {
                return;
            }

            // Find all tick triggers of the specified type
            foreach (AffinityTickTriggerDefinition affinityTickTrigger in GetAffinityTickTriggersByType(
                sourceAffinityTickTriggers: affinityTickTriggers,
                type: affinityTickTriggerType))
            {
                RollTickTriggers(
                    participatingPerformerActorGuid: participatingPerformerActorGuid,
                    participatingTargetActorGuid: participatingTargetActorGuid,
                    observingActorGuids: observingActorGuids,
                    affinityTickTrigger: affinityTickTrigger,
                    outRolledTickTriggers: outRolledTickTriggers);
            }
        }

        /// <summary>
        /// Turns one trigger into performer-to-target pairs by its role. It then queues an instance
        /// for each pair that has a connection, can still move leaning in the trigger's direction,
        /// meets the conditions and passes the test id filter.
        /// </summary>
        private void RollTickTriggers(
            uint participatingPerformerActorGuid,
            uint participatingTargetActorGuid,
            List<uint> observingActorGuids,
            AffinityTickTriggerDefinition affinityTickTrigger,
            List<AffinityTickTriggerInstance> outRolledTickTriggers)
        {
            if (GetBool(TextBasedEditorPrefsBaseType.AFFINITY_DISABLE))
            {
                return;
            }

            List<uint> performerActorGuids = new List<uint>();
            List<uint> targetActorGuids = new List<uint>();

            // Who are the Performers, and Who are the Observers
            switch (affinityTickTrigger.m_RoleType)
            {
                case AffinityTickTriggerRoleType.PARTICIPATING:
                    {
                        // A target guid of zero means there is no target, and an action on oneself
                        // is not a participating pair.
                        if (participatingTargetActorGuid != 0u
                            && participatingPerformerActorGuid != participatingTargetActorGuid)
                        {
                            performerActorGuids.Add(participatingPerformerActorGuid);
                            targetActorGuids.Add(participatingTargetActorGuid);
                        }
                    }
                    break;
                case AffinityTickTriggerRoleType.PARTICIPATING_SELF:
                    {
                        // targeting self
                        if (observingActorGuids != null)
                        {
                            // Each observer becomes a performer toward the actor who targeted
                            // itself. The observer list is iterated but never changed.
                            if (participatingPerformerActorGuid == participatingTargetActorGuid)
                            {
                                if (observingActorGuids.Count > 0)
                                {
                                    performerActorGuids = observingActorGuids;
                                    targetActorGuids.Add(participatingPerformerActorGuid);
                                }
                                else
                                {
                                    RedDebug.Log(TextBasedEditorPrefsBaseType.AFFINITY_TAG, $"Affinity Tick: Not Rolling: [{participatingPerformerActorGuid},{participatingTargetActorGuid}] {affinityTickTrigger.m_Id} because there are no observing actors");
                                }
                            }
                        }
                        else
                        {
                            Debug.LogError("Affinity: Cant queue PARTICIPATING_SELF tick trigger with null observingActorGuids");
                        }
                    }
                    break;
                case AffinityTickTriggerRoleType.OBSERVING_PERFORMER:
                case AffinityTickTriggerRoleType.OBSERVING_TARGET:
                    {
                        if (observingActorGuids != null)
                        {
                            if (observingActorGuids.Count > 0)
                            {
                                // Example: OBSERVING_TARGET with performer P, target T and
                                // observers [O1,O2] gives pairs (O1,T) and (O2,T).
                                // OBSERVING_PERFORMER gives (O1,P) and (O2,P).
                                performerActorGuids = observingActorGuids;
                                targetActorGuids.Add(affinityTickTrigger.m_RoleType == AffinityTickTriggerRoleType.OBSERVING_PERFORMER ? participatingPerformerActorGuid : participatingTargetActorGuid);
                            }
                            else
                            {
                                RedDebug.Log(TextBasedEditorPrefsBaseType.AFFINITY_TAG, $"Affinity Tick: Not Queing: [{participatingPerformerActorGuid},{participatingTargetActorGuid}] {affinityTickTrigger.m_Id} because there are no observing actors");
                            }
                        }
                        else
                        {
                            Debug.LogError("Affinity: Cant queue OBSERVING tick trigger with null observingActorGuids");
                        }
                    }
                    break;
            }

            foreach (uint performerActorGuid in performerActorGuids)
            {
                foreach (uint targetActorGuid in targetActorGuids)
                {
                    // Pairs with no connection are skipped, including any whose actors were not
                    // paired by RefreshRosterConections.
                    AffinityConnection connection = GetConnection(performerActorGuid, targetActorGuid);
                    if (connection != null)
                    {
                        bool isValid = true;

                        // can change leaning
                        if (isValid)
                        {
                            // Skips the trigger when the connection cannot move leaning in the
                            // trigger's positive or negative direction.
                            isValid &= connection.GetCanChangeLeaning(affinityTickTrigger.IsPositive);
                            if (!isValid)
                            {
                                RedDebug.Log(TextBasedEditorPrefsBaseType.AFFINITY_TAG, $"Affinity Tick: Not Rolling because it wont change leaning: {affinityTickTrigger.m_Id}");
                            }
                        }

                        // valid conditions
                        if (isValid)
                        {
                            ConditionCalculation.Input input = new ConditionCalculation.Input(
                               performerActorGuid,
                               targetActorGuid);

                            // The test tick trigger pref bypasses both condition checks.
                            if (!GetBool(TextBasedEditorPrefsBaseType.AFFINITY_TEST_TICK_TRIGGER))
                            {
                                isValid &= ConditionCalculation.IsAnyConditionsMet(affinityTickTrigger.AnyConditions, input);
                                isValid &= ConditionCalculation.IsAllConditionsMet(affinityTickTrigger.AllConditions, input);
                            }

                            if (!isValid)
                            {
                                RedDebug.Log(TextBasedEditorPrefsBaseType.AFFINITY_TAG, $"Affinity Tick: Not Rolling because of conditions: {affinityTickTrigger.m_Id}");
                            }
                        }

                        // editor prefs hammering tick trigger drops
                        if (isValid)
                        {
                            string testTickTriggerId = GetString(TextBasedEditorPrefsBaseType.AFFINITY_TEST_TICK_TRIGGER);
                            // With a test id set, only that trigger passes. A matching trigger
                            // with zero chance still queues, but logs an error.
                            if (testTickTriggerId.Length > 0)
                            {
                                isValid &= affinityTickTrigger.m_Id == testTickTriggerId;

                                if (isValid && !MathUtils.IsAboveZero(affinityTickTrigger.m_Chance))
                                {
                                    Debug.LogErrorFormat("AFfinityTickTrigger: Test affinity tick trigger {0} is being tested but it has 0 chance, is this cut? or wip?", testTickTriggerId);
                                }
                            }
                        }

                        // Add Tick Trigger
                        if (isValid)
                        {
                            AffinityTickTriggerInstance tickTriggerInstance = new AffinityTickTriggerInstance(
                                connection: connection,
                                definition: affinityTickTrigger,
                                performerActorGuid: performerActorGuid,
                                targetActorGuid: targetActorGuid);

                            // List.Contains uses the instance's Equals, so when several paths
                            // reach the same trigger and pair, the instance is added once as far
                            // as that equality allows.
                            if (outRolledTickTriggers.Contains(tickTriggerInstance))
                            {
                                RedDebug.Log(TextBasedEditorPrefsBaseType.AFFINITY_TAG, $"Affinity Tick: Not Rolling because its a duplicate: {tickTriggerInstance.m_Id}");
                            }
                            else
                            {
                                outRolledTickTriggers.Add(tickTriggerInstance);

                                RedDebug.Log(TextBasedEditorPrefsBaseType.AFFINITY_TAG, $"Affinity Tick: Rolling: {tickTriggerInstance.m_Id}");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Logs only when at least one instance was removed.
        /// </summary>
        private void RemoveTickTriggersWithActorGuid(List<AffinityTickTriggerInstance> rolledtickTriggers, uint actorGuidToRemove)
        {
            if (rolledtickTriggers.RemoveAll((tickTriggerInstance) =>
            {
                bool isRemove = false;

                if (tickTriggerInstance.m_PerformerActorGuid == actorGuidToRemove || tickTriggerInstance.m_TargetActorGuid == actorGuidToRemove)
                {
                    isRemove = true;
                }

                return isRemove;
            }) > 0)
            {
                RedDebug.Log(TextBasedEditorPrefsBaseType.AFFINITY_TAG, $"Affinity Tick: Removing rolled tick triggers with actor: [{actorGuidToRemove}]");
            }
        }

        /// <summary>
        /// Mutates the list. Unless a test pref is on, each instance must pass a chance check to
        /// stay. One survivor is then drawn on the AFFINITY stream. Returns null when nothing
        /// remains.
        /// </summary>
        public AffinityTickTriggerInstance ProcessTickTriggers(List<AffinityTickTriggerInstance> rolledTickTriggers)
        {
            AffinityTickTriggerInstance rolledTickTrigger = null;
            if (rolledTickTriggers.Count > 0)
            {
                // Either test pref keeps every rolled trigger, so the draw is made from all
                // candidates.
                bool isIgnoreRolledTickTriggers = GetBool(TextBasedEditorPrefsBaseType.AFFINITY_TEST)
                    || GetString(TextBasedEditorPrefsBaseType.AFFINITY_TEST_TICK_TRIGGER).Length > 0;

                if (!isIgnoreRolledTickTriggers)
                {
                    rolledTickTriggers.RemoveAll((tickTriggerQueueElement) =>
                    {
                        float chance = tickTriggerQueueElement.m_Definition.m_Chance;
                        bool isPositiveTickTrigger = tickTriggerQueueElement.m_Definition.IsPositive;

                        // Run Chance Multipler (all tick triggers)
                        RunStatType runStatType = isPositiveTickTrigger ?
                            RunStatType.AFFINITY_TICK_TRIGGER_POSITIVE_CHANCE_MULTIPLIER :
                            RunStatType.AFFINITY_TICK_TRIGGER_NEGATIVE_CHANCE_MULTIPLIER;
                        float runChanceMultiplier = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue(runStatType);

                        // performer stress
                        float performerStressChanceModifier = 0f;
                        ActorInstance performerActorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(tickTriggerQueueElement.m_PerformerActorGuid);
                        if (performerActorInstance != null)
                        {
                            performerStressChanceModifier += RulesManager.GetRules<AffinityRules>().GetStressAffinityTickTriggerChanceModifier(performerActorInstance.GetStressPercent(), isPositiveTickTrigger);
                        }

                        // leaning
                        float leaningChanceModifier = 0f;
                        AffinityConnection affinityConnection = GetConnection(tickTriggerQueueElement.m_PerformerActorGuid, tickTriggerQueueElement.m_TargetActorGuid);
                        if (affinityConnection != null)
                        {
                            leaningChanceModifier += RulesManager.GetRules<AffinityRules>().GetLeaningAffinityTickTriggerChanceModifier(affinityConnection.GetLeaning(), isPositiveTickTrigger);
                        }

                        // The three modifiers are added together and then multiply the base
                        // chance. Example: base 0.2, run multiplier 1.0, stress +0.1 and leaning
                        // -0.2 give 0.2 × 0.9 = 0.18.
                        float totalModifier = runChanceMultiplier + performerStressChanceModifier + leaningChanceModifier;
                        chance *= totalModifier;
                        // roll and isSelected feed only the log line. Whether the instance is kept
                        // comes from the separate CheckValue call on the AFFINITY stream below.
                        float roll = RandomContainer.GetValue(RandomIdentifier.ACT_OUT);
                        bool isSelected = roll < chance;

                        RedDebug.Log(
                            TextBasedEditorPrefsBaseType.AFFINITY_TAG,
                            $"Affinity Tick: Processed: {tickTriggerQueueElement.m_Id} - {isSelected} " +
                            $"Chance: {chance} = (base) :{chance}  (modifier):{runChanceMultiplier} performer:{performerStressChanceModifier} target:{leaningChanceModifier}) " +
                            $"Roll: {roll}");

                        // RemoveAll drops the instance when the check fails, so it stays only when
                        // the check succeeds at the modified chance.
                        return !RandomContainer.CheckValue(RandomIdentifier.AFFINITY, chance);
                    });
                }

                if (rolledTickTriggers.Count > 0)
                {
                    rolledTickTrigger = RandomContainer.ListElement(RandomIdentifier.AFFINITY, rolledTickTriggers);
                }
            }

            return rolledTickTrigger;
        }

        /// <summary>
        /// Raises the selection event for every trigger. Only immediate trigger types are applied
        /// here; other types are left unapplied by this method.
        /// </summary>
        public void SelectTickTrigger(AffinityTickTriggerInstance affinityTickTriggerInstance)
        {
            RedDebug.Log(TextBasedEditorPrefsBaseType.AFFINITY_TAG, $"Affinity Tick: Selected: " + affinityTickTriggerInstance.m_Id);

            EventAffinityTickTriggerSelected.Trigger(affinityTickTriggerInstance);

            if (affinityTickTriggerInstance.m_Definition.m_Type.m_IsImmediate)
            {
                affinityTickTriggerInstance.Apply();
            }
        }

        /// <summary>
        /// Only sets the calculated relationship; the pending and apply steps run separately.
        /// </summary>
        private void CalculateRelationship(AffinityConnection affinityConnection, AffinityRelationshipDefinition testAffinityRelationship)
        {
            if (GetBool(TextBasedEditorPrefsBaseType.AFFINITY_DISABLE))
            {
                return;
            }

            // The relationship moved aside on the last inn entry.
            AffinityRelationshipDefinition oldAffinityRelationship = affinityConnection.GetPreviousRelationship();

            WeightedBag<AffinityRelationshipDefinition> calculatedWeightedBag = new WeightedBag<AffinityRelationshipDefinition>();
            AffinityRelationshipDefinition newAffinityRelationship = null;

            // Test Relationship
            if (testAffinityRelationship != null)
            {
                newAffinityRelationship = testAffinityRelationship;
            }

            // Normal Calculation
            if (newAffinityRelationship == null)
            {
                // Roll on Leaning Tag Dice
                string selectedAffinityRelationshipTag = RulesManager.GetRules<AffinityRules>().GetLeaningAffinityRelationshipTagDice(affinityConnection).GetRandomValue(RandomIdentifier.AFFINITY);
                // The tag comes from the leaning-based dice. A null tag leaves
                // newAffinityRelationship null, which clears any existing relationship below.
                if (selectedAffinityRelationshipTag != null)
                {
                    RedDebug.Log(TextBasedEditorPrefsBaseType.AFFINITY_TAG, $"Affinity Relationship: Tag Selected: {selectedAffinityRelationshipTag}");

                    // Try and match it to the old value
                    if (oldAffinityRelationship != null && oldAffinityRelationship.m_Tags.Contains(selectedAffinityRelationshipTag))
                    {
                        // Keeps the old relationship when it carries the rolled tag, so a pair
                        // keeps its relationship across embarks as long as the same tag comes up.
                        newAffinityRelationship = oldAffinityRelationship;
                    }

                    // Else try and find a corresponding Affinity Relationship
                    // If we get to this point, we need to find an appropriate relationship
                    if (newAffinityRelationship == null)
                    {
                        Library<string, AffinityRelationshipDefinition> affinityRelationshipLibrary = SingletonMonoBehaviour<Library<string, AffinityRelationshipDefinition>>.Instance;
                        int numAffinityRelationships = affinityRelationshipLibrary.GetNumberOfLibraryElements();
                        for (int affinityRelationshipIndex = 0; affinityRelationshipIndex < numAffinityRelationships; ++affinityRelationshipIndex)
                        {
                            AffinityRelationshipDefinition affinityRelationship = affinityRelationshipLibrary.GetLibraryElementAtIndex(affinityRelationshipIndex);
                            if (affinityRelationship.m_Tags.Contains(selectedAffinityRelationshipTag))
                            {
                                // Only relationships with the rolled tag and a positive chance go
                                // into the bag, each weighted by its m_Chance.
                                if (affinityRelationship.m_Chance > 0f)
                                {
                                    calculatedWeightedBag.AddValueWeight(affinityRelationship, affinityRelationship.m_Chance);
                                }
                            }
                        }

                        // If no relationship qualified, newAffinityRelationship stays null.
                        if (calculatedWeightedBag.CanGetRandomValue())
                        {
                            newAffinityRelationship = calculatedWeightedBag.GetRandomValue(RandomIdentifier.AFFINITY);
                        }
                    }
                }
                else
                {
                    RedDebug.Log(TextBasedEditorPrefsBaseType.AFFINITY_TAG, $"Affinity Relationship: Tag Selected: None");
                }
            }

            if (newAffinityRelationship != null)
            {
                affinityConnection.SetCalculatedRelationship(newAffinityRelationship);
                RedDebug.Log(TextBasedEditorPrefsBaseType.AFFINITY_TAG, $"Affinity Relationship: Connection [{affinityConnection.GetActorLogString()}] Setting Calculated Relationship: {newAffinityRelationship.m_Id}");
            }
            else
            {
                // When nothing was selected, an existing relationship is cleared rather than kept.
                if (affinityConnection.GetHasRelationship())
                {
                    affinityConnection.ResetCurrentRelationship();
                    RedDebug.Log(TextBasedEditorPrefsBaseType.AFFINITY_TAG, $"Affinity Relationship: Connection [{affinityConnection.GetActorLogString()}] Clearing existing Relationship");
                }
            }
        }

        public bool GetHasConnectionWithPendingRelationship()
        {
            return GetFirstConnectionWithPendingRelationship() != null;
        }

        /// <summary>
        /// Returns the first connection in list order with a pending relationship, or null.
        /// </summary>
        public AffinityConnection GetFirstConnectionWithPendingRelationship()
        {
            AffinityConnection result = null;
            foreach (AffinityConnection connection in m_Connections)
            {
                if (connection.GetPendingRelationship() != null)
                {
                    result = connection;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Counts the connections involving the actor that have any relationship.
        /// </summary>
        public int GetNummberOfRelationshipsForActor(uint actorGuid)
        {
            int relationshipCount = 0;
            foreach (AffinityConnection connection in m_Connections)
            {
                if (connection.ActorGuids.Contains(actorGuid) && connection.GetHasRelationship())
                {
                    relationshipCount++;
                }
            }

            return relationshipCount;
        }
    }
}

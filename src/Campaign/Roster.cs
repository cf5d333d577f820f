/*
 * Keeps the campaign's list of hero entries. Each entry pairs an actor class id and an actor guid
 * with a roster status such as IDLE, RESERVE, PARTY, HIRE, HIRE_REPLACED, CAPTURED or DEAD. Game
 * mode hooks and event handlers move entries between statuses for party confirmation, hiring,
 * captures, deaths and inn visits, while the status change handler links or unlinks actors' data
 * with two shared party data containers whenever an entry enters or leaves PARTY. Init must run
 * before the roster reacts to events, and Destroy unhooks it and empties the list. Queries scan
 * the entry list to return party actors, guids sorted by rank or roster priority, and the heroes
 * kept at run end; saving covers the entry list, and loading re-validates entries and replays
 * their statuses.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Combat;
using Assets.Code.Combat.Events;
using Assets.Code.Data;
using Assets.Code.Duration;
using Assets.Code.Effect;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Map.Events;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Generation.Overrides;
using Assets.Code.Math;
using Assets.Code.Math.Randomizer;
using Assets.Code.Item;
using Assets.Code.Quirk;
using Assets.Code.Source;
using Assets.Code.Stress;
using Assets.Code.Unlock;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using Assets.Code.Campaign.Events;
using UnityEngine;

namespace Assets.Code.Campaign
{
    public class Roster : IRunSaveFileTarget
    {
        /// <summary>
        /// Party cap used when filling test parties and when splitting per-hero debug lists among
        /// members by their index.
        /// </summary>
        public const int FULL_PARTY_SIZE = 4;

        /// <summary>
        /// Every hero in the roster; lookups scan it in order and return the first match, and it is
        /// the one field here not marked DontSerializeToJson.
        /// </summary>
        private List<RosterEntry> m_Entries;

        /// <summary>
        /// Aggregate container whose children are the data of every actor currently in PARTY; it is
        /// created with SourceType.PARTY and rebuilt from status change events rather than from
        /// save data.
        /// </summary>
        [DontSerializeToJson]
        private DataContainer m_PartyActorsTotalDataContainer;
        /// <summary>
        /// One container shared by all party members: it is added as a child to each party actor's
        /// data, so what it holds applies to every member; OnRunEnd clears it.
        /// </summary>
        [DontSerializeToJson]
        private DataContainer m_PartyPerActorDataContainer;

        /// <summary>
        /// Set once the inn's party replacement pass has run, or the inn was entered from a load,
        /// and reset when the inn is exited, so the pass in OnGameModeEnterPreStart runs at most
        /// once per inn visit.
        /// </summary>
        [DontSerializeToJson]
        private bool m_HasProcessedReplacementThisInn;

        /// <summary>
        /// Starts with no entries and both containers created; event handling only begins after
        /// Init.
        /// </summary>
        public Roster()
        {
            m_Entries = new List<RosterEntry>();
            m_PartyActorsTotalDataContainer = new DataContainer(SourceType.PARTY);
            m_PartyPerActorDataContainer = new DataContainer();
        }

        /// <summary>
        /// Without this call deaths, captures, party confirmation and status changes never reach
        /// the roster.
        /// </summary>
        public void Init()
        {
            AddEventListeners();
        }

        /// <summary>
        /// Adds heroes missing from the roster, drops invalid entries with error logs, and, when
        /// canBuildParty is set, builds a party either from an editor pref party string or, under
        /// map overrides or a debug load, from the idle heroes if no party exists.
        /// </summary>
        public void FillRoster(bool canBuildParty, bool isDebugLoad)
        {
            // The party override is read from the two listed editor pref keys; a non-empty result
            // forces a test party built from that string.
            string partyString = TextBasedEditorPrefs.GetFirstString(new List<TextBasedEditorPrefsStringType>
            {
                TextBasedEditorPrefsBaseType.BATTLE_TEST_TEAM_0,
                TextBasedEditorPrefsBaseType.HERO_PARTY
            });
            
            bool isOverriding = !StringUtils.IsNullOrEmpty(partyString);
            // A forced party or the inn test hire pref passes true to AddMissingHeroesToRoster,
            // which then skips the unlock check and adds every class flagged to populate the
            // roster.
            bool isDebugTest = isOverriding || TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.INN_TEST_HIRE);

            AddMissingHeroesToRoster(isDebugTest, false);
            // Validation runs after the add, so entries created just above are checked too, and
            // isValidation true makes each failed check log an error.
            RemoveInvalidRosterEntries(true);
            if (canBuildParty)
            {
                if (isOverriding)
                {
                    BuildTestParty(partyString);
                }
                else if (Singleton<MapGenerationOverridesMgr>.Instance.HasBiomeOverride() ||
                         Singleton<MapGenerationOverridesMgr>.Instance.SkipValleyBiome() ||
                         isDebugLoad)
                {
                    // A party is built only for a debug load, when the first overridden biome is
                    // not of the START subtype, or when the valley biome is skipped. Example: a
                    // biome override whose first biome is START, with no valley skip and no debug
                    // load, leaves isBuildingParty false, so no party is made.
                    bool isBuildingParty = isDebugLoad;
                    if (Singleton<MapGenerationOverridesMgr>.Instance.HasBiomeOverride())
                    {
                        BiomeType biomeDefinition = Singleton<MapGenerationOverridesMgr>.Instance.GetOverridenBiome(0).GetBiomeType();
                        isBuildingParty |= biomeDefinition.m_SubType != BiomeSubType.START;
                    }

                    isBuildingParty |= Singleton<MapGenerationOverridesMgr>.Instance.SkipValleyBiome();
                
                    if (isBuildingParty)
                    {
                        // An existing party is left as it is; only an empty party gets filled.
                        BuildPartyIfEmpty();
                    }
                }
            }
        }

        /// <summary>
        /// Clears the shared per-actor party data, drops entries whose guid is no longer in the
        /// actor library, and sets every remaining entry back to IDLE whatever its status,
        /// including DEAD or CAPTURED entries whose actor still exists.
        /// </summary>
        public void OnRunEnd()
        {
            m_PartyPerActorDataContainer.Clear();

            m_Entries.RemoveAll(rosterEntry => !SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetHasLibraryKey(rosterEntry.m_ActorGuid));

            foreach (RosterEntry rosterEntry in m_Entries) 
            {
                rosterEntry.SetRosterStatus(RosterStatusType.IDLE);
            }
        }

        /// <summary>
        /// Listeners are removed before the list is cleared, so no handler runs against the emptied
        /// roster.
        /// </summary>
        public void Destroy()
        {
            RemoveEventListeners();

            m_Entries.Clear();
        }

        /// <summary>
        /// Death, capture and release handlers are registered with an explicit priority of -1000
        /// and a false flag, while the rest use the defaults; RemoveEventListeners must mirror
        /// every registration here.
        /// </summary>
        private void AddEventListeners()
        {
            EventManager.AddListener<EventActorDeath>(HandleEventActorDeath, false, -1000);
            EventManager.AddListener<EventActorCapture>(HandleEventActorCapture, false, -1000);
            EventManager.AddListener<EventActorRelease>(HandleEventActorRelease, false, -1000);

            EventManager.AddListener<EventRosterEntryStatusChanged>(HandleEventRosterEntryStatusChanged);
            EventManager.AddListener<EventRosterConfirmParty>(HandleEventRosterConfirmParty);

            EventManager.AddListener<EventDrivingUpdate>(HandleEventDrivingUpdate);
            EventManager.AddListener<EventBattleStateChanged>(HandleEventBattleStateChanged);
            EventManager.AddListener<EventBattleEndRound>(HandleEventBattleEndRound);
        }

        private void RemoveEventListeners()
        {
            EventManager.RemoveListener<EventActorDeath>(HandleEventActorDeath);
            EventManager.RemoveListener<EventActorCapture>(HandleEventActorCapture);
            EventManager.RemoveListener<EventActorRelease>(HandleEventActorRelease);

            EventManager.RemoveListener<EventRosterEntryStatusChanged>(HandleEventRosterEntryStatusChanged);
            EventManager.RemoveListener<EventRosterConfirmParty>(HandleEventRosterConfirmParty);

            EventManager.RemoveListener<EventDrivingUpdate>(HandleEventDrivingUpdate);
            EventManager.RemoveListener<EventBattleStateChanged>(HandleEventBattleStateChanged);
            EventManager.RemoveListener<EventBattleEndRound>(HandleEventBattleEndRound);
        }

        /// <summary>
        /// Marks the dying actor's entry DEAD with the first killing actor as its source. Any
        /// roster heroes this actor held captive are then freed, and that step also runs when the
        /// dying actor has no entry, as with a captor that is not a hero.
        /// </summary>
        private void HandleEventActorDeath(EventActorDeath actorDeathEvent)
        {
            RosterEntry rosterEntry = GetRosterEntryByActorGuid(actorDeathEvent.m_DyingActorGuid);
            if(rosterEntry != null)
            {
                rosterEntry.SetRosterStatus(RosterStatusType.DEAD, actorDeathEvent.m_KillingActorGuids.First());
            }

            ReleaseCapturedFromCaptor(actorDeathEvent.m_DyingActorGuid);
        }

        /// <summary>
        /// The capturing actor is stored as the entry's source, which ReleaseCapturedFromCaptor
        /// later matches to decide whom to free.
        /// </summary>
        private void HandleEventActorCapture(EventActorCapture actorCaptureEvent)
        {
            RosterEntry rosterEntry = GetRosterEntryByActorGuid(actorCaptureEvent.m_CapturedActorGuid);
            if (rosterEntry != null)
            {
                rosterEntry.SetRosterStatus(RosterStatusType.CAPTURED, actorCaptureEvent.m_PerformerActorGuid);
            }
            else
            {
                Debug.LogError($"Roster: Actor: {actorCaptureEvent.m_CapturedActorGuid} is not in roster so cant be captured");
            }
        }

        /// <summary>
        /// The release event names the captor rather than the captive, so every hero that captor
        /// holds is freed together.
        /// </summary>
        private void HandleEventActorRelease(EventActorRelease actorReleaseEvent)
        {
            ReleaseCapturedFromCaptor(actorReleaseEvent.m_CaptorActorGuid);
        }

        /// <summary>
        /// Keeps the party data containers in step with PARTY membership. Leaving PARTY removes the
        /// actor's data from the aggregate and removes the shared per-actor container from that
        /// data; entering PARTY adds both links back, and a PARTY to PARTY change unlinks and then
        /// relinks. Nothing happens when the actor instance is missing.
        /// </summary>
        private void HandleEventRosterEntryStatusChanged(EventRosterEntryStatusChanged rosterEntryStatusChangedEvent)
        {
            ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(rosterEntryStatusChangedEvent.m_ActorGuid);
            if (actorInstance != null)
            {
                if (rosterEntryStatusChangedEvent.m_FromRosterStatus == RosterStatusType.PARTY)
                {
                    m_PartyActorsTotalDataContainer.RemoveChild(actorInstance.ActorData);
                    actorInstance.ActorData.RemoveChild(m_PartyPerActorDataContainer);
                }
                if (rosterEntryStatusChangedEvent.m_ToRosterStatus == RosterStatusType.PARTY)
                {
                    m_PartyActorsTotalDataContainer.AddChild(actorInstance.ActorData);
                    actorInstance.ActorData.AddChild(m_PartyPerActorDataContainer);
                }
            }
        }

        /// <summary>
        /// Each confirmed guid is set to PARTY, and guids without an entry are logged; FillReserve
        /// then moves every entry still IDLE to RESERVE.
        /// </summary>
        private void HandleEventRosterConfirmParty(EventRosterConfirmParty confirmPartyRosterEvent)
        {
            foreach (uint partyActorGuid in confirmPartyRosterEvent.m_PartyActorGuids)
            {
                RosterEntry rosterEntry = GetRosterEntryByActorGuid(partyActorGuid);
                if (rosterEntry != null)
                {
                    rosterEntry.SetRosterStatus(RosterStatusType.PARTY);
                }
                else
                {
                    Debug.LogError($"Roster: Trying to add actor with guid to party {partyActorGuid} that does not exist");
                }
            }

            FillReserve();
        }

        /// <summary>
        /// Only updates with a positive between-nodes delta count are passed on, to the party
        /// actors in front rank order as GetPartyActors returns them.
        /// </summary>
        private void HandleEventDrivingUpdate(EventDrivingUpdate drivingUpdateEvent)
        {
            if (drivingUpdateEvent.BetweenNodesNumberOfDeltas > 0f)
            {
                foreach (ActorInstance partyActor in GetPartyActors())
                {
                    partyActor.OnBetweenNodes(drivingUpdateEvent.BetweenNodesNumberOfDeltas);
                }
            }
        }

        /// <summary>
        /// Only the END_TURN battle state advances EVERY_TURN_END durations; ROUND_END durations
        /// advance from the round end event handled below.
        /// </summary>
        private void HandleEventBattleStateChanged(EventBattleStateChanged battleStateChangedEvent)
        {
            if (battleStateChangedEvent.m_ToBattleState == BattleState.END_TURN)
            {
                IncrementRosterEntriesDurationTypeCount(DurationType.EVERY_TURN_END);
            }
        }

        private void HandleEventBattleEndRound(EventBattleEndRound battleEndRoundEvent)
        {
            IncrementRosterEntriesDurationTypeCount(DurationType.ROUND_END);
        }

        /// <returns>whether or not it should go to another GameMode</returns>
        public bool OnGameModeEnterPreStart(GameModeType enteringGameMode, bool isLoad)
        {
            // Returns false only when the inn is entered fresh with an empty roster; other modes,
            // loads and repeat calls in the same visit return true.
            bool shouldContinue = true;

            if (enteringGameMode == GameModeType.INN)
            {
                if (isLoad)
                {
                    // On a load the replacement pass is skipped and marked done, so IsReadyForInn
                    // reports true and the pass does not run later in this visit.
                    m_HasProcessedReplacementThisInn = true;
                }
                else if (!m_HasProcessedReplacementThisInn)
                {
                    if (m_Entries.Count > 0)
                    {
                        // Heroes newly eligible at the inn join as RESERVE if their class appears
                        // in hero select, otherwise with their class's starting status.
                        AddMissingHeroesToRoster(false, true);

                        // Party members whose class starts as HIRE are moved out of the party to
                        // IDLE, ending their hire at the inn.
                        IReadOnlyList<uint> partyActorGuids = GetActorGuids(RosterStatusType.PARTY);
                        foreach (uint partyActorGuid in partyActorGuids)
                        {
                            ActorInstance partyActorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(partyActorGuid);
                            RosterEntry partyRosterEntry = GetRosterEntryByActorGuid(partyActorGuid);
                            if (partyActorInstance.ActorDataClass.m_StartingRosterStatusType == RosterStatusType.HIRE)
                            {
                                partyRosterEntry.SetRosterStatus(RosterStatusType.IDLE);
                            }
                        }

                        // Each hero set aside by a hire returns to PARTY and keeps as its source
                        // the guid Hire stored for it, the hero who replaced it.
                        IReadOnlyList<uint> hireReplacedActorGuids = GetActorGuids(RosterStatusType.HIRE_REPLACED);
                        foreach (uint hireReplacedActorGuid in hireReplacedActorGuids)
                        {
                            RosterEntry hireReplacedRosterEntry = GetRosterEntryByActorGuid(hireReplacedActorGuid);
                            hireReplacedRosterEntry.SetRosterStatus(RosterStatusType.PARTY, hireReplacedRosterEntry.SourceActorGuid);
                        }

                        m_HasProcessedReplacementThisInn = true;
                    }
                    else
                    {
                        // With no entries the flag stays false, so the pass can still run on a
                        // later entry once heroes exist.
                        shouldContinue = false;
                    }
                }
            }

            return shouldContinue;
        }

        /// <summary>
        /// only if isLoad false
        /// </summary>
        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            // On a fresh entry to hero select, newly unlocked classes are added with their
            // starting statuses; unlock checks apply because isAllActorsUnlocked is false.
            if (enteringGameMode == GameModeType.HERO_SELECT && !isLoad)
            {
                AddMissingHeroesToRoster(false, false);
            }
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.INN)
            {
                // Leaving the inn re-arms the replacement pass for the next visit.
                m_HasProcessedReplacementThisInn = false;
            }
            else if (exitingGameMode == GameModeType.ALTAR_OF_HOPE)
            {
                // Selects actors that have survived at least one run but hold no filled memory
                // slot; the predicate runs over the whole actor library, not only roster actors.
                bool ActorRemovePredicate(ActorInstance actorInstance)
                {
                    bool removeActor = false;
                    if (actorInstance.GetActorCount(ActorCountType.RUN_SURVIVE) > 0 &&
                        actorInstance.GetMemoryInventory().GetNumberOfFilledSlots() == 0)
                    {
                        removeActor = true;
                    }
                    
                    return removeActor;
                }

                SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.RemoveAllLibraryElements(ActorRemovePredicate);
                // Drops entries whose required actor was just removed; isValidation false keeps
                // most checks silent.
                RemoveInvalidRosterEntries(false);
            }
        }

        private void AddMissingHeroesToRoster(bool isAllActorsUnlocked, bool addAsReserveIfPossible)
        {
            // Candidates are actor classes flagged to populate the roster. Each one is added only
            // if it is unlocked, unless isAllActorsUnlocked is set, and only if no entry already
            // has its class id.
            IReadOnlyList<ActorDataClass> libraryActorDataClasses = SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElements(actorDataClass => actorDataClass.IsPopulateInRoster);

            // Resources are gathered in a first loop and actors are created in a second, so the
            // membership checks only see entries that existed before this call.
            List<ResourceActor> newResourceActors = new List<ResourceActor>();
            foreach (ActorDataClass libraryActorDataClass in libraryActorDataClasses)
            {
                bool isValidActor = true;
                if (!isAllActorsUnlocked && libraryActorDataClass != null)
                {
                    isValidActor &= libraryActorDataClass.GetIsUnlocked();
                }
                if (isValidActor && !GetIsActorInRoster(libraryActorDataClass.Id))
                {
                    ResourceActor resourceActor = Singleton<ResourceDatabaseActors>.Instance.GetResource(libraryActorDataClass.Id);
                    newResourceActors.Add(resourceActor);
                }
            }

            foreach (ResourceActor newResourceActor in newResourceActors)
            {
                // Creates the actor and takes its new guid. The entry's class id is the resource
                // name, which RemoveUnusedActor, IsActorReserve and IsActorHired later compare
                // against names looked up by resource index.
                uint newResourceActorGuid = LibraryActors.LibraryActorsInstance.CreateActor(newResourceActor, null, null);
                ActorInstance newResourceActorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(newResourceActorGuid);
                RosterEntry newRosterEntry = new RosterEntry(newResourceActor.name, newResourceActorGuid);
                m_Entries.Add(newRosterEntry);

                RosterStatusType rosterStatusType = newResourceActorInstance.ActorDataClass.m_StartingRosterStatusType;
                // Example: at the inn, with addAsReserveIfPossible true, a hero select class whose
                // starting status is IDLE enters as RESERVE, while a class not in hero select
                // keeps its starting status, such as HIRE.
                if (addAsReserveIfPossible && newResourceActorInstance.ActorDataClass.IsInHeroSelect)
                {
                    rosterStatusType = RosterStatusType.RESERVE;
                }

                newRosterEntry.SetRosterStatus(rosterStatusType);

                // Called after the entry and its status exist, so the actor is already in the
                // roster when notified.
                newResourceActorInstance.OnAddedToRoster();
            }
        }

        /// <summary>
        /// Moves every IDLE entry to RESERVE unless the HERO_DISABLE_RESERVE pref is set; entries
        /// in other statuses are untouched.
        /// </summary>
        private void FillReserve()
        {
            if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.HERO_DISABLE_RESERVE))
            {
                SetAllStatuses(RosterStatusType.IDLE, RosterStatusType.RESERVE, null);
            }
        }

        /// <summary>
        /// Puts a reserve hero in the party, with its own guid as the source, and returns the guid
        /// used. Passing 0 picks a random RESERVE guid through the ROSTER random identifier; with
        /// no reserve, 0 is returned and the lookup finds no entry unless some entry has guid 0.
        /// </summary>
        public uint AddReserveHeroToParty(uint actorGuid)
        {
            if (actorGuid == 0u)
            {
                Bag<uint> reserveActorGuidBag = new Bag<uint>(GetActorGuids(RosterStatusType.RESERVE));
                if (reserveActorGuidBag.CanGetRandomValue())
                {
                    actorGuid = reserveActorGuidBag.GetRandomValue(RandomIdentifier.ROSTER);
                }
            }

            RosterEntry rosterEntry = GetRosterEntryByActorGuid(actorGuid);
            if (rosterEntry != null)
            {
                rosterEntry.SetRosterStatus(RosterStatusType.PARTY, actorGuid);
            }

            return actorGuid;
        }

        /// <summary>
        /// Builds a test party from a comma-separated list of class ids with optional palettes, or
        /// from up to four shuffled IDLE heroes when the string is null or empty. Each added member
        /// gets every enabled debug pref for health, stress, path, skills, items, trinkets,
        /// memories, effects, quirks and counts. partyMemberIndex counts added members and selects
        /// each member's slice of the per-hero pref lists. EventTestPartyBuilt is triggered at the
        /// end.
        /// </summary>
        private void BuildTestParty(string partyString)
        {
            // Adds one unit per call, m_maxQty times, so the hero holds as many units as the
            // definition's m_maxQty.
            void AddHeroTestCombatItem(ActorInstance actorInstance, ItemDefinition itemDefintion)
            {
                for (int i = 0; i < itemDefintion.m_maxQty; ++i)
                {
                    actorInstance.AddCombatSkillInventoryItem(itemDefintion, 1);
                }
            }

            bool hasNoPartyActor = true;
            int partyMemberIndex = 0;

            // Read once for all members; each member takes every fourth id starting at its own
            // index.
            string[] testStartQuirkIds = TextBasedEditorPrefs.GetStrings(TextBasedEditorPrefsBaseType.HERO_TEST_START_QUIRKS);

            // Sets the entry to PARTY and, when its actor exists, applies art, palette and each
            // enabled debug pref; a null entry is skipped without advancing partyMemberIndex.
            void AddRosterEntryToParty(RosterEntry rosterEntryToAdd, IResourceActorAccessor actorAccessor, string paletteId)
            {
                if(rosterEntryToAdd != null)
                {
                    rosterEntryToAdd.SetRosterStatus(RosterStatusType.PARTY);

                    ActorInstance newPartyActorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(rosterEntryToAdd.ActorGuid);
                    if (newPartyActorInstance != null)
                    {
                        // If provided, override the default actor art
                        if (actorAccessor is IResourceActorArt actorArt)
                        {
                            newPartyActorInstance.SetActorArt(actorArt);
                        }

                        // If provided, override the default palette
                        newPartyActorInstance.SetActorPalette(paletteId);

                        if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.HERO_TEST_PARTY_START_HEALTH_RANGE))
                        {
                            // The pref is either one percent or a low-high percent range, split on
                            // '-'.
                            string[] heroHealthTest = TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.HERO_TEST_PARTY_START_HEALTH_RANGE).Split('-');

                            float healthPct = 1f;

                            float heroStartingHealth = newPartyActorInstance.GetUnclampedStatValue(ActorStatType.HEALTH_MAX);
                            if (heroHealthTest.Length == 2)
                            {
                                int lowerBoundPct = int.Parse(heroHealthTest[0]);
                                int upperBoundPct = int.Parse(heroHealthTest[1]);

                                // Unity's integer Random.Range excludes the upper bound, so
                                // "40-60" gives 40 to 59 and a healthPct of 0.40 to 0.59.
                                healthPct = UnityEngine.Random.Range(lowerBoundPct, upperBoundPct) / 100f;
                            }
                            else if (heroHealthTest.Length == 1)
                            {
                                int healthPctStringToInt = int.Parse(heroHealthTest[0]);
                                healthPct = healthPctStringToInt / 100f;
                            }

                            // The damage is max health minus the share to keep. Example: max 80
                            // and healthPct 0.25 give healthDamage 20 and apply 60 damage, leaving
                            // 20 health for a hero at full health.
                            float healthDamage = heroStartingHealth * healthPct;

                            newPartyActorInstance.ApplyHealthDamage(heroStartingHealth - healthDamage, false, false, newPartyActorInstance, DeathType.DEBUG, SourceType.DEBUG, null);
                        }

                        if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.HERO_TEST_PARTY_START_STRESS_RANGE))
                        {
                            // Uses the same '-' format as health, but the numbers are raw stress
                            // points rather than percents; "10-20" applies 10 to 19 stress.
                            string[] heroStressTest = TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.HERO_TEST_PARTY_START_STRESS_RANGE).Split('-');

                            var heroStartingStress = newPartyActorInstance.GetUnclampedStatValue(ActorStatType.STRESS_MAX);

                            float stressAmount = 0f;

                            if (heroStressTest.Length == 2)
                            {
                                int lowerBoundStress = int.Parse(heroStressTest[0]);
                                int upperBoundStress = int.Parse(heroStressTest[1]);

                                stressAmount = UnityEngine.Random.Range(lowerBoundStress, upperBoundStress);
                                
                            }
                            else if (heroStressTest.Length == 1)
                            {
                                stressAmount = int.Parse(heroStressTest[0]);
                            }

                            newPartyActorInstance.ApplyStressDamage(stressAmount, SourceType.DEBUG);
                        }

                        // Paths are listed one per party member in order; the id is matched by a
                        // linear scan of the path library, and an unknown id leaves the path
                        // unchanged.
                        if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.HERO_TEST_PATHS))
                        {
                            string[] heroStartPathTest = TextBasedEditorPrefs.GetStrings(TextBasedEditorPrefsBaseType.HERO_TEST_PATHS);

                            if (partyMemberIndex < heroStartPathTest.Length)
                            {
                                string startPathId = heroStartPathTest[partyMemberIndex];

                                int numberOfActorDataPaths = SingletonMonoBehaviour<Library<string, ActorDataPath>>.Instance.GetNumberOfLibraryElements();
                                for (int i = 0; i < numberOfActorDataPaths; ++i)
                                {
                                    ActorDataPath actorDataPath = SingletonMonoBehaviour<Library<string, ActorDataPath>>.Instance.GetLibraryElementAtIndex(i);
                                    if (actorDataPath.Id == startPathId)
                                    {
                                        newPartyActorInstance.SetActorPath(actorDataPath);

                                        break;
                                    }
                                }
                            }
                        }

                        if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.HERO_TEST_START_SKILLS))
                        {
                            // Each member takes a slice of five entries: member 0 uses indices 0
                            // to 4 and member 2 uses 10 to 14. Equipped skills are all unequipped
                            // first, so a short or missing slice leaves the hero with fewer
                            // skills.
                            string[] heroSkillsTest = TextBasedEditorPrefs.GetStrings(TextBasedEditorPrefsBaseType.HERO_TEST_START_SKILLS);
                            
                            int numberOfHeroSkillsToEquip = 5;
                            int heroSkillsTestIndexOffset = partyMemberIndex * numberOfHeroSkillsToEquip;
                            
                            var heroSkillIds = newPartyActorInstance.GetEquippedCombatSkillIds();
                            
                            foreach (var heroSkillId in heroSkillIds)
                            {
                                newPartyActorInstance.SetCombatSkillEquipped(heroSkillId, false);
                            }
                            
                            while (numberOfHeroSkillsToEquip > 0)
                            {
                                if (heroSkillsTestIndexOffset < heroSkillsTest.Length)
                                {
                                    var heroSkillString = heroSkillsTest[heroSkillsTestIndexOffset];

                                    // For an id ending in "_u", those two characters are removed
                                    // to get an unlock requirement id, and each returned unlock is
                                    // applied. The full string, suffix included, is still passed
                                    // to SetCombatSkillEquipped.
                                    if (heroSkillString.EndsWith("_u"))
                                    {
                                        var unlocks = LibraryUnlock.GetUnlocksFromRequirementId(heroSkillString.Remove(heroSkillString.Length-2));
                                        foreach (var unlock in unlocks)
                                        {
                                            newPartyActorInstance.UnlockSkill(unlock, SourceType.DEBUG);
                                        }
                                    }
                                    
                                    newPartyActorInstance.SetCombatSkillEquipped(heroSkillString, true);
                                    
                                    heroSkillsTestIndexOffset++;
                                }
                                
                                numberOfHeroSkillsToEquip--;
                            }
                        }
                        
                        // One item id per member by index; members past the end of the list get no
                        // item.
                        if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.HERO_TEST_START_COMBAT_ITEM))
                        {
                            string[] heroCombatItemTest = TextBasedEditorPrefs.GetStrings(TextBasedEditorPrefsBaseType.HERO_TEST_START_COMBAT_ITEM);
                            if (partyMemberIndex < heroCombatItemTest.Length)
                            {
                                ItemDefinition combatItemDefinition = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(heroCombatItemTest[partyMemberIndex]);
                                if (combatItemDefinition != null)
                                {
                                    AddHeroTestCombatItem(newPartyActorInstance, combatItemDefinition);
                                }
                                else
                                {
                                    Debug.LogErrorFormat("Hero: Invalid hero_test_start_combat_item [{0}]", heroCombatItemTest[partyMemberIndex]);
                                }
                            }
                        }
                        
                        if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_ALL_COMBAT_ITEM_SKILLS))
                        {
                            IReadOnlyList<string> allItemIds = LibraryItem.LibraryItemInstance.AllItemSkillIds;
                            
                            // split the combat items equally amongst the party members
                            int numberOfCombatItemIdsPerHero = Mathf.CeilToInt(allItemIds.Count / (float)FULL_PARTY_SIZE);
                            // Example: 10 item skill ids give ceil(10 / 4) = 3 per hero, so
                            // members 0 to 3 take indices 0-2, 3-5, 6-8 and 9, since the loop
                            // bound is clamped to the list count.
                            int combatItemIdIndexOffset = partyMemberIndex * numberOfCombatItemIdsPerHero;
                            
                            for (int i = combatItemIdIndexOffset; i < MathUtils.Min((partyMemberIndex + 1) * numberOfCombatItemIdsPerHero, allItemIds.Count); ++i)
                            {
                                ItemDefinition combatItemDefinition = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(allItemIds[i]);
                                if (combatItemDefinition != null)
                                {
                                    AddHeroTestCombatItem(newPartyActorInstance, combatItemDefinition);
                                }
                            }
                        }

                        if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.HERO_TEST_START_TRINKETS))
                        {
                            string[] heroTestStartTrinkets = TextBasedEditorPrefs.GetStrings(TextBasedEditorPrefsBaseType.HERO_TEST_START_TRINKETS);

                            // Two trinket ids per member, so member 1 reads indices 2 and 3; the
                            // counter drops every pass, but the offset only advances while it is
                            // inside the list.
                            int numberOfTrinketsToAdd = 2;
                            int trinketIndexOffset = partyMemberIndex * numberOfTrinketsToAdd;
                            while (numberOfTrinketsToAdd > 0)
                            {
                                numberOfTrinketsToAdd--;

                                if (trinketIndexOffset < heroTestStartTrinkets.Length)
                                {
                                    ItemDefinition trinket = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(heroTestStartTrinkets[trinketIndexOffset]);
                                    if (trinket != null)
                                    {
                                        newPartyActorInstance.GetTrinketInventory().AddItems(trinket, 1);
                                    }
                                    else
                                    {
                                        Debug.LogErrorFormat("Hero: Invalid hero_test_start_trinkets [{0}]", heroTestStartTrinkets[trinketIndexOffset]);
                                    }

                                    trinketIndexOffset++;
                                }
                            }
                        }
                        
                        if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.HERO_TEST_START_MEMORIES))
                        {
                            // Unlike the other lists, every member gets all listed memories.
                            // Before each add, slots are added to cover the gap between the list
                            // length and the current total. Example: 3 memories and 1 slot add 2
                            // slots on the first valid memory and none afterwards.
                            string[] heroTestStartMemories = TextBasedEditorPrefs.GetStrings(TextBasedEditorPrefsBaseType.HERO_TEST_START_MEMORIES);

                            foreach (var memory in heroTestStartMemories)
                            {
                                ItemDefinition memoryDefinition = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(memory);
                                if (memoryDefinition != null)
                                {
                                    int numberOfMemorySlots = heroTestStartMemories.Length - newPartyActorInstance.GetMemoryInventory().GetNumberOfTotalSlots();
                                    if (numberOfMemorySlots > 0)
                                    {
                                        newPartyActorInstance.GetMemoryInventory().AddSlots(numberOfMemorySlots);
                                    }
                                    
                                    newPartyActorInstance.GetMemoryInventory().AddItems(memoryDefinition, 1);
                                }
                                else
                                {
                                    Debug.LogErrorFormat("Hero: Invalid hero_test_start_memories [{0}]", memory);
                                }
                            }
                        }

                        if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.HERO_TEST_START_EFFECT))
                        {
                            // Effect ids are comma separated and trimmed, and unknown ids are
                            // skipped without a log. The source type pref is optional: it falls
                            // back to DEBUG and logs an error when it does not parse.
                            string[] effectIdList = TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.HERO_TEST_START_EFFECT).Split(',');

                            string sourceTypeString = TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.HERO_TEST_START_EFFECT_SOURCE_TYPE);
                            SourceType sourceType = SourceType.DEBUG;

                            if (!StringUtils.IsNullOrEmpty(sourceTypeString))
                            {
                                if (CustomEnum<SourceType>.TryToCast(sourceTypeString, out SourceType sourceTypeResult))
                                {
                                    sourceType = sourceTypeResult;
                                }
                                else
                                {
                                    Debug.LogErrorFormat("Hero: Invalid hero_test_start_effect_source_type {0}", sourceTypeString);
                                }
                            }

                            string sourceId = TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.HERO_TEST_START_EFFECT_SOURCE_ID);

                            foreach (var effectId in effectIdList)
                            {
                                var effectDefinition = SingletonMonoBehaviour<Library<string, EffectDefinition>>.Instance.GetLibraryElement(effectId.Trim());
                                if (effectDefinition != null)
                                {
                                    EffectApply.Apply(newPartyActorInstance, new EffectInstance
                                        (
                                            effectDefinition,
                                            sourceType, sourceId,
                                            newPartyActorInstance, newPartyActorInstance,
                                            0f, 1f,
                                            false, false, true, true
                                         ));
                                }
                            }
                        }

                        if (testStartQuirkIds != null)
                        {
                            // Strided by party size: with ids q0 to q9, member 1 gets q1, q5 and
                            // q9.
                            for (int i = partyMemberIndex; i < testStartQuirkIds.Length; i += FULL_PARTY_SIZE)
                            {
                                string quirkDefinitionId = testStartQuirkIds[i];

                                QuirkDefinition quirkDefinition = SingletonMonoBehaviour<Library<string, QuirkDefinition>>.Instance.GetLibraryElement(quirkDefinitionId);
                                if (quirkDefinition != null)
                                {
                                    newPartyActorInstance.QuirkContainer.Add(quirkDefinition, SourceType.DEBUG, null, 0u);
                                }
                                else
                                {
                                    Debug.LogErrorFormat("Quirk: Invalid hero_test_start_quirk [{0}]", quirkDefinitionId);
                                }
                            }
                        }

                        if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.HERO_TEST_QUIRKS_PER_HERO))
                        {
                            string[] heroQuirkTest = TextBasedEditorPrefs.GetStrings(TextBasedEditorPrefsBaseType.HERO_TEST_QUIRKS_PER_HERO);

                            // Seven consecutive ids per member, so member 1 uses indices 7 to 13.
                            // First, quirk instances are removed using the same source arguments
                            // that the Add calls here pass.
                            int numberOfHeroQuirksToAdd = 7;
                            int heroQuirkIndex = partyMemberIndex * numberOfHeroQuirksToAdd;

                            newPartyActorInstance.QuirkContainer.RemoveAllInstances(SourceType.DEBUG, null, 0u);

                            while (numberOfHeroQuirksToAdd > 0)
                            {
                                if (heroQuirkIndex < heroQuirkTest.Length)
                                {
                                    string quirkDefinitionId = heroQuirkTest[heroQuirkIndex];

                                    QuirkDefinition quirkDefinition = SingletonMonoBehaviour<Library<string, QuirkDefinition>>.Instance.GetLibraryElement(quirkDefinitionId);
                                    if (quirkDefinition != null)
                                    {
                                        newPartyActorInstance.QuirkContainer.Add(quirkDefinition, SourceType.DEBUG, null, 0u);
                                    }
                                    else
                                    {
                                        Debug.LogErrorFormat("Quirk: Invalid hero_test_start_quirk [{0}]", quirkDefinitionId);
                                    }
                                }

                                numberOfHeroQuirksToAdd--;
                                heroQuirkIndex++;
                            }
                        }

                        // Raises one actor count when HERO_COUNT_TYPE names a valid count type;
                        // the sub type is used only when its pref flag is set, and the amount
                        // comes from HERO_COUNT_AMOUNT.
                        string heroCountType = TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.HERO_COUNT_TYPE);
                        if (!StringUtils.IsNullOrEmpty(heroCountType))
                        {
                            ActorCountType parsedHeroCountType = CustomEnum<ActorCountType>.Cast(heroCountType);
                            if (parsedHeroCountType != null)
                            {
                                string heroCountSubType = null;
                                if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.HERO_COUNT_SUB_TYPE))
                                {
                                    heroCountSubType = TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.HERO_COUNT_SUB_TYPE);
                                }

                                int heroCountAmount = TextBasedEditorPrefs.GetInt(TextBasedEditorPrefsBaseType.HERO_COUNT_AMOUNT);
                                newPartyActorInstance.IncrementActorCount(parsedHeroCountType, heroCountSubType, heroCountAmount);
                            }

                            else
                            {
                                Debug.LogErrorFormat("Actor Count: Invalid hero_count_type [{0}]", heroCountType);
                            }
                        }
                    }

                    // Advanced for every non-null entry even when its actor is missing, so the
                    // per-hero slices follow the order in which entries were added.
                    ++partyMemberIndex;
                }
            }

            // ParseEditorPrefEntry splits an optional palette from each string, and ids with no
            // accessor or no roster entry are skipped; afterwards FillReserve moves heroes still
            // IDLE to RESERVE.
            void SetPartyBasedOnClassIds(string[] actorClassIds)
            {
                foreach (string combinedString in actorClassIds)
                {
                    // Parse out the actorClassId and paletteId
                    ActorUtils.ParseEditorPrefEntry(combinedString, out string actorClassId, out string paletteId);

                    IResourceActorAccessor actorAccessor = SingletonMonoBehaviour<ActorCreateGameObjectBhv>.Instance.GetActorAccessorById(actorClassId);
                    
                    if (actorAccessor != null)
                    {
                        RosterEntry rosterEntry = GetRosterEntryByActorClassId(actorAccessor.BaseResourceActor.DataClassId);
                        if (rosterEntry != null)
                        {
                            AddRosterEntryToParty(rosterEntry, actorAccessor, paletteId);
                        }
                    }
                }

                FillReserve();
            }
            
            bool GetIsRoomLeftInParty()
            {
                // True while fewer than FULL_PARTY_SIZE entries are in PARTY.
                return GetStatusCount(RosterStatusType.PARTY) < FULL_PARTY_SIZE;
            }

            // Without a party string, the IDLE class ids are shuffled with the ACTOR random
            // identifier and cut to the first four.
            if (StringUtils.IsNullOrEmpty(partyString))
            {
                List<string> idleRosterEntryIdList = new List<string>();
                foreach (RosterEntry rosterEntry in m_Entries)
                {
                    if (rosterEntry.GetRosterStatus() == RosterStatusType.IDLE)
                    {
                        idleRosterEntryIdList.Add(rosterEntry.m_ActorClassId);
                    }
                }
                
                idleRosterEntryIdList.Randomize(RandomIdentifier.ACTOR);

                if (idleRosterEntryIdList.Count > FULL_PARTY_SIZE)
                {
                    idleRosterEntryIdList.RemoveRange(FULL_PARTY_SIZE, idleRosterEntryIdList.Count - FULL_PARTY_SIZE);
                }
                SetPartyBasedOnClassIds(idleRosterEntryIdList.ToArray());
            }
            else
            {
                string[] actorClassIds = partyString.Split(',');
                SetPartyBasedOnClassIds(actorClassIds);

                // For an explicit list, the fallback below runs only when none of the listed ids
                // made it into the party.
                hasNoPartyActor = GetStatusCount(RosterStatusType.PARTY) == 0;
            }

            // Fills remaining places from IDLE entries in roster order until four are in PARTY.
            // SetPartyBasedOnClassIds has already called FillReserve, so IDLE entries remain at
            // this point only when the reserve pref is set.
            if (hasNoPartyActor && GetIsRoomLeftInParty())
            {
                foreach (RosterEntry rosterEntry in m_Entries)
                {
                    if (rosterEntry.GetRosterStatus() == RosterStatusType.IDLE)
                    {
                        AddRosterEntryToParty(rosterEntry, null, null);

                        if (!GetIsRoomLeftInParty())
                        {
                            break;
                        }
                    }
                }
            }

            EventTestPartyBuilt.Trigger();
        }

        /// <summary>
        /// makes sure there is a party, if the party is empty it just adds full party...
        /// </summary>
        /// <returns>party's actor guids</returns>
        private IReadOnlyList<uint> BuildPartyIfEmpty()
        {
            // Calls BuildTestParty with null, which picks shuffled IDLE heroes, then reads the
            // party guids again so the result holds the new party in rank order.
            var actorGuids = GetActorGuids(RosterStatusType.PARTY);
            if (actorGuids.IsEmpty())
            {
                BuildTestParty(null);

                actorGuids = GetActorGuids(RosterStatusType.PARTY);
            }

            return actorGuids;
        }

        /// <summary>
        /// Scans every entry without stopping, so the last entry with this guid decides; a guid
        /// with no entry gives false.
        /// </summary>
        public bool GetIsActorInParty(uint actorGuid)
        {
            bool isInParty = false;
            foreach (RosterEntry rosterEntry in m_Entries)
            {
                if (rosterEntry.ActorGuid == actorGuid)
                {
                    isInParty = rosterEntry.GetRosterStatus() == RosterStatusType.PARTY;
                }
            }

            return isInParty;
        }

        /// <summary>
        /// An empty list gives true.
        /// </summary>
        public bool GetIsAllActorsInParty(IReadOnlyList<uint> actorGuids)
        {
            bool isAllInParty = true;
            foreach (uint actorGuid in actorGuids)
            {
                isAllInParty &= (GetIsActorInParty(actorGuid));
            }

            return isAllInParty;
        }

        /// <summary>
        /// Guids come in front rank order, and guids whose actor is missing from the library are
        /// dropped.
        /// </summary>
        public IReadOnlyList<ActorInstance> GetPartyActors()
        {
            List<ActorInstance> actorInstances = new List<ActorInstance>();

            IReadOnlyList<uint> actorGuids = GetActorGuids(RosterStatusType.PARTY);
            foreach (uint actorGuid in actorGuids)
            {
                ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
                if (actorInstance != null)
                {
                    actorInstances.Add(actorInstance);
                }
            }

            return actorInstances;
        }

        /// <summary>
        /// True only when no entry is in PARTY and at least one is DEAD; an empty roster, or one
        /// with only idle heroes, is not a dead party.
        /// </summary>
        public bool GetIsPartyDead()
        {
            int partyStatusCount = GetStatusCount(RosterStatusType.PARTY);
            int deadStatusCount = GetStatusCount(RosterStatusType.DEAD);
            return partyStatusCount == 0 && deadStatusCount > 0;
        }

        /// <summary>
        /// Selects entries by the m_IsInventoryTracked flag on their status rather than by one
        /// fixed status, and skips guids with no actor instance.
        /// </summary>
        public IReadOnlyList<ActorInstance> GetInventoryTrackedActors()
        {
            List<ActorInstance> invetoryTrackedActors = new List<ActorInstance>();
            IReadOnlyList<uint> inventoryTrackedActorGuids = GetActorGuids(rosterStatus => rosterStatus.m_IsInventoryTracked);
            foreach (uint inventoryTrackedActorGuid in inventoryTrackedActorGuids)
            {
                ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(inventoryTrackedActorGuid);
                if (actorInstance != null)
                {
                    invetoryTrackedActors.Add(actorInstance);
                }
            }

            return invetoryTrackedActors;
        }

        /// <summary>
        /// SET_TO_IDLE first moves every PARTY entry to IDLE and so changes the roster itself;
        /// those heroes are then kept only if they hold a filled memory slot.
        /// </summary>
        public IReadOnlyList<ActorInstance> GetRunEndKeepActors(PartyKeepType partySurviveType)
        {
            List<ActorInstance> actorInstances = new List<ActorInstance>();

            if (partySurviveType == PartyKeepType.SET_TO_IDLE)
            {
                SetAllStatuses(RosterStatusType.PARTY, RosterStatusType.IDLE, null);
            }

            foreach (RosterEntry rosterEntry in m_Entries)
            {
                bool isRosterEntryKept = false;

                ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(rosterEntry.ActorGuid);
                if (actorInstance != null)
                {
                    bool hasMemoriedMemory = actorInstance.GetMemoryInventory().GetNumberOfFilledSlots() > 0;
                    // Entries with any other status, such as DEAD, CAPTURED or HIRE, and entries
                    // whose actor is missing, are never kept.
                    if (rosterEntry.GetRosterStatus() == RosterStatusType.IDLE || rosterEntry.GetRosterStatus() == RosterStatusType.RESERVE || rosterEntry.GetRosterStatus() == RosterStatusType.HIRE_REPLACED)
                    {
                        // keeps idle and reserve - but only if they're memoried
                        isRosterEntryKept = hasMemoriedMemory;
                    }
                    else if (rosterEntry.GetRosterStatus() == RosterStatusType.PARTY && actorInstance.ActorDataClass.IsInHeroSelect) // only keeps hero select heros
                    { 
                        // Example: a hero select party member with no memory is kept under ALL but
                        // not under MEMORIED, and any other PartyKeepType value leaves it out.
                        switch (partySurviveType)
                        {
                            case PartyKeepType.MEMORIED:
                                isRosterEntryKept = hasMemoriedMemory;
                                break;
                            case PartyKeepType.ALL:
                                isRosterEntryKept = true;
                                break;
                        }
                    }
                }
                
                if (isRosterEntryKept)
                {
                    actorInstances.Add(actorInstance);
                }
            }

            return actorInstances;
        }

        /// <summary>
        /// The party containers and the inn flag carry DontSerializeToJson; the containers are
        /// rebuilt from status events after a load.
        /// </summary>
        public JToken SaveToJson()
        {
            return JsonSerializationUtils.PerFieldToJson(this);
        }

        /// <summary>
        /// After the stored fields are applied, invalid entries are dropped with logs. Each
        /// remaining entry's status is then replayed as a change from LOAD, which lets
        /// HandleEventRosterEntryStatusChanged relink party data, and each guid is passed to
        /// UpdateNextActorGuid.
        /// </summary>
        public void LoadFromJson(JObject data)
        {
            JsonSerializationUtils.PerFieldApplyTo(this, data);

            RemoveInvalidRosterEntries(true);

            foreach (RosterEntry rosterEntry in m_Entries)
            {
                EventRosterEntryStatusChanged.Trigger(rosterEntry.ActorGuid, RosterStatusType.LOAD, 0u, null, rosterEntry.GetRosterStatus(), 0u);
                LibraryActors.LibraryActorsInstance.UpdateNextActorGuid(rosterEntry.ActorGuid);
            }
        }

        /// <summary>
        /// Every CAPTURED entry whose source is this captor triggers an actor creation event for
        /// its guid and then returns to PARTY, with the captor as its new source.
        /// </summary>
        private void ReleaseCapturedFromCaptor(uint captorActorGuid)
        {
            foreach (RosterEntry rosterEntry in m_Entries)
            {
                if (rosterEntry.GetRosterStatus() == RosterStatusType.CAPTURED && captorActorGuid == rosterEntry.SourceActorGuid)
                {
                    EventCreateActor.Trigger(0, 0, rosterEntry.ActorGuid, true, true, false);
                    rosterEntry.SetRosterStatus(RosterStatusType.PARTY, captorActorGuid);
                }
            }
        }

        /// <summary>
        /// The hire goes to PARTY only if its class still exists in the class library, with the
        /// replaced hero as its source. The replaced hero goes to HIRE_REPLACED with the hire as
        /// its source, which the inn pass later reads to restore it. A guid with no entry skips its
        /// half.
        /// </summary>
        public void Hire(uint hireActorGuid, uint replacingActorGuid)
        {
            RosterEntry hireRosterEntry = GetRosterEntryByActorGuid(hireActorGuid);
            if(hireRosterEntry != null && SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElement(hireRosterEntry.m_ActorClassId) != null)
            {
                hireRosterEntry.SetRosterStatus(RosterStatusType.PARTY, replacingActorGuid);
            }

            RosterEntry replacingRosterEntry = GetRosterEntryByActorGuid(replacingActorGuid);
            if(replacingRosterEntry != null)
            {
                replacingRosterEntry.SetRosterStatus(RosterStatusType.HIRE_REPLACED, hireActorGuid);
            }
        }

        /// <summary>
        /// Each entry decides inside TryIncrementRosterStatusDurationType whether its current
        /// status counts this duration type.
        /// </summary>
        private void IncrementRosterEntriesDurationTypeCount(DurationType durationType)
        {
            foreach (RosterEntry rosterEntry in m_Entries)
            {
                rosterEntry.TryIncrementRosterStatusDurationType(durationType);
            }
        }

        /// <summary>
        /// Removes entries whose actor is missing or holds no filled memory slot; guids are
        /// collected during the scan and removed in one RemoveAll afterwards.
        /// </summary>
        public void RemoveMemorylessEntries()
        {
            List<uint> memorylessRosterEntryActorGuids = new List<uint>();
            foreach(RosterEntry rosterEntry in m_Entries)
            {
                bool hasAnyMemories = false;
                ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(rosterEntry.ActorGuid);
                if(actorInstance != null)
                {
                    hasAnyMemories = actorInstance.GetMemoryInventory().GetNumberOfFilledSlots() > 0;
                }
                if (!hasAnyMemories)
                {
                    memorylessRosterEntryActorGuids.Add(rosterEntry.ActorGuid);
                }
            }

            if (memorylessRosterEntryActorGuids.Count > 0)
            {
                m_Entries.RemoveAll(rosterEntry => memorylessRosterEntryActorGuids.Contains(rosterEntry.ActorGuid));
            }
        }

        /// <summary>
        /// Drops entries that have a missing required actor, a missing class, a class with death
        /// chains or no quirk container, mismatched stress settings, or a later entry of the same
        /// class. isValidation only switches the error logs for most checks; the stress checks
        /// always log.
        /// </summary>
        public void RemoveInvalidRosterEntries(bool isValidation)
        {
            List<uint> invalidRosterEntryActorGuids = new List<uint>();
            // Caching the count holds because nothing is removed until after the loop.
            int rosterEntryCount = m_Entries.Count;
            for (int i = 0; i < rosterEntryCount; i++)
            {
                RosterEntry rosterEntry = m_Entries[i];

                bool isValidEntry = true;
                RosterStatusType rosterStatusType = rosterEntry.GetRosterStatus();
                // Only statuses flagged m_IsActorRequired need a live actor; entries in other
                // statuses pass this check without one.
                if (rosterStatusType.m_IsActorRequired)
                {
                    if (!SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetHasLibraryKey(rosterEntry.ActorGuid))
                    {
                        if (isValidation)
                        {
                            Debug.LogErrorFormat("Roster: Actor: No actor exists with guid: {0}", rosterEntry.ActorGuid);
                        }

                        isValidEntry = false;
                    }
                }

                // The class checks run even when the actor check already failed, so every problem
                // with an entry is reported.
                ActorDataClass rosterEntryActorDataClass = SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElement(rosterEntry.ActorClassId);
                if (rosterEntryActorDataClass != null)
                {
                    if (rosterEntryActorDataClass.m_DeathChainIds.Count > 0 ||
                        rosterEntryActorDataClass.m_DeathChainLootIds.Count > 0)
                    {
                        if (isValidation)
                        {
                            Debug.LogErrorFormat("Roster: Actor Class: {0} should not have m_DeathChainIds or m_DeathChainLootIds", rosterEntryActorDataClass.Id);
                        }

                        isValidEntry = false;
                    }

                    if (rosterEntryActorDataClass.QuirkContainerDefinition == null)
                    {
                        if (isValidation)
                        {
                            Debug.LogErrorFormat("Roster: Actor Class: {0} should have a quirk container", rosterEntryActorDataClass.Id);
                        }

                        isValidEntry = false;
                    }

                    // stress sanity checks
                    var stressMaxStatExists = rosterEntryActorDataClass.ActorDataStats.StatContainer.GetHasStat(ActorStatType.STRESS_MAX);
                    // A class must define both STRESS_MAX and at least one overstress, or neither
                    // of them.
                    if (stressMaxStatExists)
                    {
                        if (rosterEntryActorDataClass.Overstresses.Count == 0)
                        {
                            Debug.LogErrorFormat("Roster: Actor Class: {0} has stres max defined but no overstresses", rosterEntryActorDataClass.Id);
                            isValidEntry = false;
                        }
                    }
                    else if (rosterEntryActorDataClass.Overstresses.Count > 0)
                    {
                        Debug.LogErrorFormat("Roster: Actor Class: {0} has overstresses but no max stress defined", rosterEntryActorDataClass.Id);
                        isValidEntry = false;
                    }
                }
                else
                {
                    if(isValidation)
                    {
                        Debug.LogErrorFormat("Roster: Actor Data Class: {0} is missing", rosterEntry.ActorClassId);
                    }

                    isValidEntry = false;
                }

                // Only later entries are compared, so among duplicates of a class every entry
                // except the last is invalid. Example: class ids A, B, A drop the first A and keep
                // the second.
                for (int j = i + 1; j < rosterEntryCount; j++)
                {
                    RosterEntry checkRosterEntry = m_Entries[j];
                    if (rosterEntry.ActorClassId == checkRosterEntry.ActorClassId)
                    {
                        if(isValidation)
                        {
                            Debug.LogErrorFormat("Roster: Actor Data Class: {0} is duplicated in roster, removing actor guid {1}", rosterEntry.ActorClassId, rosterEntry.ActorGuid);
                        }

                        isValidEntry = false;
                    }
                }

                if (!isValidEntry)
                {
                    invalidRosterEntryActorGuids.Add(rosterEntry.m_ActorGuid);
                }
            }

            if (invalidRosterEntryActorGuids.Count > 0)
            {
                // Removal is by guid, so any entry sharing a guid with an invalid one is removed
                // as well.
                m_Entries.RemoveAll(rosterEntry => invalidRosterEntryActorGuids.Contains(rosterEntry.ActorGuid));
            }
        }

        /// <summary>
        /// Maps the resource index to its name and removes the first entry whose class id equals
        /// it; an unmatched name does nothing.
        /// </summary>
        public void RemoveUnusedActor(int actorIndex)
        {
            string resourceName = Singleton<ResourceDatabaseActors>.Instance.GetResourceNameAtIndex(actorIndex);

            int entryIndex = m_Entries.FindIndex(x => x.ActorClassId == resourceName);

            if (entryIndex < 0)
            {
                return;
            }

            m_Entries.RemoveAt(entryIndex);
        }

        /// <summary>
        /// Same index-to-name lookup, giving false when no entry matches.
        /// </summary>
        public bool IsActorReserve(int actorIndex)
        {
            string resourceName = Singleton<ResourceDatabaseActors>.Instance.GetResourceNameAtIndex(actorIndex);

            int entryIndex = m_Entries.FindIndex(x => x.ActorClassId == resourceName);

            if (entryIndex < 0)
            {
                return false;
            }

            return m_Entries[entryIndex].GetRosterStatus() == RosterStatusType.RESERVE;
        }

        /// <summary>
        /// True when the matching entry is either HIRE or HIRE_REPLACED.
        /// </summary>
        public bool IsActorHired(int actorIndex)
        {
            string resourceName = Singleton<ResourceDatabaseActors>.Instance.GetResourceNameAtIndex(actorIndex);

            int entryIndex = m_Entries.FindIndex(x => x.ActorClassId == resourceName);

            if (entryIndex < 0)
            {
                return false;
            }

            RosterStatusType entryStatus = m_Entries[entryIndex].GetRosterStatus();
            return (entryStatus == RosterStatusType.HIRE || entryStatus == RosterStatusType.HIRE_REPLACED);
        }

        /// <summary>
        /// True from the inn pass, or an inn entry by load, until the inn is exited.
        /// </summary>
        public bool IsReadyForInn()
        {
            return m_HasProcessedReplacementThisInn;
        }

        public IReadOnlyList<uint> GetActorGuids(RosterStatusType rosterStatusType)
        {
            // Orders party guids by front rank ascending. Guids with no actor sort after the
            // others, and the comparer returns 1 whenever either rank is unset.
            int CompareParyActorGuidsByRank(uint leftGuid, uint rightGuid)
            {
                ActorInstance leftActorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(leftGuid);
                ActorInstance rightActorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(rightGuid);

                if (leftActorInstance == null)
                {
                    return 1;
                }
                if (rightActorInstance == null)
                {
                    return -1;
                }

                if (leftActorInstance.GetIsRankSet() && rightActorInstance.GetIsRankSet())
                {
                    return leftActorInstance.GetFrontRank().CompareTo(rightActorInstance.GetFrontRank());
                }
                return 1;
            }

            // Orders IDLE guids by their class's m_RosterOrderPriority ascending, with missing
            // actors last.
            int CompareParyActorGuidsByRosterOrderPriority(uint leftGuid, uint rightGuid)
            {
                ActorInstance leftActorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(leftGuid);
                ActorInstance rightActorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(rightGuid);

                if (leftActorInstance == null)
                {
                    return 1;
                }
                if (rightActorInstance == null)
                {
                    return -1;
                }
                
                return leftActorInstance.ActorDataClass.m_RosterOrderPriority.CompareTo(rightActorInstance.ActorDataClass.m_RosterOrderPriority);
            }
            
            Comparison<uint> actorGuidComparer = null;
            

            if (rosterStatusType == RosterStatusType.PARTY)
            {
                actorGuidComparer = CompareParyActorGuidsByRank;
            }
            else if (rosterStatusType == RosterStatusType.IDLE)
            {
                actorGuidComparer = CompareParyActorGuidsByRosterOrderPriority;
            }
            
            // Other statuses keep roster order; List.Sort is not stable, so equal keys may not
            // keep roster order either.
            return GetActorGuids(checkRosterStatus => checkRosterStatus == rosterStatusType, actorGuidComparer);
        }

        public IReadOnlyList<uint> GetActorGuids(Predicate<RosterStatusType> rosterStatusPredicate)
        {
            return GetActorGuids(rosterStatusPredicate, null);
        }

        /// <summary>
        /// Collects matching guids in list order and sorts only when a comparer is given.
        /// </summary>
        private IReadOnlyList<uint> GetActorGuids(Predicate<RosterStatusType> rosterStatusPredicate, Comparison<uint> actorGuidComparer)
        {
            List<uint> actorGuids = new List<uint>();
            foreach (RosterEntry rosterEntry in m_Entries)
            {
                if (rosterStatusPredicate(rosterEntry.GetRosterStatus()))
                {
                    actorGuids.Add(rosterEntry.ActorGuid);
                }
            }

            if (actorGuidComparer != null)
            {
                actorGuids.Sort(actorGuidComparer);
            }

            return actorGuids;
        }

        public int GetStatusCount(RosterStatusType rosterStatus)
        {
            int statusCount = 0;
            foreach(RosterEntry rosterEntry in m_Entries)
            {
                if (rosterEntry.GetRosterStatus() == rosterStatus)
                {
                    ++statusCount;
                }
            }

            return statusCount;
        }

        /// <summary>
        /// First entry with this class id, or null.
        /// </summary>
        private RosterEntry GetRosterEntryByActorClassId(string actorClassId)
        {
            RosterEntry rosterEntry = null;
            foreach (RosterEntry checkRosterEntry in m_Entries)
            {
                if (checkRosterEntry.m_ActorClassId == actorClassId)
                {
                    rosterEntry = checkRosterEntry;
                    break;
                }
            }

            return rosterEntry;
        }

        /// <summary>
        /// First entry with this guid, or null.
        /// </summary>
        private RosterEntry GetRosterEntryByActorGuid(uint actorGuid)
        {
            RosterEntry rosterEntry = null;
            foreach (RosterEntry checkRosterEntry in m_Entries)
            {
                if (checkRosterEntry.m_ActorGuid == actorGuid)
                {
                    rosterEntry = checkRosterEntry;
                    break;
                }
            }

            return rosterEntry;
        }

        public bool GetIsActorInRoster(uint actorGuid)
        {
            for (int i = 0; i < m_Entries.Count; ++i)
            {
                if (m_Entries[i].m_ActorGuid == actorGuid)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches on class id, the check AddMissingHeroesToRoster uses to avoid adding a class
        /// twice.
        /// </summary>
        public bool GetIsActorInRoster(string actorClassId)
        {
            for (int i = 0; i < m_Entries.Count; ++i)
            {
                if (m_Entries[i].m_ActorClassId == actorClassId)
                {
                    return true;
                }
            }
            return false;

        }

        /// <summary>
        /// Hands out the entry through its read-only interface, or null when no entry has the guid.
        /// </summary>
        public IReadOnlyRosterEntry GetReadOnlyRosterEntryByActorGuid(uint actorGuid)
        {
            return GetRosterEntryByActorGuid(actorGuid);
        }

        public IReadOnlyRosterEntry GetReadOnlyRosterEntryByActorClassId(string actorClassId)
        {
            return GetRosterEntryByActorClassId(actorClassId);
        }

        /// <summary>
        /// Collects every entry whose source is this actor, such as heroes it captured or the hero
        /// whose place it took through Hire.
        /// </summary>
        public IReadOnlyList<IReadOnlyRosterEntry> GetReadOnlyRosterEntriesBySourceGuid(uint sourceActorGuid)
        {
            List<IReadOnlyRosterEntry> rosterEntries = new List<IReadOnlyRosterEntry>(m_Entries.Count);
            foreach (IReadOnlyRosterEntry rosterEntry in m_Entries)
            {
                if (rosterEntry.SourceActorGuid == sourceActorGuid)
                {
                    rosterEntries.Add(rosterEntry);
                }
            }

            return rosterEntries;
        }

        /// <summary>
        /// Changes each entry in fromStatus to toStatus and then passes its guid to the optional
        /// callback. Example: SetAllStatuses(IDLE, RESERVE) is how FillReserve moves every idle
        /// hero.
        /// </summary>
        public void SetAllStatuses(RosterStatusType fromStatus, RosterStatusType toStatus, Action<uint> onRosterStatusChanged = null)
        {
            foreach (RosterEntry rosterEntry in m_Entries)
            {
                if (rosterEntry.GetRosterStatus() == fromStatus)
                {
                    rosterEntry.SetRosterStatus(toStatus);

                    if (onRosterStatusChanged != null)
                    {
                        onRosterStatusChanged(rosterEntry.m_ActorGuid);
                    }
                }
            }
        }

        /// <summary>
        /// Aggregate of the party actors' data; its children change with PARTY membership through
        /// the status change handler.
        /// </summary>
        public DataContainer PartyActorsTotalDataContainer
        {
            get
            {
                return m_PartyActorsTotalDataContainer;
            }
        }
        /// <summary>
        /// The one container linked into each party actor's data while that actor is in PARTY.
        /// </summary>
        public DataContainer PartyPerActorDataContainer
        {
            get
            {
                return m_PartyPerActorDataContainer;
            }
        }
    }
}

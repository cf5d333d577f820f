/*
 * Keeps a run's travelogue as a list of chapters, each split into phases by game mode. Once
 * InitPreLoad has registered the event handlers, each handler filters its event and appends a
 * typed log entry to the newest chapter. A new chapter starts on entering a biome outside a load,
 * and OnGameModeEnterStart adds a phase to the current chapter. QueryRunLogChapter requests are
 * answered with the entries of one chapter. The chapter list is the state written and read by
 * SaveToJson and LoadFromJson, and Destroy removes the handlers again.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Campaign;
using Assets.Code.Campaign.Events;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inn;
using Assets.Code.Inn.Events;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Map.Events;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Generation.Biome.Events;
using Assets.Code.Quirk;
using Assets.Code.Quirk.Events;
using Assets.Code.Run.Events;
using Assets.Code.Run.Queries;
using Assets.Code.Source;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using RedExternal;
using UnityEngine;

namespace Assets.Code.Run
{
    public class RunLogManager : IRunSaveFileTarget
    {
        /// <summary>
        /// Ordered oldest to newest, and the last element is the current chapter. CurrentChapter
        /// creates the first element on demand, so handlers can write even before any biome has
        /// been entered.
        /// </summary>
        private List<RunLogChapter> m_Chapters;

        public RunLogManager()
        {
            this.m_Chapters = new List<RunLogChapter>();
        }

        /// <summary>
        /// Handlers stay registered from here until Destroy, so this must run before the run's
        /// events are raised if they are to be logged.
        /// </summary>
        public void InitPreLoad()
        {
            this.AddEventListeners();
        }

        public void InitPostLoad()
        {
        }

        public void Destroy()
        {
            this.RemoveEventListeners();
        }

        /// <summary>
        /// EventRosterEntryStatusChanged gets two handlers: one logs reserve-to-party moves and the
        /// other logs a bounty hunter leaving the party. Both run for every status change, and each
        /// filters its own case.
        /// </summary>
        private void AddEventListeners()
        {
            EventManager.AddListener<EventQuirkAdded>(this.Handle_QuirkAdded, false, 0);
            EventManager.AddListener<EventQuirkRemoved>(this.Handle_QuirkRemoved, false, 0);
            EventManager.AddListener<EventEnterBiome>(this.Handle_EnterBiome, false, 0);
            EventManager.AddListener<EventInnStateChanged>(this.Handle_InnStateChanged, false, 0);
            EventManager.AddListener<EventBiomeGoalFinished>(this.Handle_EventBiomeGoalFinished, false, 0);
            EventManager.AddListener<EventRosterEntryStatusChanged>(this.Handle_EventRosterEntryStatusChanged, false, 0);
            EventManager.AddListener<EventActorDeath>(this.Handle_EventActorDeath, false, 0);
            EventManager.AddListener<EventActorOverstress>(this.Handle_EventActorOverstress, false, 0);
            EventManager.AddListener<EventRosterEntryStatusChanged>(this.HandleEventRosterEntryStatusChanged, false, 0);
            EventManager.AddListener<EventRunGoalCompleted>(this.Handle_EventRunGoalCompleted, false, 0);
            EventManager.AddListener<EventCompleteBiome>(this.HandleBiomeComplete, false, 0);
            EventManager.AddListener<QueryRunLogChapter>(this.HandleQueryRunLogChapter, false, 0);
        }

        /// <summary>
        /// Each handler added in AddEventListeners is removed here with the same method, so the two
        /// lists must change together.
        /// </summary>
        private void RemoveEventListeners()
        {
            EventManager.RemoveListener<EventQuirkAdded>(this.Handle_QuirkAdded);
            EventManager.RemoveListener<EventQuirkRemoved>(this.Handle_QuirkRemoved);
            EventManager.RemoveListener<EventEnterBiome>(this.Handle_EnterBiome);
            EventManager.RemoveListener<EventInnStateChanged>(this.Handle_InnStateChanged);
            EventManager.RemoveListener<EventBiomeGoalFinished>(this.Handle_EventBiomeGoalFinished);
            EventManager.RemoveListener<EventRosterEntryStatusChanged>(this.Handle_EventRosterEntryStatusChanged);
            EventManager.RemoveListener<EventActorDeath>(this.Handle_EventActorDeath);
            EventManager.RemoveListener<EventActorOverstress>(this.Handle_EventActorOverstress);
            EventManager.RemoveListener<EventRosterEntryStatusChanged>(this.HandleEventRosterEntryStatusChanged);
            EventManager.RemoveListener<EventRunGoalCompleted>(this.Handle_EventRunGoalCompleted);
            EventManager.RemoveListener<EventCompleteBiome>(this.HandleBiomeComplete);
            EventManager.RemoveListener<QueryRunLogChapter>(this.HandleQueryRunLogChapter);
        }

        private void Handle_QuirkAdded(EventQuirkAdded quirkAddedEvt)
        {
            // Quirks whose source is another quirk or debug are ignored, as are actors outside the
            // roster, so only roster members' quirks from other sources reach the log.
            if (quirkAddedEvt.m_SourceType != SourceType.QUIRK && quirkAddedEvt.m_SourceType != SourceType.DEBUG && CampaignBhv.Instance.Roster.GetIsActorInRoster(quirkAddedEvt.m_ActorGuid))
            {
                SourceType sourceType = quirkAddedEvt.m_SourceType;
                String sourceId = quirkAddedEvt.m_SourceId;
                // A skill-caused quirk is credited to the casting actor when that actor can still
                // be found: the source becomes SKILL_ACTOR and the source id becomes the caster's
                // ActorDataId. Otherwise the event's own source is kept.
                if (sourceType == SourceType.SKILL)
                {
                    ActorInstance casterActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(quirkAddedEvt.m_SourceActorGuid);
                    if (casterActor != null)
                    {
                        sourceType = SourceType.SKILL_ACTOR;
                        sourceId = casterActor.ActorDataId;
                    }
                }
                ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(quirkAddedEvt.m_ActorGuid);
                // If the affected actor is no longer in the library, nothing is logged.
                if (actor != null)
                {
                    this.CurrentChapter.AddEntry(new RunLogEntry.QuirkLogEntry(ActorLogData.Create(actor), SingletonMonoBehaviour<Library<string, QuirkDefinition>>.Instance.GetLibraryElement(quirkAddedEvt.m_QuirkId), sourceType, sourceId));
                }
            }
        }

        private void Handle_QuirkRemoved(EventQuirkRemoved obj)
        {
            // Only removals made at the inn are logged, and only when the quirk is a disease;
            // other removals leave no entry.
            if (obj.m_Source == SourceType.INN)
            {
                QuirkDefinition quirkDefinition = SingletonMonoBehaviour<Library<string, QuirkDefinition>>.Instance.GetLibraryElement(obj.m_QuirkId);
                if (quirkDefinition != null && quirkDefinition.IsDisease)
                {
                    ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(obj.m_ActorGuid);
                    this.CurrentChapter.AddEntry(new RunLogEntry.DiseaseRemoveLogEntry(ActorLogData.Create(actor), obj.m_QuirkId, obj.m_Source, obj.m_SourceId));
                }
            }
        }

        private void Handle_EnterBiome(EventEnterBiome enterBiomeEvt)
        {
            // Chapters are not added while loading, so restoring a save does not create an empty
            // extra chapter.
            if (!enterBiomeEvt.m_IsLoad)
            {
                this.AddChapter();
            }
        }

        private void Handle_InnStateChanged(EventInnStateChanged innStateChangedEvent)
        {
            // Only entering the inn's START state writes entries; every other inn state change is
            // ignored.
            if (innStateChangedEvent.m_ToInnState == InnState.START)
            {
                UnityEngine.Debug.Log("Run Log Inn State Entry");
                RedDebug.Log(TextBasedEditorPrefsBaseType.RUN_TAG, "Run Log Inn State Entry", null);
                // The trophy check fails when the next region is the end region, it requires a stage
                // coach item slot type, and the run has no slot of that type.
                bool trophyCheckFailed = false;
                if (RunBhv.Instance.RunManager.GetIsNextBiomeEndBiome())
                {
                    ItemSlotType endBiomeRequiredStageCoachItemSlotType = RunBhv.Instance.GetEndBiomeRequiredStageCoachItemSlotType();
                    if (endBiomeRequiredStageCoachItemSlotType != null && RunBhv.Instance.GetItemSlotCount(endBiomeRequiredStageCoachItemSlotType) == 0)
                    {
                        trophyCheckFailed = true;
                    }
                }
                // The party wipe check comes first, so an empty party gives the party-wipe end
                // entry even when the trophy check also failed. At most one end entry is written
                // per inn visit.
                if (CampaignBhv.Instance.Roster.GetActorGuids(RosterStatusType.PARTY).Count == 0)
                {
                    this.CurrentChapter.AddEntry(new RunLogEntry.EndRunLogEntry("inn_end_run_travelogue_entry_party_wipe"));
                }
                else
                {
                    if (trophyCheckFailed)
                    {
                        this.CurrentChapter.AddEntry(new RunLogEntry.EndRunLogEntry("inn_end_run_travelogue_entry_no_trophy"));
                    }
                    else
                    {
                        // The normal inn visit: one entry for the inn, then one per bonus in event
                        // order. A null bonus list gives the inn entry alone.
                        this.CurrentChapter.AddEntry(new RunLogEntry.InnLogEntry(innStateChangedEvent.m_InnDefinition));
                        if (innStateChangedEvent.m_InnBonusDefinitions != null)
                        {
                            foreach (InnBonusDefinition innBonusDefinition in innStateChangedEvent.m_InnBonusDefinitions)
                            {
                                this.CurrentChapter.AddEntry(new RunLogEntry.InnBonusLogEntry(innBonusDefinition));
                            }
                        }
                    }
                }
            }
        }

        private void Handle_EventBiomeGoalFinished(EventBiomeGoalFinished obj)
        {
            // The entry's success flag is true only for the COMPLETED state; any other finished
            // state is logged as not achieved.
            this.CurrentChapter.AddEntry(new RunLogEntry.BiomeGoalLogEntry(obj.m_BiomeGoal, obj.m_BiomeGoalState == BiomeGoalState.COMPLETED, obj.m_BiomeGoalReward));
        }

        private void Handle_EventRosterEntryStatusChanged(EventRosterEntryStatusChanged obj)
        {
            // Only a move from reserve into the party is logged here.
            if (obj.m_FromRosterStatus == RosterStatusType.RESERVE && obj.m_ToRosterStatus == RosterStatusType.PARTY)
            {
                ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(obj.m_ActorGuid);
                this.CurrentChapter.AddEntry(new RunLogEntry.ReserveLogEntry(ActorLogData.Create(actor)));
            }
        }

        private void Handle_EventActorDeath(EventActorDeath obj)
        {
            ActorInstance dyingActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(obj.m_DyingActorGuid);
            // Party members give a hero death entry only if their class is populated in the
            // roster. Anyone outside the party gives a boss kill entry only if their class has the
            // "boss_travelogue" tag.
            if (CampaignBhv.Instance.Roster.GetIsActorInParty(obj.m_DyingActorGuid))
            {
                if (dyingActor.ActorDataClass.IsPopulateInRoster)
                {
                    List<ActorLogData> killingActors = new List<ActorLogData>();
                    // Each killer guid is turned into log data in the order the event lists them.
                    foreach (uint killingActorGuid in obj.m_KillingActorGuids)
                    {
                        killingActors.Add(ActorLogData.Create(SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(killingActorGuid)));
                    }
                    string sourceId = null;
                    // Only the first source id is kept; an empty list leaves the source id null.
                    if (obj.m_SourceIds.Count > 0)
                    {
                        sourceId = ListUtils.First<string>(obj.m_SourceIds);
                    }
                    this.CurrentChapter.AddEntry(new RunLogEntry.HeroDeathLogEntry(ActorLogData.Create(dyingActor), killingActors, obj.m_SourceType, sourceId));
                }
            }
            else
            {
                if (dyingActor.ActorDataClass != null && dyingActor.ActorDataClass.ContainsTag("boss_travelogue"))
                {
                    List<ActorLogData> killingActors = new List<ActorLogData>();
                    foreach (uint killingActorGuid in obj.m_KillingActorGuids)
                    {
                        killingActors.Add(ActorLogData.Create(SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(killingActorGuid)));
                    }
                    string sourceId = null;
                    if (obj.m_SourceIds.Count > 0)
                    {
                        sourceId = ListUtils.First<string>(obj.m_SourceIds);
                    }
                    this.CurrentChapter.AddEntry(new RunLogEntry.BossKillLogEntry(ActorLogData.Create(dyingActor), killingActors, obj.m_SourceType, sourceId));
                }
            }
        }

        private void Handle_EventActorOverstress(EventActorOverstress obj)
        {
            // Only the overstress definition with id "meltdown" is logged; other overstress
            // outcomes are ignored.
            if (obj.m_OverstressDefinition.m_Id == "meltdown")
            {
                this.CurrentChapter.LogMeltdown(obj.m_ActorGuid);
            }
        }

        /// <summary>
        /// Answers with the entries of one chapter. A null chapter index means the current one. A
        /// negative index counts back from the current one, and a non-negative index is taken from
        /// the start.
        /// </summary>
        private void HandleQueryRunLogChapter(QueryRunLogChapter query)
        {
            RunLogChapter runLogChapter = this.CurrentChapter;
            if (query.m_Chapter != null)
            {
                if (query.m_Chapter < 0)
                {
                    // With 4 chapters, -1 gives index 4 - 1 - 1 = 2, the chapter before the
                    // current one. 0 would give the current one, index 3.
                    runLogChapter = this.m_Chapters[this.m_Chapters.Count - 1 + query.m_Chapter.Value];
                }
                else
                {
                    if (query.m_Chapter < this.m_Chapters.Count)
                    {
                        runLogChapter = this.m_Chapters[query.m_Chapter.Value];
                    }
                    else
                    {
                        // For a too-large index, the error is logged and the query falls back to
                        // the current chapter.
                        UnityEngine.Debug.LogError("RunLogManager: Trying to query chapter that does not exist");
                    }
                }
            }
            query.Add(runLogChapter.GetAllEntries());
        }

        private void HandleEventRosterEntryStatusChanged(EventRosterEntryStatusChanged obj)
        {
            ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(obj.m_ActorGuid);
            // Logs a hire's return only when the actor's class id is "bounty_hunter" and it moves
            // from the party to idle.
            if (actor.ActorDataClass != null && actor.ActorDataClass.Id == "bounty_hunter" && obj.m_FromRosterStatus == RosterStatusType.PARTY && obj.m_ToRosterStatus == RosterStatusType.IDLE)
            {
                ActorInstance returningActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(obj.m_ActorGuid);
                this.CurrentChapter.AddEntry(new RunLogEntry.HireReturnLogEntry(ActorLogData.Create(returningActor)));
            }
        }

        private void Handle_EventRunGoalCompleted(EventRunGoalCompleted obj)
        {
            ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(obj.m_ActorGuid);
            RunGoalDefinition runGoal = SingletonMonoBehaviour<Library<string, RunGoalDefinition>>.Instance.GetLibraryElement(obj.m_RunGoalId);
            // The completion is logged only if the actor is found and the completed goal is the
            // same definition object the actor holds as its run goal.
            if (actor != null && actor.RunGoal == runGoal)
            {
                this.CurrentChapter.AddEntry(new RunLogEntry.RunGoalCompleteLogEntry(ActorLogData.Create(actor), obj.m_RunGoalId));
            }
        }

        private void HandleBiomeComplete(EventCompleteBiome evnt)
        {
            this.CurrentChapter.AddEntry(new RunLogEntry.BiomeCompleteLogEntry(evnt.m_BiomeType.m_SubType));
        }

        public JToken SaveToJson()
        {
            // Field-by-field serialization of this manager; the chapter list is its only field.
            return JsonSerializationUtils.PerFieldToJson<RunLogManager>(this);
        }

        public void LoadFromJson(JObject data)
        {
            // Overwrites fields from the saved data, so this replaces the chapters built since
            // construction.
            JsonSerializationUtils.PerFieldApplyTo<RunLogManager>(this, data);
        }

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            // On a load the restored chapters already hold their phases, so a phase is added only
            // for a fresh mode entry.
            if (!isLoad)
            {
                RunLogChapter currentChapter = this.CurrentChapter;
                if (currentChapter != null)
                {
                    currentChapter.AddPhase(enteringGameMode);
                }
            }
        }

        /// <summary>
        /// The new chapter opens straight away with a phase for the mode that is active now. The
        /// CurrentChapter read below cannot recurse, because the list is no longer empty.
        /// </summary>
        private void AddChapter()
        {
            this.m_Chapters.Add(new RunLogChapter());
            this.CurrentChapter.AddPhase(GameModeMgr.CurrentMode);
        }

        /// <summary>
        /// Editor context-menu helper that switches the game mode to driving.
        /// </summary>
        [ContextMenu("Set Mode - Driving")]
        public void Debug_SetModeDriving()
        {
            UnityEngine.Debug.Log("Set To Driving : Debug_SetModeDriving");
            Singleton<GameModeMgr>.Instance.SetMode(GameModeType.DRIVING, false, null, null);
        }

        /// <summary>
        /// Editor context-menu helper that switches the game mode to combat.
        /// </summary>
        [ContextMenu("Set Mode - Combat")]
        public void Debug_SetModeCombat()
        {
            Singleton<GameModeMgr>.Instance.SetMode(GameModeType.COMBAT, false, null, null);
        }

        [ContextMenu("Get Logs Test")]
        public void GetLogsTest()
        {
            // Reads the first (occurrence 0) inn phase of the current chapter and logs how many
            // entries it has.
            IReadOnlyList<RunLogEntry.RunLogEntryBase> phaseEntries = this.CurrentChapter.GetPhaseEntries(GameModeType.INN, 0);
            UnityEngine.Debug.Log(String.Format("Retrieved {0} entries", phaseEntries.Count));
        }

        /// <summary>
        /// Never returns null: an empty chapter list gets a new chapter first, so every handler has
        /// a chapter to write to.
        /// </summary>
        private RunLogChapter CurrentChapter
        {
            get
            {
                if (ListUtils.IsEmpty<RunLogChapter>(this.m_Chapters))
                {
                    this.AddChapter();
                }
                return ListUtils.Last<RunLogChapter>(this.m_Chapters);
            }
        }
    }
}

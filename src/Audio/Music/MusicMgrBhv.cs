/*
 * Runs the game's music through FMOD. It picks and starts one tracked music event for each game
 * mode, stops it, and pushes parameter changes into it as combat, story, run-value and menu events
 * arrive. Entering a mode takes two calls: GameModeEnterAsyncPreStart can hold a driving-to-combat
 * switch until the driving track has finished, and OnGameModeEnterStart then picks the track from
 * the biome, battle-config and combat-source tables. Mode and menu music go through
 * HandleMusicChange, Play and Stop, which share m_curEventRef as the current track and
 * m_savedMusicState as one saved timeline position that lets driving music resume after combat.
 * Story engage events play a combat track and a snapshot directly through AudioMgr instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Actor;
using Assets.Code.Actor.Queries;
using Assets.Code.Audio.Events;
using Assets.Code.Combat;
using Assets.Code.Combat.Events;
using Assets.Code.Combat.Presentation;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.Story.Events;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using FMOD.Studio;
using FMODUnity;
using LoadingSequencer.Src;
using RedExternal;
using UnityEngine;

namespace Assets.Code.Audio.Music
{
    public partial class MusicMgrBhv : SingletonMonoBehaviour<MusicMgrBhv>, IGameModeEnterAsyncPreStart, IGameModeEnterStart
    {
        private const string DARK_PARAM_NAME = "dark";

        private const string FOCUS_PARAM_NAME = "focus";

        private const string VALLEY_HOMESTEAD_FOCUS_PARAM_NAME = "valley_homestead_focus";

        private const string MAIN_MENU_MUSIC_PARAM_NAME = "title_hit";

        private const string BATTLE_INTENSITY_PARAM_NAME = "battle_intensity";

        private const string BATTLE_RESULTS_1_PARAM_NAME = "battle_stats_1";

        private const string BATTLE_RESULTS_2_PARAM_NAME = "battle_stats_2";

        /// <summary>
        /// Combat and driving tracks both use an "end" parameter, and each use has its own
        /// constant. The value 1 is written when combat results close or driving music is ended,
        /// and 0 whenever mode parameters are built.
        /// </summary>
        private const string BATTLE_END_PARAM_NAME = "end";

        private const string DRIVING_END_PARAM_NAME = "end";

        private const string FINAL_BOSS_MUSIC_PARAM_NAME = "final_boss_music";

        /// <summary>
        /// This is an FMOD snapshot path, resolved to an event reference on each story engage
        /// event; if it does not resolve, that handler changes nothing.
        /// </summary>
        private static readonly string COMBAT_STORY_NODE_ENGAGE_SNAPSHOT_NAME = "snapshot:/combat_story_node_engage";

        [SerializeField]
        private EventReference m_mainMenuEventRef;

        [SerializeField]
        private EventReference m_innEventRef;

        [SerializeField]
        private EventReference m_finalBossEventRef;

        [SerializeField]
        private EventReference m_gameResultsVictoryEventRef;

        [SerializeField]
        private EventReference m_gameResultsVictoryOutroEventRef;

        [SerializeField]
        [Tooltip("One track for each stage of map progress.")]
        private EventReference[] m_altarOfHopeEventRefs;

        /// <summary>
        /// Read on ALTAR_OF_HOPE entry to choose one entry of m_altarOfHopeEventRefs.
        /// </summary>
        [SerializeField]
        private ScriptableFloatParameter m_altarOfHopeProgressParam;

        [SerializeField]
        private BiomeMusic[] m_biomeMusics;

        [SerializeField]
        private BattleConfigMusicOverride[] m_battleConfigMusicOverrides;

        [SerializeField]
        private CombatSourceMusicOverride[] m_combatSourceMusicOverrides;

        /// <summary>
        /// Resource actor names in phase order. The index of the first enemy whose name is found
        /// here is sent as the final_boss_music value.
        /// </summary>
        [SerializeField]
        private string[] m_finalBossPhaseResourceActorNames;

        /// <summary>
        /// The track this class treats as playing. Play and story ToCombat set it; Stop and
        /// HandleEventEndDrivingMusic reset it to an empty reference. Most parameter updates target
        /// only this reference.
        /// </summary>
        private EventReference m_curEventRef;

        /// <summary>
        /// A single slot for a timeline position saved by Stop(true). It is read and cleared on
        /// entering DRIVING or HERO_SELECT, and each later save overwrites it.
        /// </summary>
        private SavedMusicState m_savedMusicState;

        /// <summary>
        /// Set when driving music has been told to end; GameModeEnterAsyncPreStart clears it once
        /// that track no longer plays.
        /// </summary>
        private bool m_waitForMusicEndOnCombatTransition = false;

        /// <summary>
        /// Returns the serialized array itself, so callers see and share the same elements.
        /// </summary>
        public BattleConfigMusicOverride[] BattleConfigMusicOverrides
        {
            get { return m_battleConfigMusicOverrides; }
        }

        #region Lifecycle

        [RunInMainThread]
        protected override void Initialize()
        {
            base.Initialize();
            // Listeners are added after base initialization and removed in DoShutdown before base
            // shutdown, so the handlers below run between those two points.
            AddListeners();
        }

        protected override void DoShutdown()
        {
            RemoveListeners();

            base.DoShutdown();
        }

        private void AddListeners()
        {
            EventManager.AddListener<EventCombatPresentationStateChanged>(HandleEventCombatPresentationStateChanged,
                false, -1000);
            EventManager.AddListener<EventCombatResultsStateChanged>(HandleEventCombatResultsStateChanged, false, -1000);
            EventManager.AddListener<EventEndDrivingMusic>(HandleEventEndDrivingMusic, false, -1000);
            EventManager.AddListener<EventRunValueChanged>(HandleEventRunValueChanged, false, -1000);
            EventManager.AddListener<EventStoryEngageStateChanged>(HandleEventStoryEngageStateChanged, false, -1000);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventCombatPresentationStateChanged>(HandleEventCombatPresentationStateChanged);
            EventManager.RemoveListener<EventCombatResultsStateChanged>(HandleEventCombatResultsStateChanged);
            EventManager.RemoveListener<EventEndDrivingMusic>(HandleEventEndDrivingMusic);
            EventManager.RemoveListener<EventRunValueChanged>(HandleEventRunValueChanged);
            EventManager.RemoveListener<EventStoryEngageStateChanged>(HandleEventStoryEngageStateChanged);
        }

        #endregion

        #region IGameModeEnterAsyncPreStart Methods

        /// <summary>
        /// Returns false only for a DRIVING to COMBAT switch when an end was requested, the biome's
        /// driving track has an end parameter and that track still plays. Once the track has
        /// stopped, the flag is cleared and true is returned. Every other case returns true and
        /// leaves the flag as it is, including a missing biome entry.
        /// </summary>
        public bool GameModeEnterAsyncPreStart(GameModeType previousGameMode, GameModeType nextGameMode, bool isLoad)
        {
            // With no end requested, the transition is never held.
            if (!m_waitForMusicEndOnCombatTransition) return true;

            if (ReferenceEquals(previousGameMode, GameModeType.DRIVING) &&
                ReferenceEquals(nextGameMode, GameModeType.COMBAT))
            {
                BiomeType activeBiomeType = RunBhv.ActiveBiome;
                BiomeMusic biomeMusic = FindBiomeMusic(activeBiomeType);
                if (biomeMusic == null)
                {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                        $"Couldn't get biome music for \"{activeBiomeType}\" biome to check if game mode enter is ready.",
                        gameObject);
                    return true;
                }

                if (!biomeMusic.m_drivingMusicHasEndParam) return true;

                // Checks for any playing instance of the driving event rather than m_curEventRef,
                // which HandleEventEndDrivingMusic has already emptied.
                if (!AudioEventUtils.IsEventPlaying(biomeMusic.m_drivingEventRef))
                {
                    m_waitForMusicEndOnCombatTransition = false;
                    return true;
                }

                return false;
            }

            return true;
        }

        #endregion

        #region IGameModeEnterStart Methods

        /// <summary>
        /// Picks the music of the mode being entered. Driving resumes its track where it was saved
        /// on the way into combat; combat saves the position of what was playing. Modes not named
        /// here keep the current music.
        /// </summary>
        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (ReferenceEquals(enteringGameMode, GameModeType.DRIVING)
                || ReferenceEquals(enteringGameMode, GameModeType.HERO_SELECT))
            {
                BiomeType activeBiomeType = RunBhv.ActiveBiome;
                BiomeMusic biomeMusic = FindBiomeMusic(activeBiomeType);
                if (biomeMusic == null)
                {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                        $"Couldn't find {nameof(BiomeMusic)} for \"{activeBiomeType}\" biome to play on entering {enteringGameMode}.", gameObject);
                    return;
                }

                // Example: entering COMBAT saves the driving track at 42000 ms. Returning to the
                // same biome's driving track resumes at 42000, while a different biome's track
                // starts at 0. The saved state is dropped either way, so it is used at most once.
                int timelinePosition = 0;
                if (m_savedMusicState != null && m_savedMusicState.m_eventRef.Guid == biomeMusic.m_drivingEventRef.Guid)
                {
                    timelinePosition = m_savedMusicState.m_timelinePosition;
                }
                m_savedMusicState = null;

                // Mode parameters are always passed here, so Play builds the ParamData that
                // carries the timeline position. If the same driving track is already current and
                // playing, nothing restarts.
                HandleMusicChange(new PlayMusicParams(biomeMusic.m_drivingEventRef, MakeGameModeParams(enteringGameMode), timelinePosition));
            }
            else if (ReferenceEquals(enteringGameMode, GameModeType.COMBAT))
            {
                // Play is asked to save the outgoing track's position. If FindCombatEventRef
                // yields an empty reference, HandleMusicChange stops the current music and still
                // saves its position.
                HandleMusicChange(new PlayMusicParams(FindCombatEventRef(), MakeGameModeParams(GameModeType.COMBAT),
                    saveCurrentTimelinePosition: true));
            }
            else if (ReferenceEquals(enteringGameMode, GameModeType.INN))
            {
                // With no parameters, Play passes no ParamData, so the inn track starts without
                // parameter values from this class.
                HandleMusicChange(new PlayMusicParams(m_innEventRef));
            }
            else if (ReferenceEquals(enteringGameMode, GameModeType.ALTAR_OF_HOPE))
            {
                if (ArrayUtils.IsNullOrEmpty(m_altarOfHopeEventRefs))
                {
                    return;
                }

                // Progress runs from 0 to 1 over the map; each track covers an equal share of it.
                int stage = Mathf.FloorToInt(m_altarOfHopeProgressParam.value * m_altarOfHopeEventRefs.Length);
                // Example with three tracks: progress 0.5 gives floor(1.5) = 1, the second track;
                // progress 1.0 gives 3, which is clamped to 2, the last track. Negative progress
                // clamps to 0.
                stage = Mathf.Clamp(stage, 0, m_altarOfHopeEventRefs.Length - 1);
                HandleMusicChange(new PlayMusicParams(m_altarOfHopeEventRefs[stage]));
            }
        }

        #endregion

        /// <summary>
        /// The combat track: a battle config override first, then a combat source override, then
        /// the active biome's combat track. A null reference when none applies.
        /// </summary>
        private EventReference FindCombatEventRef()
        {
            // Without a combat scenario, only the biome fallback below is tried.
            CombatScenarioData combatScenarioData = RunBhv.Instance.CombatScenarioData;
            if (combatScenarioData != null)
            {
                if (combatScenarioData.CurrentBattleConfiguration != null)
                {
                    BattleConfigMusicOverride battleConfigMusicOverride = FindBattleConfigMusicOverride(combatScenarioData.CurrentBattleConfiguration.m_Id);
                    if (battleConfigMusicOverride != null)
                    {
                        return battleConfigMusicOverride.m_eventRef;
                    }
                }

                CombatSourceMusicOverride combatSourceMusicOverride = FindCombatSourceMusicOverride(combatScenarioData.m_LoadedFrom);
                if (combatSourceMusicOverride != null)
                {
                    return combatSourceMusicOverride.m_eventRef;
                }
            }

            BiomeMusic biomeMusic = FindBiomeMusic(RunBhv.ActiveBiome);
            // The default EventReference is empty (IsNull), and HandleMusicChange treats that as a
            // request to stop.
            return biomeMusic != null ? biomeMusic.m_combatEventRef : new EventReference();
        }

        /// <summary>
        /// Asks AudioEventUtils whether the event held in m_curEventRef is playing.
        /// </summary>
        public bool IsCurrentEventPlaying()
        {
            return AudioEventUtils.IsEventPlaying(m_curEventRef);
        }

        #region Update Logic

        /// <summary>
        /// At the start of each turn of a final boss combat, this re-sends the combat mode
        /// parameters, which for that fight are only final_boss_music. GetFinalBossPhase rescans
        /// the enemy team each time, so the value follows the boss actor present on that turn.
        /// </summary>
        private void HandleEventCombatPresentationStateChanged(EventCombatPresentationStateChanged evt)
        {
            if (evt.m_ToState == CombatPresentationState.START_TURN)
            {
                if (AudioConditionUtils.IsFinalBossCombat(RunBhv.Instance.CombatScenarioData.CurrentBattleConfiguration
                        .m_Id))
                {
                    KeyValuePair<string, float>[] paramPairs = MakeGameModeParams(GameModeType.COMBAT);
                    if (!AudioMgr.Instance.TrySetParams(m_curEventRef,
                            new AudioMgr.ParamData(paramPairs)))
                    {
                        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                            $"Couldn't set \"{string.Join(",", paramPairs)}\" parameters for final boss music \"{m_curEventRef}\".",
                            gameObject);
                    }
                }
            }
        }

        /// <summary>
        /// Enter picks one of the two results parameters from the battle intensity, and Exit sets
        /// the battle end parameter. Any other state sends nothing.
        /// </summary>
        private void HandleEventCombatResultsStateChanged(EventCombatResultsStateChanged evt)
        {
            KeyValuePair<string, float>[] paramPairs = null;

            if (evt.m_state == EventCombatResultsStateChanged.State.Enter)
            {
                // Example: an intensity of 0.6 sets battle_stats_1 to 1, while an intensity of 1
                // or more sets battle_stats_2.
                string battleResultsParamName = MusicUtils.BattleIntensity < 1
                    ? BATTLE_RESULTS_1_PARAM_NAME
                    : BATTLE_RESULTS_2_PARAM_NAME;
                paramPairs = new []
                {
                    MakeEventParam(battleResultsParamName, 1)
                };
            }
            else if (evt.m_state == EventCombatResultsStateChanged.State.Exit)
            {
                paramPairs = new[]
                {
                    MakeEventParam(BATTLE_END_PARAM_NAME, 1)
                };
            }

            if (paramPairs != null)
            {
                // Written only while the current track plays, so a results screen without music
                // makes no call.
                if(!m_curEventRef.IsNull
                   && AudioEventUtils.IsEventPlaying(m_curEventRef))
                    if (!AudioMgr.Instance.TrySetParams(m_curEventRef,
                            new AudioMgr.ParamData(paramPairs)))
                    {
                        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                            $"Couldn't set results parameters \"{string.Join(",", paramPairs)}\" for combat music \"{m_curEventRef}\".",
                            gameObject);
                    }
            }
        }

        /// <summary>
        /// Tells the current driving track to finish by writing end = 1, then empties m_curEventRef
        /// without releasing the track. Later Stop and Play calls therefore leave it alone. The
        /// wait flag makes the next driving-to-combat switch hold until the track has stopped.
        /// </summary>
        private void HandleEventEndDrivingMusic(EventEndDrivingMusic evt)
        {
            BiomeType activeBiomeType = RunBhv.ActiveBiome;
            BiomeMusic biomeMusic = FindBiomeMusic(activeBiomeType);
            if (biomeMusic == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"Couldn't find biome music to end for \"{activeBiomeType}\".", gameObject);
                return;
            }

            if (!biomeMusic.m_drivingMusicHasEndParam)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"Expected driving music for \"{activeBiomeType}\" biome to have 'end' parameter.", gameObject);
                return;
            }

            // Acts only when the biome's driving track is the current one (compared by GUID) and
            // still playing; otherwise the flag is not set.
            if (biomeMusic.m_drivingEventRef.Guid == m_curEventRef.Guid
                && AudioEventUtils.IsEventPlaying(m_curEventRef))
            {
                KeyValuePair<string, float>[] paramPairs = new[] { MakeEventParam(DRIVING_END_PARAM_NAME, 1) };
                if (!AudioMgr.Instance.TrySetParams(m_curEventRef,
                        new AudioMgr.ParamData(paramPairs)))
                {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                        $"Couldn't set driving music param \"{string.Join(",", paramPairs)}\" for stopping.", gameObject);
                }

                m_curEventRef = new EventReference();
                m_waitForMusicEndOnCombatTransition = true;
            }
        }

        /// <summary>
        /// On a TORCH run value change, rebuilds the current mode's parameters and writes them to
        /// the playing track. Only DRIVING and COMBAT produce parameters here.
        /// </summary>
        private void HandleEventRunValueChanged(EventRunValueChanged evt)
        {
            if (ReferenceEquals(evt.m_RunValueType, RunValueType.TORCH))
            {
                GameModeType currentGameModeType = GameModeMgr.CurrentMode;

                if(!m_curEventRef.IsNull
                   && AudioEventUtils.IsEventPlaying(m_curEventRef))
                {
                    KeyValuePair<string, float>[] paramPairs = null;
                    if (ReferenceEquals(currentGameModeType, GameModeType.DRIVING))
                        paramPairs = MakeGameModeParams(GameModeType.DRIVING);
                    else if (ReferenceEquals(currentGameModeType, GameModeType.COMBAT))
                        paramPairs = MakeGameModeParams(GameModeType.COMBAT);

                    // In combat outside a final boss fight, this also writes battle_stats_1,
                    // battle_stats_2 and end back to 0.
                    if (paramPairs != null)
                    {
                        if (!AudioMgr.Instance.TrySetParams(m_curEventRef,
                                new AudioMgr.ParamData(paramPairs)))
                        {
                            RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                                $"Couldn't set parameters \"{string.Join(",", paramPairs)}\" for music \"{m_curEventRef}\".",
                                gameObject);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Engaging starts the combat track and the engage snapshot alongside the current music.
        /// ToCombat makes that combat track current. ToDriving writes end to the combat track and
        /// stops the snapshot.
        /// </summary>
        private void HandleEventStoryEngageStateChanged(EventStoryEngageStateChanged evt)
        {
            CombatSource combatSource = evt.m_storyType.m_CombatSource;
            CombatSourceMusicOverride combatSourceMusicOverride = FindCombatSourceMusicOverride(combatSource);

            BiomeType activeBiomeType = RunBhv.ActiveBiome;
            BiomeMusic activeBiomeMusic = FindBiomeMusic(activeBiomeType);

            // The combat source override comes first, then the biome's combat track; battle config
            // overrides are not consulted here. The reference stays empty if neither exists.
            EventReference combatEventRef = new EventReference();
            if (combatSourceMusicOverride != null)
            {
                combatEventRef = combatSourceMusicOverride.m_eventRef;
            }
            else
            {
                if (activeBiomeMusic != null)
                {
                    combatEventRef = activeBiomeMusic.m_combatEventRef;
                }
            }

            EventStoryEngageStateChanged.EngageType engageType = evt.m_engageType;
            EventReference engageSnapshotEventRef =
                AudioEventUtils.MakeEventReference(COMBAT_STORY_NODE_ENGAGE_SNAPSHOT_NAME);
            // This check comes before every engage type, so a missing snapshot also skips the
            // music changes below.
            if (engageSnapshotEventRef.IsNull)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"Couldn't get combat story node snapshot \"{COMBAT_STORY_NODE_ENGAGE_SNAPSHOT_NAME}\".",
                    gameObject);
                return;
            }


            if (engageType == EventStoryEngageStateChanged.EngageType.Engaging)
            {
                AudioMgr.ParamData paramData = new AudioMgr.ParamData(MakeGameModeParams(GameModeType.COMBAT));
                // Played through AudioMgr directly, so m_curEventRef still names the previous
                // track, which is not stopped here.
                AudioMgr.Instance.Play(combatEventRef, paramData: paramData);
                AudioMgr.Instance.Play(engageSnapshotEventRef, 8);
            }
            else if (engageType == EventStoryEngageStateChanged.EngageType.ToCombat)
            {
                // Saves and releases the previous track, then adopts the already playing combat
                // track as current. If FindCombatEventRef later returns the same reference on
                // COMBAT entry, Play finds it equal and playing, and leaves it running.
                Stop(true);
                m_curEventRef = combatEventRef;
                AudioMgr.Instance.Stop(engageSnapshotEventRef, true);
            }
            else if (engageType == EventStoryEngageStateChanged.EngageType.ToDriving)
            {
                // The combat track was never made current here, so end = 1 is written to it
                // directly by its reference.
                KeyValuePair<string, float>[] paramPairs = new[] { MakeEventParam(BATTLE_END_PARAM_NAME, 1) };
                if (!AudioMgr.Instance.TrySetParams(combatEventRef,
                        new AudioMgr.ParamData(paramPairs)))
                {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                        $"Couldn't set story node combat music param \"{string.Join(",", paramPairs)}\" for stopping.", gameObject);
                }

                AudioMgr.Instance.Stop(engageSnapshotEventRef, true);
            }
        }

        private static KeyValuePair<string, float> MakeEventParam(string key, float value)
        {
            return new KeyValuePair<string, float>(key, value);
        }

        /// <summary>
        /// Builds the parameters sent when a mode's track starts or is refreshed. DRIVING and
        /// HERO_SELECT get dark, plus end = 0 when the biome track declares an end parameter.
        /// COMBAT gets the default battle set, or only final_boss_music in a final boss fight. Any
        /// other mode gets null, which Play turns into no ParamData.
        /// </summary>
        private KeyValuePair<string, float>[] MakeGameModeParams(GameModeType gameModeType)
        {
            // Example: an intensity of 0.7 yields battle_intensity 0.7, with battle_stats_1,
            // battle_stats_2 and end all set to 0.
            KeyValuePair<string, float>[] makeDefaultBattleParams()
            {
                return new[]
                {
                    MakeEventParam(BATTLE_INTENSITY_PARAM_NAME, MusicUtils.BattleIntensity),
                    MakeEventParam(BATTLE_RESULTS_1_PARAM_NAME, 0),
                    MakeEventParam(BATTLE_RESULTS_2_PARAM_NAME, 0),
                    MakeEventParam(BATTLE_END_PARAM_NAME, 0)
                };
            }

            if (ReferenceEquals(gameModeType, GameModeType.DRIVING)
                || ReferenceEquals(gameModeType, GameModeType.HERO_SELECT))
            {
                List<KeyValuePair<string, float>> paramPairs = new List<KeyValuePair<string, float>>()
                {
                    MakeEventParam(DARK_PARAM_NAME, MusicUtils.DarkPercent)
                };

                BiomeType activeBiomeType = RunBhv.ActiveBiome;
                BiomeMusic biomeMusic = FindBiomeMusic(activeBiomeType);
                if (biomeMusic != null)
                {
                    if (biomeMusic.m_drivingMusicHasEndParam)
                    {
                        // Added only when the biome entry declares the end parameter; otherwise
                        // the list holds just dark.
                        paramPairs.Add(new KeyValuePair<string, float>(DRIVING_END_PARAM_NAME, 0));
                    }
                }
                else
                {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                        $"Couldn't find biome music for \"{activeBiomeType}\" to make game mode params for.", gameObject);
                }

                return paramPairs.ToArray();
            }

            if (ReferenceEquals(gameModeType, GameModeType.COMBAT))
            {
                CombatScenarioData combatScenarioData = RunBhv.Instance.CombatScenarioData;
                // Without a scenario, the default battle set is used and no final boss check is
                // made.
                if (combatScenarioData == null) return makeDefaultBattleParams();

                // For a final boss fight only the phase is sent; battle intensity and results are
                // left out.
                if (!AudioConditionUtils.IsFinalBossCombat(combatScenarioData.CurrentBattleConfiguration.m_Id))
                    return makeDefaultBattleParams();

                int finalBossPhase = GetFinalBossPhase();
                return new[]
                {
                    MakeEventParam(FINAL_BOSS_MUSIC_PARAM_NAME, finalBossPhase)
                };
            }

            return null;
        }

        private BiomeMusic FindBiomeMusic(BiomeType biomeType)
        {
            // Returns the first entry whose selected biome is the same instance as biomeType, or
            // null when none matches.
            return Array.Find(m_biomeMusics, biomeMusic => ReferenceEquals(biomeMusic.m_biomeType.GetSelection(), biomeType));
        }

        private BiomeMusic FindFinalBiomeMusic()
        {
            // Returns the first biome entry whose subtype is END.
            return Array.Find(m_biomeMusics, biomeMusic => ReferenceEquals(biomeMusic.m_biomeType.GetSelection().m_SubType, BiomeSubType.END));
        }

        private BattleConfigMusicOverride FindBattleConfigMusicOverride(string battleConfigId)
        {
            // Matches the battle config id as an exact string; the first match wins, and null
            // means none matched.
            return Array.Find(m_battleConfigMusicOverrides,
                musicOverride => musicOverride.m_battleConfigId == battleConfigId);
        }

        private CombatSourceMusicOverride FindCombatSourceMusicOverride(CombatSource combatSource)
        {
            return Array.Find(
                m_combatSourceMusicOverrides, musicOverride => musicOverride.m_combatSource.GetSelection() == combatSource);
        }

        /// <summary>
        /// Reverse lookup: returns the battle config id whose override plays the final boss track,
        /// matched by GUID, or null when no override uses that track.
        /// </summary>
        public string GetFinalBossBattleConfigId()
        {
            BattleConfigMusicOverride battleConfigMusicOverride = Array.Find(m_battleConfigMusicOverrides,
                musicOverride => musicOverride.m_eventRef.Guid == m_finalBossEventRef.Guid);
            if (battleConfigMusicOverride == null) return null;

            return battleConfigMusicOverride.m_battleConfigId;
        }

        /// <summary>
        /// Walks the enemy team in query order and returns the index in
        /// m_finalBossPhaseResourceActorNames of the first enemy whose resource actor name is
        /// listed. Example: if an enemy's resource name is the third entry, the phase is 2. When no
        /// enemy is listed, the result is 0, the same as the first phase.
        /// </summary>
        private int GetFinalBossPhase()
        {
            List<uint> enemyActorGuids = QueryEnemyTeamActors.Trigger().m_EnemyActorGuids;
            foreach (uint t in enemyActorGuids)
            {
                ActorInstance actorInstance =
                    SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(
                        t);

                ResourceActor resourceActor =
                    Singleton<ResourceDatabaseActors>.Instance.GetResource(actorInstance.ActorDataId);
                int payloadIdx = Array.IndexOf(m_finalBossPhaseResourceActorNames, resourceActor.name);
                if (payloadIdx >= 0)
                {
                    return payloadIdx;
                }
            }

            return 0;
        }

        #endregion

        #region Music Play/Stop Calls

        /// <summary>
        /// A null request or an empty track stops the current music, saving its position only when
        /// the request asks for it. Any other request goes to Play.
        /// </summary>
        private void HandleMusicChange(PlayMusicParams playMusicParams)
        {
            if (playMusicParams == null || playMusicParams.m_eventRef.IsNull)
            {
                bool shouldSavePlayback = null != playMusicParams && playMusicParams.m_saveCurrentTimelinePosition;
                Stop(shouldSavePlayback);
            }
            else
            {
                Play(playMusicParams.m_eventRef, playMusicParams.m_paramPairs, playMusicParams.m_timelinePosition,
                    playMusicParams.m_saveCurrentTimelinePosition);
            }
        }

        public void PlayMainMenuMusic()
        {
            // No parameters are passed; Update drives this track's title_hit parameter while the
            // main menu is shown.
            PlayMusicParams playMusicParams = new PlayMusicParams(m_mainMenuEventRef);
            HandleMusicChange(playMusicParams);
        }

        public void PlayGameResultsVictoryMusic()
        {
            PlayMusicParams playMusicParams = new PlayMusicParams(m_gameResultsVictoryEventRef);
            HandleMusicChange(playMusicParams);
        }

        public void PlayGameResultsVictoryOutroMusic()
        {
            // Played with no parameters; Play stops the previous track first whenever it is a
            // different event.
            PlayMusicParams playMusicParams = new PlayMusicParams(m_gameResultsVictoryOutroEventRef);
            HandleMusicChange(playMusicParams);
        }

        /// <summary>
        /// Plays the combat track of the END-subtype biome with combat mode parameters, whatever
        /// the active biome is.
        /// </summary>
        public void PlayFinalBiomeCombatMusic()
        {
            PlayMusicParams playMusicParams = new PlayMusicParams(FindFinalBiomeMusic().m_combatEventRef, MakeGameModeParams(GameModeType.COMBAT));
            HandleMusicChange(playMusicParams);
        }

        /// <summary>
        /// Active starts the biome's driving track with dark, an optional end = 0, and focus.
        /// Inactive sends a null request, which stops the current music without saving its
        /// position. If the driving track is already current and playing, Play leaves it as it is
        /// and the focus value is not re-sent; SetNodeFocus changes focus on the playing track.
        /// </summary>
        public void SetDrivingMusicActive(bool active, bool isNodeFocus = true)
        {
            BiomeType activeBiomeType = RunBhv.ActiveBiome;
            BiomeMusic biomeMusic = FindBiomeMusic(activeBiomeType);
            if(biomeMusic == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"Couldn't find {nameof(BiomeMusic)} for \"{activeBiomeType}\" biome for toggling driving music pause.", gameObject);
                return;
            }

            PlayMusicParams playMusicParams;
            if (active)
            {
                List<KeyValuePair<string, float>> musicParams = new List<KeyValuePair<string, float>>();
                musicParams.AddRange(MakeGameModeParams(GameModeType.DRIVING));
                musicParams.Add(MakeEventParam(FOCUS_PARAM_NAME, isNodeFocus ? 1 : 0 ));
                playMusicParams = new PlayMusicParams(biomeMusic.m_drivingEventRef, musicParams.ToArray());
            }
            else
            {
                playMusicParams = null;
            }

            HandleMusicChange(playMusicParams);
        }

        public void SetNodeFocus(bool focused)
        {
            // Writes focus as 1 or 0, and only while the current track plays.
            if(AudioEventUtils.IsEventPlaying(m_curEventRef))
            {
                float val = focused ? 1 : 0;
                KeyValuePair<string, float>[] paramPairs =
                    new[] {MakeEventParam(FOCUS_PARAM_NAME, val)};
                AudioMgr.Instance.TrySetParams(m_curEventRef,
                    new AudioMgr.ParamData(paramPairs));
            }
        }

        /// <summary>
        /// Stops the current track first when the request is for a different event, saving its
        /// position if asked. It starts the new event only when no instance of it plays yet, and
        /// only then records it as current. The timeline position reaches AudioMgr only inside
        /// ParamData, so it is dropped when eventParams is null.
        /// </summary>
        private void Play(EventReference eventRef, KeyValuePair<string, float>[] eventParams, int timelinePosition,
            bool saveCurrentTimelinePosition)
        {
            if (!eventRef.Equals(m_curEventRef))
            {
                Stop(saveCurrentTimelinePosition);
            }

            if (!AudioEventUtils.IsEventPlaying(eventRef))
            {
                AudioMgr.ParamData paramData = null;
                if (eventParams != null)
                {
                    paramData = new AudioMgr.ParamData(eventParams, timelinePosition: timelinePosition);
                }

                AudioMgr.Instance.Play(eventRef, paramData: paramData);

                m_curEventRef = eventRef;
            }
        }

        /// <summary>
        /// Acts only when a current track exists and plays. With saveTimelinePosition set, it
        /// records the first instance's position. If the description or position cannot be read, it
        /// returns before Release, and the track stays playing and current. With no instances,
        /// nothing is saved but the track is still released and the reference emptied.
        /// </summary>
        public void Stop(bool saveTimelinePosition, bool allowFadeout = true)
        {
            if(!m_curEventRef.IsNull
               && AudioEventUtils.IsEventPlaying(m_curEventRef))
            {
                if (saveTimelinePosition)
                {
                    if (!AudioEventUtils.TryGetEventDescription(m_curEventRef, out EventDescription eventDescription))
                    {
                        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                            $"Couldn't get {nameof(EventDescription)} for music \"{m_curEventRef}\".", gameObject);
                        return;
                    }

                    EventInstance[] eventInstances = AudioEventUtils.GetEventInstances(eventDescription);
                    if (!ArrayUtils.IsNullOrEmpty(eventInstances))
                    {
                        // Saves the position of the first listed instance, in milliseconds as FMOD
                        // reports it.
                        EventInstance eventInstance = eventInstances[0];
                        if (eventInstance.getTimelinePosition(out int timelinePosition) != FMOD.RESULT.OK)
                        {
                            RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                                $"Couldn't get {nameof(EventInstance)} timeline position for music \"{m_curEventRef}\".",
                                gameObject);
                            return;
                        }

                        m_savedMusicState = new SavedMusicState(m_curEventRef, timelinePosition);
                    }
                }

                AudioMgr.Instance.Release(m_curEventRef, allowFadeout);

                m_curEventRef = new EventReference();
            }
        }

        #endregion

        /// <summary>
        /// Each frame in MAIN_MENU while the menu music plays, copies title visibility into
        /// title_hit as 1 or 0.
        /// </summary>
        private void Update()
        {
            if (ReferenceEquals(GameModeMgr.CurrentMode, GameModeType.MAIN_MENU)
                && AudioEventUtils.IsEventPlaying(m_mainMenuEventRef))
            {
                bool isTitleVisible = SingletonMonoBehaviour<MainMenuUiBhv>.Instance.IsMainMenuTitleVisibleForAudio;
                KeyValuePair<string, float>[] paramPairs = new[] {MakeEventParam(MAIN_MENU_MUSIC_PARAM_NAME, isTitleVisible ? 1 : 0)};
                if (!AudioMgr.Instance.TrySetParams(m_mainMenuEventRef,
                        new AudioMgr.ParamData(paramPairs)))
                {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                        $"Couldn't set \"{MAIN_MENU_MUSIC_PARAM_NAME}\" parameter for main menu music \"{m_mainMenuEventRef}\".", gameObject);
                }
            }
        }

        #region Serialized Structs

        /// <summary>
        /// One entry per biome, found by its selected biome. The end flag decides whether driving
        /// parameters include end and whether the combat transition waits for the driving track to
        /// stop.
        /// </summary>
        [Serializable]
        public class BiomeMusic
        {
            [SerializeField]
            public SelectionBiomeType m_biomeType;

            [SerializeField]
            public EventReference m_drivingEventRef;

            [SerializeField]
            public EventReference m_combatEventRef;

            [SerializeField]
            public bool m_drivingMusicHasEndParam;
        }

        /// <summary>
        /// Maps a battle config id to a combat track. These entries are checked before combat
        /// source overrides and are also searched in reverse to find the final boss id.
        /// </summary>
        [Serializable]
        public class BattleConfigMusicOverride
        {
            [SerializeField]
            public string m_battleConfigId;

            [SerializeField]
            public EventReference m_eventRef;
        }

        /// <summary>
        /// Maps a combat source to a combat track, used both on combat entry and on story engage.
        /// </summary>
        [Serializable]
        public class CombatSourceMusicOverride
        {
            [SerializeField]
            public SelectionCombatSource m_combatSource;

            [SerializeField]
            public EventReference m_eventRef;
        }

        #endregion

        #region Utility Classes

        /// <summary>
        /// A request passed to HandleMusicChange. m_timelinePosition takes effect only when
        /// m_paramPairs is not null, and m_saveCurrentTimelinePosition goes to Stop when the
        /// request replaces or clears the track.
        /// </summary>
        private class PlayMusicParams
        {
            public readonly EventReference m_eventRef;

            public readonly KeyValuePair<string, float>[] m_paramPairs;

            public readonly int m_timelinePosition;

            public readonly bool m_saveCurrentTimelinePosition;

            public PlayMusicParams(EventReference eventRef, KeyValuePair<string, float>[] paramPairs = null,
                int timelinePosition = default, bool saveCurrentTimelinePosition = default)
            {
                m_eventRef = eventRef;
                m_paramPairs = paramPairs;
                m_timelinePosition = timelinePosition;
                m_saveCurrentTimelinePosition = saveCurrentTimelinePosition;
            }
        }

        /// <summary>
        /// The event and position saved by Stop. The GUID check on driving entry stops a different
        /// track from resuming at this position.
        /// </summary>
        private class SavedMusicState
        {
            public readonly EventReference m_eventRef;

            public readonly int m_timelinePosition;

            public SavedMusicState(EventReference eventRef, int timelinePosition)
            {
                m_eventRef = eventRef;
                m_timelinePosition = timelinePosition;
            }
        }

        #endregion
    }
}

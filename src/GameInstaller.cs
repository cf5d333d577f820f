/*
 * Acts as the main installer. It registers shared systems, resource databases and content
 * libraries as resolvers. Once loading reports success, it runs the post-install callbacks and
 * switches on the camera object. The first call to Install records it as Globals.MainInstaller
 * before base installation starts. Failed loads are counted, and the count clears on the next
 * success. Because the component also runs in edit mode, it forwards scene saves and play-mode
 * transitions to Globals.Workflow, and destroying the component uninstalls it.
 */
using UnityEngine;
using Assets.Code.Achievements;
using Assets.Code.ActOut;
using Assets.Code.Actor;
using Assets.Code.Affinity;
using Assets.Code.Affinity.Presentation;
using Assets.Code.Analytics;
using Assets.Code.Audio;
using Assets.Code.Audio.Ambience;
using Assets.Code.Audio.Banks;
using Assets.Code.Audio.Music;
using Assets.Code.Audio.Narration;
using Assets.Code.Audio.Sfx;
using Assets.Code.Bark;
using Assets.Code.Boss;
using Assets.Code.Buff;
using Assets.Code.Campaign;
using Assets.Code.Combat.ArenaModifier;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Combat.BattleModifier;
using Assets.Code.Combat.Summon;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Condition;
using Assets.Code.Cost;
using Assets.Code.Data;
using Assets.Code.Dot;
using Assets.Code.Doom;
using Assets.Code.Effect;
using Assets.Code.Embark;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Constants;
using Assets.Code.Game.Physics;
using Assets.Code.Game.StageCoach;
using Assets.Code.Gfx;
using Assets.Code.Inn;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Loading;
using Assets.Code.Loadout;
using Assets.Code.Locale;
using Assets.Code.Loot;
using Assets.Code.Management;
using Assets.Code.Map;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Generation.Node;
using Assets.Code.Map.Generation.Overrides;
using Assets.Code.Map.Generation.Route;
using Assets.Code.Map.RoadEvents;
using Assets.Code.Options;
using Assets.Code.Presentation;
using Assets.Code.Profile;
using Assets.Code.Quest;
using Assets.Code.Quirk;
using Assets.Code.Rendering;
using Assets.Code.Rendering.Lighting;
using Assets.Code.Resist;
using Assets.Code.Resource;
using Assets.Code.Rules;
using Assets.Code.Run;
using Assets.Code.Skill;
using Assets.Code.Stress;
using Assets.Code.Story;
using Assets.Code.Subtitles;
using Assets.Code.Token;
using Assets.Code.Torch;
using Assets.Code.Trinket;
using Assets.Code.Tutorial;
using Assets.Code.UI;
using Assets.Code.UI.Canvases;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Unlock;
using Assets.Code.Utils;
using Assets.Code.Utils.Behaviors;
using Assets.Code.Video;
using Code.EditorBroadcastOperations;

/// <summary>
/// Unity runs this component's lifecycle methods in edit mode as well as in play mode, so OnDestroy
/// and the editor callbacks below can fire without entering play.
/// </summary>
[ExecuteAlways]
public class GameInstaller : MonoBehaviourInstaller, IMainInstaller, IInstaller, IEditorScenePreSaveListener, IEditorScenePostSaveListener, IEditorExitingEditMode, IEditorEnteredEditMode
{
    /// <summary>
    /// Only declares what can be resolved and creates nothing itself. Plain types go through
    /// m_systems, and MonoBehaviour-based ones go through the SetupMonoBehaviourSystemResolver
    /// extension on this installer. The calls run in the order written: the m_systems group, then
    /// the behaviour systems, then the libraries.
    /// </summary>
    public override void SetupSystemResolvers()
    {
        // Registered directly on the system container rather than as behaviour resolvers: game
        // mode, localization, events, persistent data and the resource databases.
        m_systems.RegisterSingleton<GameModeMgr>();
        m_systems.RegisterSingleton<Localization>();
        m_systems.RegisterSingleton<EventManager>();
        m_systems.RegisterSingleton<ItemLoaderBhv>();
        m_systems.RegisterSingleton<PersistentDataBhv>();
        m_systems.RegisterSingleton<MapGenerationOverridesMgr>();
        m_systems.RegisterSingleton<AddressableReferencesManager>();
        m_systems.RegisterSingleton<ResourceGroupCsvDatabase>();
        m_systems.RegisterSingleton<LUTManager>();
        m_systems.RegisterSingleton<ResourceDatabaseActors>();
        m_systems.RegisterSingleton<ResourceDatabaseActorSkins>();
        m_systems.RegisterSingleton<ResourceDatabaseActorWeaponKits>();
        m_systems.RegisterSingleton<ResourceDatabaseActorPalettes>();
        m_systems.RegisterSingleton<ResourceDatabaseActorPaths>();
        m_systems.RegisterSingleton<ResourceDatabaseItem>();
        m_systems.RegisterSingleton<ResourceDatabaseStageCoachVisualUpgrade>();
        m_systems.RegisterSingleton<ResourceDatabaseSkills>();
        m_systems.RegisterSingleton<ResourceDatabaseQuest>();
        m_systems.RegisterSingleton<ResourceDatabaseNodeType>();
        m_systems.RegisterSingleton<ResourceDatabaseUnlockTrack>();
        m_systems.RegisterSingleton<ResourceDatabaseTokens>();
        m_systems.RegisterSingleton<ResourceDatabaseAchievement>();

        // Behaviour-based systems covering rendering, scenes, fonts, UI, audio, input, profiles,
        // tutorials, video, analytics and achievements, resolved through this installer.
        this.SetupMonoBehaviourSystemResolver<RenderingManager>();
        this.SetupMonoBehaviourSystemResolver<RedDebugBhv>();
        this.SetupMonoBehaviourSystemResolver<MonoBehaviourRunner>();
        this.SetupMonoBehaviourSystemResolver<OptionsDeviceBhv>();
        this.SetupMonoBehaviourSystemResolver<ActorCreateGameObjectBhv>();
        this.SetupMonoBehaviourSystemResolver<TalbeVikSceneManagerBhv>();
        this.SetupMonoBehaviourSystemResolver<FontMgr>();
        this.SetupMonoBehaviourSystemResolver<DragCanvasUiBhv>();
        this.SetupMonoBehaviourSystemResolver<CampaignBhv>();
        this.SetupMonoBehaviourSystemResolver<RunBhv>();
        this.SetupMonoBehaviourSystemResolver<CommonUiBhv>();
        this.SetupMonoBehaviourSystemResolver<TooltipCanvasUiBhv>();
        this.SetupMonoBehaviourSystemResolver<AudioPathsBhv>();
        this.SetupMonoBehaviourSystemResolver<AudioBankMgr>();
        this.SetupMonoBehaviourSystemResolver<AudioMgr>();
        this.SetupMonoBehaviourSystemResolver<EmbarkAmbienceMgr>();
        this.SetupMonoBehaviourSystemResolver<ScreenStackBhv>();
        this.SetupMonoBehaviourSystemResolver<MusicMgrBhv>();
        this.SetupMonoBehaviourSystemResolver<ScreenFaderBhv>();
        this.SetupMonoBehaviourSystemResolver<TransitionSfxSingletonBhv>();
        this.SetupMonoBehaviourSystemResolver<FogMgr>();
        this.SetupMonoBehaviourSystemResolver<EnvironmentEffectsMgr>();
        this.SetupMonoBehaviourSystemResolver<BiomeDataMgr>();
        this.SetupMonoBehaviourSystemResolver<RoadMaterialMgr>();
        this.SetupMonoBehaviourSystemResolver<DebugMgr>();
        this.SetupMonoBehaviourSystemResolver<RulesManager>();
        this.SetupMonoBehaviourSystemResolver<InputSystemBhv>();
        this.SetupMonoBehaviourSystemResolver<GlobalObjectPool>();
        this.SetupMonoBehaviourSystemResolver<NarrationMgr>();
        this.SetupMonoBehaviourSystemResolver<GameSpeedMgr>();
        this.SetupMonoBehaviourSystemResolver<ProfileBhv>();
        this.SetupMonoBehaviourSystemResolver<PlayerCollectionMgr>();
        this.SetupMonoBehaviourSystemResolver<PlayerLoadoutMgr>();
        this.SetupMonoBehaviourSystemResolver<ReplayDisplayBhv>();
        this.SetupMonoBehaviourSystemResolver<PlaybackRecorderBhv>();
        this.SetupMonoBehaviourSystemResolver<AffinityPresentationBhv>();
        this.SetupMonoBehaviourSystemResolver<BarkSpawnerSingleton>();
        this.SetupMonoBehaviourSystemResolver<CameraDebuggingSingleton>();
        this.SetupMonoBehaviourSystemResolver<LightFadeSingleton>();
        this.SetupMonoBehaviourSystemResolver<WaitForVideoCompletionBhv>();
        this.SetupMonoBehaviourSystemResolver<TutorialMgr>();
        this.SetupMonoBehaviourSystemResolver<SubtitlesMgr>();
        this.SetupMonoBehaviourSystemResolver<CinematicSubtitlesMgr>();
        this.SetupMonoBehaviourSystemResolver<VideoPlayerControllerBhv>();
        this.SetupMonoBehaviourSystemResolver<AnalyticsBhv>();
        this.SetupMonoBehaviourSystemResolver<AchievementsMgr>();
        this.SetupMonoBehaviourSystemResolver<DebugEditorPrefsButtonBhv>();
        this.SetupMonoBehaviourSystemResolver<UserReportingHotkeyBhv>();
        this.SetupMonoBehaviourSystemResolver<EmbarkBhv>();

        this.SetupMonoBehaviourSystemResolver<PostMainMenuSystemsInstaller>();
        this.SetupMonoBehaviourSystemResolver<PhysicsMgr>();

        // Debug.isDebugBuild is true in the editor and in development builds. Outside those, the
        // console resolvers exist only when the command line enables the console, so code
        // elsewhere cannot count on DebugDevConsoleBhv or Console being registered in a release
        // build.
        if (Debug.isDebugBuild || CommandLineUtils.IsConsoleEnabled())
        {
            // The two console types are gated together, so neither is ever registered without the
            // other.
            this.SetupMonoBehaviourSystemResolver<DebugDevConsoleBhv>();
            this.SetupMonoBehaviourSystemResolver<Console>();
        }


        // Libraries
        {
            //Achievements
            this.SetupMonoBehaviourSystemResolver<LibraryAchievement>();
            
            {
                // These braces only group the call and add no scope or condition, so LibraryActors
                // is registered unconditionally like its neighbours.
                this.SetupMonoBehaviourSystemResolver<LibraryActors>();
            }
            // Content libraries for combat, effects, tokens, items, loot, map generation, story,
            // affinity, inn, runs and quests. Each is a single resolver call, so adding a library
            // means adding one line to this block.
            this.SetupMonoBehaviourSystemResolver<LibraryBattleConfiguration>();
            this.SetupMonoBehaviourSystemResolver<LibraryBoss>();
            this.SetupMonoBehaviourSystemResolver<LibraryBossModifier>();
            this.SetupMonoBehaviourSystemResolver<LibrarySummonControllerConfiguration>();
            this.SetupMonoBehaviourSystemResolver<LibrarySummonSequenceElement>();
            this.SetupMonoBehaviourSystemResolver<LibraryBattleModifier>();
            this.SetupMonoBehaviourSystemResolver<LibraryArenaModifier>();
            this.SetupMonoBehaviourSystemResolver<LibraryActorDataClass>();
            this.SetupMonoBehaviourSystemResolver<LibraryActorDataPath>();
            this.SetupMonoBehaviourSystemResolver<LibraryActorDataSkill>();
            this.SetupMonoBehaviourSystemResolver<LibraryActorDataStats>();
            this.SetupMonoBehaviourSystemResolver<LibraryEffect>();
            this.SetupMonoBehaviourSystemResolver<LibraryActorDataEffects>();
            this.SetupMonoBehaviourSystemResolver<LibraryActorEffectTrigger>();
            this.SetupMonoBehaviourSystemResolver<LibraryToken>();
            this.SetupMonoBehaviourSystemResolver<LibraryBuff>();
            this.SetupMonoBehaviourSystemResolver<LibraryCondition>();
            this.SetupMonoBehaviourSystemResolver<LibraryDot>();
            this.SetupMonoBehaviourSystemResolver<LibraryTokenIgnore>();
            this.SetupMonoBehaviourSystemResolver<LibrarySkillBlock>();
            this.SetupMonoBehaviourSystemResolver<LibraryAffinityRelationship>();
            this.SetupMonoBehaviourSystemResolver<LibraryAffinityLeaningLevel>();
            this.SetupMonoBehaviourSystemResolver<LibraryAffinityTickTrigger>();
            this.SetupMonoBehaviourSystemResolver<LibraryTorchLevelDefinition>();
            this.SetupMonoBehaviourSystemResolver<LibraryTorchLevelGroup>();
            this.SetupMonoBehaviourSystemResolver<LibraryLoot>();
            this.SetupMonoBehaviourSystemResolver<LibraryGameConstants>();
            this.SetupMonoBehaviourSystemResolver<LibraryActOutDefinition>();
            this.SetupMonoBehaviourSystemResolver<LibraryQuirk>();
            this.SetupMonoBehaviourSystemResolver<LibraryQuirkContainer>();
            this.SetupMonoBehaviourSystemResolver<LibraryActorStatus>();
            this.SetupMonoBehaviourSystemResolver<LibraryItemSubType>();
            this.SetupMonoBehaviourSystemResolver<LibraryItem>();
            this.SetupMonoBehaviourSystemResolver<LibraryTrinketSetDefinition>();
            this.SetupMonoBehaviourSystemResolver<LibraryRoadEvent>();
            this.SetupMonoBehaviourSystemResolver<LibraryBattleConfigurationTables>();
            this.SetupMonoBehaviourSystemResolver<LibraryUnlock>();
            this.SetupMonoBehaviourSystemResolver<LibraryUnlockTrack>();
            this.SetupMonoBehaviourSystemResolver<LibraryUnlockTables>();
            this.SetupMonoBehaviourSystemResolver<LibraryCost>();
            this.SetupMonoBehaviourSystemResolver<LibraryStressTrigger>();
            this.SetupMonoBehaviourSystemResolver<LibraryOverstress>();
            this.SetupMonoBehaviourSystemResolver<LibrarySkillModifier>();
            this.SetupMonoBehaviourSystemResolver<LibrarySkillReplacement>();
            this.SetupMonoBehaviourSystemResolver<LibraryNodeReplacement>();
            this.SetupMonoBehaviourSystemResolver<LibraryDataNodeReplacements>();
            this.SetupMonoBehaviourSystemResolver<LibraryBarkTrigger>();
            this.SetupMonoBehaviourSystemResolver<LibraryRunDataStats>();
            this.SetupMonoBehaviourSystemResolver<LibraryDataExternalBuffs>();
            this.SetupMonoBehaviourSystemResolver<LibraryResist>();
            this.SetupMonoBehaviourSystemResolver<LibraryItemBlock>();
            this.SetupMonoBehaviourSystemResolver<LibraryStoryChoice>();
            this.SetupMonoBehaviourSystemResolver<LibraryStoryChoiceReplacement>();
            this.SetupMonoBehaviourSystemResolver<LibraryDataStoryChoiceReplacements>();
            this.SetupMonoBehaviourSystemResolver<LibraryBiome>();
            this.SetupMonoBehaviourSystemResolver<LibraryRoute>();
            this.SetupMonoBehaviourSystemResolver<LibraryBiomeGoal>();
            this.SetupMonoBehaviourSystemResolver<LibraryBiomeGoalReward>();
            this.SetupMonoBehaviourSystemResolver<LibraryBiomeModifier>();
            this.SetupMonoBehaviourSystemResolver<LibraryStoryAlignment>();
            this.SetupMonoBehaviourSystemResolver<LibraryStoryDataEffects>();
            this.SetupMonoBehaviourSystemResolver<LibraryDataAffinityTickTriggers>();
            this.SetupMonoBehaviourSystemResolver<LibraryActorDataActOut>();
            this.SetupMonoBehaviourSystemResolver<LibraryActorDataRunGoals>();
            this.SetupMonoBehaviourSystemResolver<LibraryActorDataSkillReplacement>();
            this.SetupMonoBehaviourSystemResolver<LibraryNarrationType>();
            this.SetupMonoBehaviourSystemResolver<LibraryNarrationEntry>();
            this.SetupMonoBehaviourSystemResolver<LibraryCinematicSubtitles>();
            this.SetupMonoBehaviourSystemResolver<LibraryInn>();
            this.SetupMonoBehaviourSystemResolver<LibraryInnBonus>();
            this.SetupMonoBehaviourSystemResolver<LibraryInnTables>();
            this.SetupMonoBehaviourSystemResolver<LibraryTorchTrigger>();
            this.SetupMonoBehaviourSystemResolver<LibraryDoomLevel>();
            this.SetupMonoBehaviourSystemResolver<LibraryRunLevel>();
            this.SetupMonoBehaviourSystemResolver<LibraryRunValueTransaction>();
            this.SetupMonoBehaviourSystemResolver<LibraryRunValueLevel>();
            this.SetupMonoBehaviourSystemResolver<LibraryRunGoal>();
            this.SetupMonoBehaviourSystemResolver<LibraryRunGoalCategory>();
            this.SetupMonoBehaviourSystemResolver<LibraryStageCoachSkin>();
            this.SetupMonoBehaviourSystemResolver<LibraryQuest>();
            this.SetupMonoBehaviourSystemResolver<LibraryQuestStep>();
        }
    }

    /// <summary>
    /// Counts consecutive failed loads and resets to zero on the first success. It is an
    /// instance field, so each installer keeps its own count.
    /// </summary>
    private int m_failedInstalls;

    /// <summary>
    /// Base handling runs first whatever the outcome. On success PostLoad runs and the failure
    /// count clears; on failure only the count grows. For example, fail, fail, succeed leaves
    /// m_failedInstalls at 1, then 2, then 0.
    /// </summary>
    protected override void OnLoadFinished(bool success)
    {
        base.OnLoadFinished(success);
        if (success)
        {
            PostLoad();
            // The reset comes after PostLoad, so if PostLoad throws, the earlier failure count is
            // left unchanged.
            m_failedInstalls = 0;
        }
        else
        {
            m_failedInstalls += 1;
        }
    }

    /// <summary>
    /// Runs after each successful load. Callbacks registered for IMainInstaller fire before the
    /// camera object is activated, so they run while the camera is still in the state the scene
    /// left it.
    /// </summary>
    private void PostLoad()
    {
        Globals.InvokeInstallCallbacks<IMainInstaller>();
        m_cameraObject.SetActive(true);
    }

    /// <summary>
    /// Camera object assigned in the Inspector. It must be set, because PostLoad activates it after
    /// a successful load, and no other code in this class activates it.
    /// </summary>
    [SerializeField]
    private GameObject m_cameraObject;

    /// <summary>
    /// Exposes this installer's own transform as the root for systems, so anything parented there
    /// shares this GameObject's lifetime.
    /// </summary>
    public UnityEngine.Transform SystemsRoot
    {
        get
        {
            return gameObject.transform;
        }
    }
    /// <summary>
    /// Goes through the base class helper rather than new, since a MonoBehaviour cannot be
    /// constructed with new.
    /// </summary>
    public static IInstaller Create()
    {
        return MonoBehaviourInstaller.CreateInstallerInstance<GameInstaller>();
    }

    /// <summary>
    /// Replaces the base Awake and does not call it, so nothing happens when the component wakes;
    /// installation here has to be started by a call to Install.
    /// </summary>
    protected override void Awake()
    {

    }
    /// <summary>
    /// Uninstalls when Unity destroys the component, which, given ExecuteAlways, includes edit-mode
    /// teardown as well as leaving play.
    /// </summary>
    private void OnDestroy()
    {
        Uninstall(true);
    }

    /// <summary>
    /// Claims the global main installer slot only on the first install, while State is still None,
    /// and does so before base.Install can change State. A later call made in any other state
    /// leaves Globals.MainInstaller untouched.
    /// </summary>
    public override void Install()
    {
        if (State == InstallerState.None)
        {
            Globals.MainInstaller = this;
        }
        base.Install();
    }

    /// <summary>
    /// Pauses or resumes queued load operations by passing the flag to m_loadSequencer.
    /// </summary>
    public void SetPaused(bool isPaused)
    {
        m_loadSequencer.OperationsPaused = isPaused;
    }

    /// <summary>
    /// The scene save hooks hand this installer to Globals.Workflow before and after the editor
    /// writes the scene.
    /// </summary>
    public void OnScenePreSave()
    {
        Globals.Workflow.OnScenePreSave(this);
    }

    public void OnScenePostSave()
    {
        Globals.Workflow.OnScenePostSave(this);
    }

    /// <summary>
    /// Leaving edit mode is reported to Globals.Workflow as entering play mode, and the next method
    /// reports the return to edit mode.
    /// </summary>
    public void OnEditorExitingEditMode()
    {
        Globals.Workflow.OnEnterPlayMode(this);
    }

    public void OnEditorEnteredEditMode()
    {
        Globals.Workflow.OnEnterEditMode(this);
    }
}

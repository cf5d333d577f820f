/*
 * Builds and persists one actor's runtime state. The constructor assembles a tree of
 * DataContainers under m_ActorData, with one child per source (class, path, boss, selected skill,
 * relationship, status, combat, arena, run) plus the inventory, buff, token and quirk data. It
 * also gathers the buff, token, dot and optional quirk containers into m_Containers, so they are
 * initialized, saved and loaded as one group. Creation takes two steps: the constructor runs
 * first, then PostCreate, which for a new actor picks a default path and rolls a boss modifier,
 * and for a loaded actor rebuilds buffs and statuses from restored data. Saving writes reflected
 * fields, then adds inventories, container state, the path id, the boss modifier id and the AI
 * runner state under fixed keys.
 */
using System.Collections.Generic;
using UnityEngine;

using Newtonsoft.Json.Linq;

using Assets.Code.Actor.ActorContainer;
using Assets.Code.Actor.Events;
using Assets.Code.Actor.Queries;
using Assets.Code.ActOut;
using Assets.Code.AI;
using Assets.Code.Boss;
using Assets.Code.Boss.Events;
using Assets.Code.Buff;
using Assets.Code.Campaign;
using Assets.Code.Campaign.Events;
using Assets.Code.Combat;
using Assets.Code.Combat.Events;
using Assets.Code.Combat.Queries;
using Assets.Code.Data;
using Assets.Code.Dot;
using Assets.Code.Effect;
using static Assets.Code.Effect.AppliedEffects;
using Assets.Code.Events;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Map.Generation;
using Assets.Code.Memory;
using Assets.Code.Profile;
using Assets.Code.Profile.Events;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.Skill;
using Assets.Code.Skill.Events;
using Assets.Code.Source;
using Assets.Code.Stress;
using Assets.Code.Token;
using Assets.Code.Trinket;
using Assets.Code.UI.Events;
using Assets.Code.Unlock;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Assets.Code.Affinity;
using Assets.Code.Quirk;
using Assets.Code.Affinity.Events;



namespace Assets.Code.Actor {

    public partial class ActorInstance : ILibraryElement<uint>, IReadOnlyActorInstance {

        #region json save load keys

        /// <summary>
        /// These keys hold the parts that the per-field serializer does not write. SaveToJson and
        /// LoadFromJson must use the same strings, or the data is lost on reload.
        /// </summary>
        private const string JSON_KEY_COMBAT_INVENTORY = "combat_inventory";
        private const string JSON_KEY_TRINKET_INVENTORY = "trinket_inventory";
        private const string JSON_KEY_MEMORY_INVENTORY = "memory_inventory";
        /// <summary>
        /// The path is stored only by its id and is turned back into a definition through the
        /// library on load, so the id must still exist in that library.
        /// </summary>
        private const string JSON_KEY_ACTOR_PATH = "actor_path";
        private const string JSON_KEY_BOSS_MODIFIER = "boss_modifier";
        private const string JSON_KEY_AI_RUNNER = "ai_runner";

        #endregion

        /// <summary>
        /// Set once in the constructor and used as the roster lookup key in GetShouldSave.
        /// ParseActorInfo reads it from saved JSON under the field name "m_ActorGuid", so renaming
        /// the field changes the key that method expects.
        /// </summary>
        public readonly uint m_ActorGuid;
        private string m_ActorName = string.Empty;
        private string m_ActorSkinId;
        private string m_ActorWeaponKitId;
        private string m_ActorPaletteId;
        /// <summary>
        /// ParseActorInfo treats the last entry of this list as the actor's current data id.
        /// </summary>
        private List<string> m_ActorDataIds = new();

        /// <summary>
        /// Root of the actor's data tree. Every per-source DataContainer created in the constructor
        /// is attached here as a child.
        /// </summary>
        [DontSerializeToJson]
        private DataContainer m_ActorData;

        [DontSerializeToJson]
        private bool m_IsActorClassSet;

        [DontSerializeToJson]
        private ActorDataClass m_ActorDataClass;
        [DontSerializeToJson]
        private ActorDataPath m_ActorDataPath;
        [DontSerializeToJson]
        private BossModifierDefinition m_BossModifier;
        [DontSerializeToJson]
        private string m_DeathActorDataId = null;
        [DontSerializeToJson]
        private bool m_IsDeathClassIgnored = false;
        [DontSerializeToJson]
        private DeathsDoorCalculationResult m_LastDeathsDoorCalculationResult = null;

        private List<SkillInstance> m_CombatSkills;
        [DontSerializeToJson]
        private ActorDataSkill m_RiposteSkill;
        private List<SkillReplacementInstance> m_CombatSkillReplacements;
        [DontSerializeToJson]
        private List<ActorDataSkill> m_ActOutSkills;
        [DontSerializeToJson]
        private ItemInventory m_CombatSkillInventory;
        [DontSerializeToJson]
        private TrinketItemInventory m_TrinketInventory;
        [DontSerializeToJson]
        private MemoryItemInventory m_MemoryInventory;
        [DontSerializeToJson]
        private Team m_Team;
        [DontSerializeToJson]
        private int m_TargetTeamPositionOffset;
        [DontSerializeToJson]
        private SourceType m_TargetTeamPositionSourceType;
        [DontSerializeToJson]
        private uint m_TargetTeamPositionSourceActorGuid;
        [DontSerializeToJson]
        private int m_SortTeamPosition;
        [DontSerializeToJson]
        private int m_SortTargetTeamPositionOffset;
        [DontSerializeToJson]
        private bool m_IsLockedInTeamPosition;
        /// <summary>
        /// Team position and front rank start at -1 until they are assigned. The battle-start
        /// copies below are saved alongside them.
        /// </summary>
        private int m_TeamPosition = -1;
        private int m_FrontRank = -1;
        private int m_BattleStartTeamPosition;
        private int m_BattleStartFrontRank;
        [DontSerializeToJson]
        private bool m_ShouldRemoveFromTeam;
        [DontSerializeToJson]
        private bool m_ShouldDestroy;
        [DontSerializeToJson]
        private bool m_IsDestroyed;
        [DontSerializeToJson]
        private DataContainer m_ClassActorData;
        [DontSerializeToJson]
        private DataContainer m_PathActorData;
        [DontSerializeToJson]
        private DataContainer m_RunActorData;
        [DontSerializeToJson]
        private DataContainer m_BossActorData;
        [DontSerializeToJson]
        private DataContainer m_SelectedSkillActorData;
        [DontSerializeToJson]
        private DataContainer m_RelationshipActorData;
        [DontSerializeToJson]
        private DataContainer m_BattleActorData;
        [DontSerializeToJson]
        private DataContainer m_ArenaActorData;

        [DontSerializeToJson]
        private string m_SelectedSkillId;

        [DontSerializeToJson]
        private uint m_SelectedTargetActorGuid;

        [DontSerializeToJson]
        private string m_ActOutSelectedSkillId;
        [DontSerializeToJson]
        private List<uint> m_ActOutBlockedTargetActorGuids;
        [DontSerializeToJson]
        private List<string> m_ActOutBlockedSkillIds;
        [DontSerializeToJson]
        private List<SourceDefinition<ActOutDefinition>> m_ActOutBlockedRestItems;

        private float m_Hp;
        [DontSerializeToJson]
        private float m_CombinedPreviousClassHpMax;
        [DontSerializeToJson]
        private float m_CombinedNextClassHpMax;
        [DontSerializeToJson]
        private float m_PreviousHpMax;
        private float m_Stress;
        [DontSerializeToJson]
        private OverstressDefinition m_PendingOverstress;
        private int m_TurnCount;
        private int m_RoundCount;
        private bool m_IsInBattle;
        private bool m_IsInInn;
        private bool m_IsLiving;
        private bool m_IsInParty;
        private bool m_IsSpawned;
        private bool m_IsCaptured;
        private bool m_IsHired;
        private bool m_IsInRun;
        private BattleTurnType m_CurrentBattleTurnType;
        private int m_CurrentBattleDeathblowCheckCount;
        [DontSerializeToJson]
        private bool m_IsRefreshStatsPaused;
        /// <summary>
        /// One flag per status type, sized to ActorStatusType.COUNT so it can be indexed by status
        /// type.
        /// </summary>
        [DontSerializeToJson]
        private bool[] m_Statuses;
        [DontSerializeToJson]
        private DataContainer m_StatusDataContainer;
        private List<ActorCountInstance> m_ActorCountInstances;

        [DontSerializeToJson]
        private TokenContainer m_TokenContainer;
        [DontSerializeToJson]
        private BuffContainer m_BuffContainer;
        [DontSerializeToJson]
        private DotContainer m_DotContainer;
        [DontSerializeToJson]
        private QuirkContainer m_QuirkContainer;

        /// <summary>
        /// Containers that share a lifecycle. Each one gets Init in the constructor, SaveToJson in
        /// SaveToJson and LoadFromJson in LoadFromJson, in the order they were added.
        /// </summary>
        [DontSerializeToJson]
        private readonly List<IActorContainer> m_Containers;

        private List<SkillCooldownInstance> m_SkillCooldowns;
        private List<string> m_SkillUseHistory;
        private List<string> m_SkillReceivedHistory;
        private List<string> m_ItemUseHistory;
        private List<string> m_ItemTagUseHistory;
        [DontSerializeToJson]
        private ActorController.ActorControllerBase m_ActorController;
        [DontSerializeToJson]
        private ActorStatType m_EditorPrefsTestActorStatType;

        [DontSerializeToJson]
        private float m_EditorPrefsTestActorStatValue;

        [DontSerializeToJson]
        private OutputContainer<SourceDefinition<EffectDefinition>> m_ReleaseAppliedEffectsOutputContainer;
        private UnlockContainer m_UnlockContainer;
        [DontSerializeToJson]
        private bool m_ViewedCharacterSheetSkillsTab = true;

        [DontSerializeToJson]
        private List<uint> m_UnviewedRelationshipGuids = new();

        [DontSerializeToJson]
        private List<string> m_UnviewedNewSkillIds = new();
        [DontSerializeToJson]
        private AiRunner m_AiRunner;

        /// <summary>
        /// We calculate the route here when the player clicks on the node. Then reset the variable when the player travels while caching it in the Map. that way we can have the outline available during character sheet as well
        /// </summary>
        [DontSerializeToJson]
        private NodeType m_CalcuatedRouteChoice;
        [DontSerializeToJson]
        private bool m_ViewedNotificationsInCharacterSheet;
        [DontSerializeToJson]
        private bool m_DestroyInAutomatedTest;

        //Run Goal
        private RunGoalDefinition m_RunGoalDefinition;
        private List<string> m_CompletedRunGoalIds;
        [DontSerializeToJson]
        private bool m_hasUnviewedCompletedRunGoals;

        /// <summary>
        /// Used for when Loadouts are finalized in the editor then passed onto these actors for runtime use
        /// </summary>
        private uint m_CurrentActorLoadoutGuid;

        /// <summary>
        /// Order matters here. The inventories are attached before SetResource runs. The class,
        /// path and boss containers exist before SetActorData runs. ActorDataClass is read only
        /// after SetActorData, because the quirk container depends on it. The buff container is
        /// built before any container's Init, because every Init receives it.
        /// </summary>
        public ActorInstance(ResourceActor actorResource, uint actorGuid) {
            m_ActorGuid = actorGuid;
            m_ActorData = new DataContainer();

            m_CombatSkills = new List<SkillInstance>();
            m_CombatSkillReplacements = new();
            m_ActOutSkills = new List<ActorDataSkill>();

            //Turn on m_EquipAllAvailableCombatItemSkills here so the pools are filled prior to loading because all combat skills need to exist in pools first
            m_CombatSkillInventory = InventoryUtils.MakeCombatSkillInventory(TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_ALL_COMBAT_ITEM_SKILLS));
            // The trinket and memory inventories receive this actor and hang their own data
            // containers under m_ActorData.
            m_TrinketInventory = new TrinketItemInventory(this);
            m_ActorData.AddChild(m_TrinketInventory.GetDataContainerRef());
            m_MemoryInventory = new MemoryItemInventory(this);
            m_ActorData.AddChild(m_MemoryInventory.GetDataContainerRef());

            SetResource(actorResource);

            // Class, path and boss data each get their own tagged child, so what comes from each
            // source stays separate inside the combined actor data.
            m_ClassActorData = new DataContainer(SourceType.CLASS);
            m_ActorData.AddChild(m_ClassActorData);
            m_PathActorData = new DataContainer(SourceType.PATH);
            m_ActorData.AddChild(m_PathActorData);
            m_BossActorData = new DataContainer(SourceType.BOSS);
            m_ActorData.AddChild(m_BossActorData);

            SetActorData(actorResource.name);
            SetInitialActorName();

            m_UnlockContainer = new UnlockContainer();

            // The selected-skill and relationship containers are created after the actor data and
            // name are set, and before ResetSelection runs.
            m_SelectedSkillActorData = new DataContainer(SourceType.SKILL);
            m_ActorData.AddChild(m_SelectedSkillActorData);

            
            m_RelationshipActorData = new DataContainer(SourceType.RELATIONSHIP);
            m_ActorData.AddChild(m_RelationshipActorData);

            m_SelectedTargetActorGuid = 0;
            // The act-out block lists are created before ResetSelection, so they already exist
            // when selection is reset.
            m_ActOutBlockedTargetActorGuids = new List<uint>();
            m_ActOutBlockedSkillIds = new List<string>();
            m_ActOutBlockedRestItems = new List<SourceDefinition<ActOutDefinition>>();
            ResetSelection();

            // Status flags and their data container are created before the containers' Init.
            // PostCreate later fills them through UpdateStatus when loading.
            m_Statuses = new bool[ActorStatusType.COUNT];
            m_ActorCountInstances = new();
            m_StatusDataContainer = new DataContainer(SourceType.STATUS);
            m_ActorData.AddChild(m_StatusDataContainer);

            m_BattleActorData = new DataContainer(SourceType.COMBAT);
            m_ActorData.AddChild(m_BattleActorData);

            m_ArenaActorData = new DataContainer(SourceType.ARENA);
            m_ActorData.AddChild(m_ArenaActorData);

            // The buff container is created first because the Init loop below passes it to every
            // container, including itself.
            m_Containers = new List<IActorContainer>();
            m_BuffContainer = new BuffContainer();
            m_ActorData.AddChild(m_BuffContainer.DataContainer);
            m_Containers.Add(m_BuffContainer);

            m_TokenContainer = new TokenContainer();
            m_ActorData.AddChild(m_TokenContainer.ActorData);
            m_Containers.Add(m_TokenContainer);

            // The dot container joins m_Containers for init, save and load, but unlike buffs,
            // tokens and quirks, no data child is attached for it here.
            m_DotContainer = new DotContainer();
            m_Containers.Add(m_DotContainer);

            // A quirk container exists only when the class is set and defines a
            // QuirkContainerDefinition. Otherwise m_QuirkContainer stays null and is left out of
            // m_Containers, so no quirk state is saved or loaded.
            QuirkContainerDefinition quirkDef = null;
            if(ActorDataClass != null)
                quirkDef = ActorDataClass.QuirkContainerDefinition;

            if(quirkDef != null) {
                m_QuirkContainer = new QuirkContainer(quirkDef);
                m_ActorData.AddChild(m_QuirkContainer.ActorData);
                m_Containers.Add(m_QuirkContainer);
            }

            SetQuirksViewed();

            // Init runs only after all containers are registered. Each container receives this
            // actor and the shared buff container.
            foreach (IActorContainer container in m_Containers) {
                container.Init(this, m_BuffContainer);
            }

            // Unlike the other children, the run container is built without a SourceType argument.
            m_RunActorData = new DataContainer();
            m_ActorData.AddChild(m_RunActorData);

            m_SkillCooldowns = new List<SkillCooldownInstance>();
            m_SkillUseHistory = new List<string>();
            m_SkillReceivedHistory = new List<string>();
            m_ItemUseHistory = new List<string>();
            m_ItemTagUseHistory = new List<string>();
            m_CompletedRunGoalIds = new List<string>();

            m_ReleaseAppliedEffectsOutputContainer = new OutputContainer<SourceDefinition<EffectDefinition>>();

            // Runs after the combat skills have been populated, so the equipped count it checks
            // reflects the starting skills.
            ValidateActorResource(actorResource);

            // Listeners are registered last, so no handler on this instance can fire while the
            // instance is only partly built.
            AddEventListeners();
        }
        private void ValidateActorResource(ResourceActor actorResource)
        {
            // Logs an error only when three things hold: the BATTLE_TEST_ALL_SKILLS pref is off,
            // the class exists, and its limit is above zero. For example, with a limit of 4 and 5
            // equipped skills, an error is logged. A limit of 0 disables the check. The
            // constructor continues either way.
            if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_ALL_SKILLS) && ActorDataClass != null && ActorDataClass.m_EquippedCombatSkillLimit > 0
                && m_CombatSkills.GetNumberOfSkillsEquipped() > ActorDataClass.m_EquippedCombatSkillLimit)
            {
                Debug.LogError($"Actor: {actorResource.name} ResourceActor has more starting skills then its ActorDataClass's m_EquippedCombatSkillLimit: {this.ActorDataClass.m_EquippedCombatSkillLimit}");
            }
        }

        /// <param name="isLoad">If loaded from a save file or not</param>
        public void PostCreate(bool isLoad = false) {
            // Only a new actor gets a default path and a freshly rolled boss modifier. A loaded
            // actor keeps the values restored by LoadFromJson, so loading has to happen before
            // PostCreate(true).
            if (!isLoad) {

                SetActorPathToDefault();
                // The roll can yield null. The null check below handles an actor with no boss
                // modifier.
                m_BossModifier = BossCalculation.RollBossModifier(m_ActorDataClass);
            }
            // Apply path status to the actor's Data
            OnUpdateActorPath(false, false);
            
            // The modifier's data is added under the boss container, whether the modifier was just
            // rolled or restored from the save.
            if(m_BossModifier != null)
                m_BossActorData.AddChild(m_BossModifier.ActorData);

            // Do the class-specific stuff after we apply the path
            if (isLoad) {
                // Update any data dependent on the active actor path
                m_BuffContainer.RefreshActiveBuffs();

                // Set the Actor Container data for each new actor
                OnActorContainerChange();
                // Initial setup of all statuses
                foreach (ActorStatusType statusType in CustomEnum<ActorStatusType>.GetInstances())
                    UpdateStatus(statusType, SourceType.STATUS, isLoad);

                // On the load path, stat refreshing is paused here and PostCreate does not resume
                // it. The equipped skill order is then updated from the restored skills.
                PauseRefreshStats();
                m_CombatSkills.UpdateEquippedOrder();
            } else {
                // A new actor goes through the class-set handler with no previous class.
                // OnRunStart is applied only if a run is already underway, and that must happen
                // before the previous max HP is recorded.
                OnActorSetClass(null);

                if(RunBhv.Instance.IsRunStarted) {
                    OnRunStart();
                }

                UpdatePreviousHpMax(); //This needs to happen after OnRunStart because upgraded Health would impact this
            }

            ValidateActorCounts(); //Needs to be after OnRunStart because Level Evolution outcomes need to be applied first.
            // This flag is set last, after the class-dependent setup of either branch has
            // finished.
            m_IsActorClassSet = true;
        }
        /// <summary>
        /// Reads the guid and the current actor data id straight from saved JSON without building
        /// an instance. The data id is the last element of the saved m_ActorDataIds list.
        /// </summary>
        public static void ParseActorInfo(JObject data, out uint outActorGuid, out string outActorDataId) {
            outActorGuid = data["m_ActorGuid"].FromJson<uint>();

            List<string> actorDataIds = data["m_ActorDataIds"].FromJson<List<string>>();
            outActorDataId = actorDataIds.Last();
        }
        /// <summary>
        /// An actor in the roster always counts as a save candidate. Otherwise it counts only if it
        /// is not destroyed or marked for destruction and has a team index other than -1. Either
        /// way, the result is then ANDed with m_IsLiving. For example, a dead roster actor gives
        /// true, then true &amp; false, which is false. A living party actor marked m_ShouldDestroy
        /// stays false.
        /// </summary>
        public bool GetShouldSave() {
            bool result = false;

            // If we aren't saving anything like this, then nothing will bother calling us because our actorGuid is invalid
            // All characters we need are either in the roster or party
            if (CampaignBhv.Instance.Roster.GetIsActorInRoster(m_ActorGuid)) {
                result = true;
            }
            else if(!m_IsDestroyed && !m_ShouldDestroy) {
                //Do not save destroyed or should destroy actors
                result |= TeamIndex != -1;
            }

            // If we're not alive, we won't save
            result &= m_IsLiving;

            return result;
        }
        /// <summary>
        /// The only condition checked is that the actor is alive. A dead actor's saved data is
        /// reported as not valid to load.
        /// </summary>
        public bool GetIsLoadValid() {
            bool result = true;
            // If we're not alive, we won't save
            result &= m_IsLiving;
            return result;
        }

        #region Save/Load Json

        /// <summary>
        /// Fields without [DontSerializeToJson] are written first by reflection. The inventories,
        /// containers and the other keyed parts are then added to the same object. JObject.Add
        /// throws if a key already exists, so these keys and the keys each container writes must
        /// not clash with field names or with each other.
        /// </summary>
        public JToken SaveToJson() {
            JObject result = (JObject)JsonSerializationUtils.PerFieldToJson<ActorInstance>(this);

            result.Add(JSON_KEY_COMBAT_INVENTORY, m_CombatSkillInventory.SaveToJson());
            result.Add(JSON_KEY_TRINKET_INVENTORY, m_TrinketInventory.SaveToJson());
            result.Add(JSON_KEY_MEMORY_INVENTORY, m_MemoryInventory.SaveToJson());

            // Each container writes its own keys directly into the shared result object rather
            // than into a nested one.
            foreach (IActorContainer container in m_Containers) {
                container.SaveToJson(result);
            }

            // The path and boss modifier are stored as ids, and each is left out when null.
            // LoadFromJson treats a missing key as "keep the current value".
            if (m_ActorDataPath != null) {
                result.Add(JSON_KEY_ACTOR_PATH, m_ActorDataPath.Id);
            }

            if(m_BossModifier != null) {
                result.Add(JSON_KEY_BOSS_MODIFIER, m_BossModifier.m_Id);
            }

            // The AI runner is saved only when present, as a nested object under its own key.
            if (m_AiRunner != null) {
                result.Add(JSON_KEY_AI_RUNNER, m_AiRunner.SaveToJson());
            }

            return result;
        }
        /// <summary>
        /// Mirrors SaveToJson in the same order: reflected fields, the three inventories, then each
        /// container reading the whole object.
        /// </summary>
        public void LoadFromJson(JObject data) {
            JsonSerializationUtils.PerFieldApplyTo<ActorInstance>(this, data);
            
            m_CombatSkillInventory.LoadFromJson((JObject)data.GetValue(JSON_KEY_COMBAT_INVENTORY));
            m_TrinketInventory.LoadFromJson((JObject)data.GetValue(JSON_KEY_TRINKET_INVENTORY));
            m_MemoryInventory.LoadFromJson((JObject)data.GetValue(JSON_KEY_MEMORY_INVENTORY));

            foreach (IActorContainer container in m_Containers) {
                container.LoadFromJson(data);
            }

            // GetValue returns null for a missing key. In that case m_ActorDataPath keeps whatever
            // it held before loading.
            JToken actorPath = data.GetValue(JSON_KEY_ACTOR_PATH);
            if (actorPath != null) {
                m_ActorDataPath = Library<string, ActorDataPath>.Instance.GetLibraryElement(actorPath.ToString());
            }

            // The modifier is only looked up here. Attaching its data to m_BossActorData happens
            // later, in PostCreate.
            JToken bossModifier = data.GetValue(JSON_KEY_BOSS_MODIFIER);
            if (bossModifier != null) {
                m_BossModifier = Library<string, BossModifierDefinition>.Instance.GetLibraryElement(bossModifier.ToString());
            }

            // The saved state is applied to the existing m_AiRunner. No runner is created here, so
            // one must already exist when this key is present.
            JToken aiRunner = data.GetValue(JSON_KEY_AI_RUNNER);
            if (aiRunner != null) {
                m_AiRunner.LoadFromJson((JObject)aiRunner);
            }
        }

        #endregion

        #region EventListeners

        /// <summary>
        /// Registers 31 handlers on the global EventManager, covering class change, death, removal,
        /// roster status, skill selection and results, debug add/remove of tokens, buffs, dots,
        /// quirks and combat items, affinity changes, queries, profile and run values, boss
        /// selection, campaign and run start, reset, and selection reset.
        /// </summary>
        public void AddEventListeners() {
            EventManager.AddListener<EventActorChangeClass>(HandleEventActorChangeClass, false, 1000);
            // EventActorDeath is registered twice, with the effects handler at 0 and the logic
            // handler at -100, so the two run as separate steps for the same event.
            EventManager.AddListener<EventActorDeath>(HandleEventActorDeathEffects, false, 0);
            EventManager.AddListener<EventActorDeath>(HandleEventActorDeathLogic, false, -100);
            EventManager.AddListener<EventActorRemove>(HandleEventActorRemove, false, 0);
            EventManager.AddListener<EventRosterEntryStatusChanged>(HandleEventRosterEntryStatusChanged, false, 0);
            EventManager.AddListener<EventSkillSelectionChanged>(HandleEventSkillSelectionChanged, false, 100);
            EventManager.AddListener<EventSkillFinalizeResults>(HandleEventSkillFinalizeResults, false, 0);
            EventManager.AddListener<EventTestStatusBarChange>(HandleEventTestStatusBarChange, false, 0);
            EventManager.AddListener<EventDebugActorAddToken>(HandleEventDebugActorAddToken, false, 100);
            EventManager.AddListener<EventDebugActorAddBuff>(HandleEventDebugActorAddBuff, false, 100);
            EventManager.AddListener<EventDebugActorAddDot>(HandleEventDebugActorAddDot, false, 100);
            EventManager.AddListener<EventDebugActorAddQuirk>(HandleEventDebugActorAddQuirk, false, 100);
            EventManager.AddListener<EventDebugActorRemoveToken>(HandleEventDebugActorRemoveToken, false, 100);
            EventManager.AddListener<EventDebugActorRemoveBuff>(HandleEventDebugActorRemoveBuff, false, 100);
            EventManager.AddListener<EventDebugActorRemoveDot>(HandleEventDebugActorRemoveDot, false, 100);
            EventManager.AddListener<EventDebugActorRemoveQuirk>(HandleEventDebugActorRemoveQuirk, false, 100);
            EventManager.AddListener<EventDebugActorAddCombatItem>(HandleEventDebugActorAddCombatItem, false, 100);
            EventManager.AddListener<EventAffinityRelationshipApplied>(HandleEventAffinityRelationshipApplied, false, 1000);
            EventManager.AddListener<EventAffinityRelationshipCanceled>(HandleEventAffinityRelationshipCanceled, false, 100);
            EventManager.AddListener<EventAffinityConnectionDestroyed>(HandleEventAffinityConnectionDestroyed, false, 0);
            // Query handlers such as this one and QueryActorInstanceWithClass are registered
            // through the same AddListener call as the plain events.
            EventManager.AddListener<QueryDeathChainActors>(HandleQueryDeathChainActors, false, 0);
            EventManager.AddListener<EventProfileUnlock>(HandleEventProfileUnlock, false, 0);
            EventManager.AddListener<EventActorSurviveDeathsDoor>(HandleEventActorSurviveDeathsDoor, false, 0);
            EventManager.AddListener<EventRunValueChanged>(HandleEventRunValueChanged, false, 0);
            EventManager.AddListener<EventProfileValueChanged>(HandleEventProfileValueChanged, false, 0);
            EventManager.AddListener<QueryActorInstanceWithClass>(HandleQueryActorInstanceWithClass, false, 0);
            EventManager.AddListener<EventSelectBoss>(HandleEventSelectBoss, false, 0);
            EventManager.AddListener<EventCampaignStarted>(HandleEventCampaignStarted, false, 0);
            EventManager.AddListener<EventRunStarted>(HandleEventRunStarted, false, 0);
            EventManager.AddListener<EventActorReset>(HandleEventActorReset, false, 0);
            // Selection reset requests go through the event system as well as the direct
            // ResetSelection call made in the constructor.
            EventManager.AddListener<EventActorTryResetSelection>(HandleEventActorTryResetSelection, false, 100);
        }

        #endregion
    }
}

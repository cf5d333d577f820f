/*
 * Turns gameplay events into floating pop text over actors or at fixed positions: damage, heals,
 * stress, tokens, damage over time, resists, quirks, retreat and battle banners. Event handlers
 * build PopTextQueueElement objects and pass them to AddToQueue, which keeps one ActorPopTextQueue
 * per actor GUID. Update releases at most one element per actor each frame, and only once that
 * actor's delay has passed. Spawn then picks a GameObjectPool by display type and id, places the
 * instance and tracks it until it reports completion. Common listeners are registered once at
 * Initialize. Mode-specific listeners are swapped on game mode exit and enter, and a pause request
 * holds the queues during the transition.
 */
using RedExternal;
using System;
using System.Collections.Generic;
using FMODUnity;
using LoadingSequencer.Src;
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Actor.Queries;
using Assets.Code.Affinity;
using Assets.Code.Buff.Events;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Combat;
using Assets.Code.Combat.Events;
using Assets.Code.Combat.Presentation;
using Assets.Code.Combat.Queries;
using Assets.Code.Dot;
using Assets.Code.Dot.Events;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Inn.Events;
using Assets.Code.Inn.Presentation;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Math;
using Assets.Code.Quirk;
using Assets.Code.Quirk.Events;
using Assets.Code.Skill;
using Assets.Code.Skill.Events;
using static Assets.Code.Skill.SkillCalculation;
using Assets.Code.Source;
using Assets.Code.Audio;
using Assets.Code.Audio.Events;
using Assets.Code.Audio.Sfx;
using Assets.Code.Utils;
using Assets.Code.Token;
using Assets.Code.Token.Events;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.Utils.Attributes;
using UnityEngine;
using Assets.Code.UI;

namespace Assets.Code.UI
{
    /// <summary>
    /// Singleton behaviour that owns every pop text pool and queue; it also receives skill
    /// activation and game mode transition callbacks.
    /// </summary>
    public class PopTextManager : SingletonMonoBehaviour<PopTextManager>, IGameModeEnterStart, IGameModeExitComplete, ISkillActivated, IGameModeEnterComplete
    {
        /// <summary>
        /// Fallback prefab for any static display type whose slot in m_StaticTypePrefabs is empty.
        /// </summary>
        [Header("Prefabs")]
    	[SerializeField]
    	PopTextInstanceBhv m_DefaultPrefab = null;
    	
    	/// <summary>
    	/// Prefab for the fallback pool used when a DOT_ADD element's id has no pool of its own.
    	/// </summary>
    	[SerializeField]
    	PopTextInstanceBhv m_DefaultDotPrefab = null;
    	
    	/// <summary>
    	/// Prefab for the fallback resist pool; it must be assigned, because Initialize reads its
    	/// gameObject unconditionally.
    	/// </summary>
    	[SerializeField]
    	PopTextInstanceBhv m_DefaultResistPrefab = null;
    	
    	/// <summary>
    	/// Prefab for the fallback immune pool; like the resist default, Initialize dereferences it
    	/// without a check.
    	/// </summary>
    	[SerializeField]
    	PopTextInstanceBhv m_DefaultImmunePrefab = null;
    	
    	/// <summary>
    	/// Indexed by the filtered static display type index, so slot i belongs to
    	/// EffectDisplayType.GetFilteredTypeFromIndex(FILTER_PREDICATE_IS_STATIC, i).
    	/// </summary>
    	[SerializeField]
    	[EffectDisplayTypeArray(false)]
    	PopTextInstanceBhv[] m_StaticTypePrefabs = null;
    	
    	/// <summary>
    	/// Optional extra prefab per static type, using the same indexing; when a slot is set,
    	/// Spawn shows a second instance of that element from this pool.
    	/// </summary>
    	[SerializeField]
    	[EffectDisplayTypeArray(false)]
        PopTextInstanceBhv[] m_StaticTypeWorldSpacePrefabs = null;

        /// <summary>
        /// Optional in-line variant per static type, using the same indexing; combat uses it when
        /// the target actor's CombatActorBhv reports IsInLine.
        /// </summary>
        [SerializeField]
        [EffectDisplayTypeArray(false)]
        PopTextInstanceBhv[] m_StaticTypeInLinePrefabs = null;

        /// <summary>
        /// Parent transform that the static, in-line and world-space pools store their inactive
        /// instances under.
        /// </summary>
        [SerializeField]
        Transform m_PooledStorageTransform = null;
        
        /// <summary>
        /// Bone path handed to PopTextInstanceBhv.SetTarget when an element is attached to an
        /// actor.
        /// </summary>
        [Header("Spawning")]
        [SerializeField][Tooltip("Which bone should the Pop Text try to spawn from?")]
        string m_bonePath = null;

        /// <summary>
        /// Initial capacity given to every pool; what happens when a pool is full depends on the
        /// MaxCapacityBehaviour chosen for that pool.
        /// </summary>
        [SerializeField]
        int m_PoolCapacity = 1;

        /// <summary>
        /// Minimum gap enforced by Update between two pop texts on the same actor; other actors are
        /// not affected.
        /// </summary>
        [SerializeField]
        [Tooltip("Amount of delay between Pop Text for the same actor, in seconds")]
        float m_PerActorDelay = 1.5f;

        /// <summary>
        /// Supplies the DOT_ADD pool prefabs and resolves a dot type string to its ResourceDot for
        /// sprites and display flags.
        /// </summary>
        [Header("Resources")]
        [SerializeField][Tooltip("Database to grab dot resources from.")]
        ResourceDatabaseDots m_DotResourceDatabase;
        [SerializeField]
        ResourceDatabaseAffinityRelationship m_AffinityRelationshipDatabase;

        /// <summary>
        /// Maps resist ids to prefabs; entries with an empty id or no prefab are skipped, and a
        /// duplicate id makes Dictionary.Add throw during Initialize.
        /// </summary>
        [SerializeField]
        ResistMapping[] m_ResistPrefabs = null;

        /// <summary>
        /// Same shape as m_ResistPrefabs, but used for IMMUNE elements.
        /// </summary>
        [SerializeField]
        ResistMapping[] m_ImmunePrefabs = null;

        /// <summary>
        /// Instances currently on screen that were positioned successfully; they stay here until
        /// OnPopTextComplete or OnSkillActivated removes them.
        /// </summary>
        List<PopTextInstanceBhv> m_SpawnedPopTextInstances;
        /// <summary>
        /// Keyed by actor GUID; a queue is created on first use and dropped when the actor is
        /// removed or the game mode exits.
        /// </summary>
        Dictionary<uint, ActorPopTextQueue> m_ActorPopTextQueues;

        /// <summary>
        /// Number of static display types; it sizes the prefab arrays and drives the pool creation
        /// loop.
        /// </summary>
        readonly int m_NumberOfStaticPopupTextTypes;
        /// <summary>
        /// Full for every static type once Initialize has run, because a missing prefab falls back
        /// to m_DefaultPrefab.
        /// </summary>
        Dictionary<EffectDisplayType, GameObjectPool> m_StaticTypeObjectPools;
        /// <summary>
        /// Sparse: a type has an entry only when its world-space prefab slot is set.
        /// </summary>
        Dictionary<EffectDisplayType, GameObjectPool> m_StaticTypeWorldSpacePools;
        /// <summary>
        /// Sparse like the world-space pools; Spawn falls back to m_StaticTypeObjectPools when no
        /// entry exists.
        /// </summary>
        Dictionary<EffectDisplayType, GameObjectPool> m_StaticTypeInLinePools;

        /// <summary>
        /// Keyed by token resource name; tokens that share one prefab share one pool.
        /// </summary>
        Dictionary<string, GameObjectPool> m_TokenObjectPools;
        Dictionary<string, GameObjectPool> m_DotAddedObjectPools;
        Dictionary<string, GameObjectPool> m_ResistObjectPools;
        Dictionary<string, GameObjectPool> m_ImmuneObjectPools;
        GameObjectPool m_DefaultDotPool;
        GameObjectPool m_DefaultResistPool;
        GameObjectPool m_DefaultImmunePool;

        /// <summary>
        /// Prevents mode listeners from being registered twice; it is cleared on mode exit and set
        /// after a successful registration.
        /// </summary>
        bool m_modeListenersInitialized       = false;

		/// <summary>
		/// Vertical step between stacked token pop texts in spawner space; Spawn multiplies it by
		/// the current stack slot from 0 to 3.
		/// </summary>
		[SerializeField]
		float m_staggeredTokenSpacing = 50f;
		
        /// <summary>
        /// A list rather than a set, so one requester can add several entries and each must be
        /// removed separately; while any entry exists, Update spawns nothing and
        /// IsPopTextDisplaying returns false.
        /// </summary>
        List<object> m_PauseRequests = new List<object>();

        /// <summary>
        /// Sizes the static prefab arrays from the filtered type count and pre-sizes the queue map
        /// and the spawned list; serialized values replace these arrays when Unity deserializes the
        /// component.
        /// </summary>
        PopTextManager()
        {
            m_NumberOfStaticPopupTextTypes = EffectDisplayType.GetFilteredCount(EffectDisplayType.FILTER_PREDICATE_IS_STATIC);
            m_StaticTypePrefabs = new PopTextInstanceBhv[m_NumberOfStaticPopupTextTypes];     
            m_StaticTypeWorldSpacePrefabs = new PopTextInstanceBhv[m_NumberOfStaticPopupTextTypes];
            for (int i = 0; i < m_NumberOfStaticPopupTextTypes; i++)
            {
                m_StaticTypePrefabs[i] = null;
                m_StaticTypeWorldSpacePrefabs[i] = null;
		    }

            m_ActorPopTextQueues = new Dictionary<uint, ActorPopTextQueue>(8);

            m_SpawnedPopTextInstances = new List<PopTextInstanceBhv>(10);
        }

        /// <summary>
        /// Drops every pause request so a later start does not inherit a paused state.
        /// </summary>
        protected override void DoShutdown()
        {
            m_PauseRequests.Clear();
        }

        /// <summary>
        /// Builds every pool before any event listener exists, so no handler can reach a pool that
        /// is missing.
        /// </summary>
        [SystemStart(null, false)]
        [RunInMainThread]
        protected override void Initialize()
        {
            base.Initialize();
            m_StaticTypeObjectPools      = new Dictionary<EffectDisplayType, GameObjectPool>();
            m_StaticTypeWorldSpacePools = new Dictionary<EffectDisplayType, GameObjectPool>();
            m_StaticTypeInLinePools     = new Dictionary<EffectDisplayType, GameObjectPool>();
            // Index i maps to the same display type here as it does in the three prefab arrays.
            for (int i = 0; i < m_NumberOfStaticPopupTextTypes; i++)
            {
                EffectDisplayType type = EffectDisplayType.GetFilteredTypeFromIndex(EffectDisplayType.FILTER_PREDICATE_IS_STATIC, i);

                PopTextInstanceBhv prefab = m_StaticTypePrefabs[i];
                if (prefab == null)
                {
                    prefab = m_DefaultPrefab;
                }

                m_StaticTypeObjectPools[type] = CreatePool(prefab.gameObject, m_PooledStorageTransform);
                // World-space and in-line pools are created only for filled slots, so later
                // lookups must tolerate missing keys.
                if (m_StaticTypeWorldSpacePrefabs[i] != null)
                {
                    m_StaticTypeWorldSpacePools.Add(type, CreatePool(m_StaticTypeWorldSpacePrefabs[i].gameObject, m_PooledStorageTransform));
                }
                if(m_StaticTypeInLinePrefabs[i] != null)
                {
                    m_StaticTypeInLinePools.Add(type, CreatePool(m_StaticTypeInLinePrefabs[i].gameObject, m_PooledStorageTransform));
                }
            }

            // Token pools are parented to a new child object, not to m_PooledStorageTransform.
            int numTokenResources = Singleton<ResourceDatabaseTokens>.Instance.GetNumberOfResources();
            m_TokenObjectPools = new Dictionary<string, GameObjectPool>(numTokenResources);
            // Deduplicates pools by prefab: a second token resource with the same
            // m_ApplyPopTextPrefab reuses the first pool instead of creating another.
            var resourceTokenPools = new Dictionary<GameObject, GameObjectPool>();
            var TokenPool = new GameObject("TokenPool");
            TokenPool.transform.SetParent(transform, false);
            foreach(var h in Singleton<ResourceDatabaseTokens>.Instance.LoadAllResources())
            {
                // Blocks until this resource handle has finished loading, because h.Result is read
                // right after.
                h.WaitForCompletion();
                if(h.Result.m_ApplyPopTextPrefab != null)
                {
                    GameObjectPool tokenPool;
                    if(! resourceTokenPools.TryGetValue(h.Result.m_ApplyPopTextPrefab, out tokenPool))
                    {
                        // Token pools use Expand, so a burst of token pop texts grows the pool
                        // instead of recycling or refusing.
                        tokenPool = new GameObjectPool(h.Result.m_ApplyPopTextPrefab, TokenPool.transform, m_PoolCapacity, ObjectPool<GameObject>.MaxCapacityBehaviour.Expand);
                        resourceTokenPools.Add(h.Result.m_ApplyPopTextPrefab, tokenPool);
                    }
                    m_TokenObjectPools.Add(h.Result.name, tokenPool);
                }
            }

            int numDotResources = m_DotResourceDatabase.GetNumberOfResources();
            m_DotAddedObjectPools = new Dictionary<string, GameObjectPool>(numDotResources);
            var DotPool = new GameObject("DotAddedPool");
            DotPool.transform.SetParent(transform, false);
            // Dot resources without a pop text prefab get no entry, and Spawn falls back to
            // m_DefaultDotPool for them.
            foreach(var res in m_DotResourceDatabase.LoadAllResources(false))
            {
                if (res.m_PoptextPrefab != null)
                {
                    m_DotAddedObjectPools.Add(res.name, CreatePool(res.m_PoptextPrefab, DotPool.transform));
                }
            }
            // ReturnNull: once this pool is exhausted, Spawn gets null and that pop text is
            // dropped.
            m_DefaultDotPool = new GameObjectPool(m_DefaultDotPrefab.gameObject, DotPool.transform, m_PoolCapacity, ObjectPool<GameObject>.MaxCapacityBehaviour.ReturnNull);

            m_ResistObjectPools = new Dictionary<string, GameObjectPool>(m_ResistPrefabs.Length);
            var ResistPool = new GameObject("ResistPool");
            ResistPool.transform.SetParent(transform, false);
			foreach (var resistPoolTargetType in m_ResistPrefabs)
            {
                // Skips incomplete mappings rather than creating a pool with an empty key or no
                // prefab.
                if (string.IsNullOrEmpty(resistPoolTargetType.ResistId) || resistPoolTargetType.Prefab == null)
                {
                    continue;
                }
                m_ResistObjectPools.Add(resistPoolTargetType.ResistId, new GameObjectPool(resistPoolTargetType.Prefab.gameObject, ResistPool.transform, m_PoolCapacity, ObjectPool<GameObject>.MaxCapacityBehaviour.ReturnNull));
            }
			// The default resist pool uses CreatePool, so it recycles its oldest instance instead
			// of returning null like the per-id resist pools.
			m_DefaultResistPool = CreatePool(m_DefaultResistPrefab.gameObject, ResistPool.transform);

			m_ImmuneObjectPools = new Dictionary<string, GameObjectPool>(m_ImmunePrefabs.Length);
            var ImmunePool = new GameObject("ImmunePool");
            ImmunePool.transform.SetParent(transform, false);
			foreach (var immunePoolTargetType in m_ImmunePrefabs)
            {
                if (string.IsNullOrEmpty(immunePoolTargetType.ResistId) || immunePoolTargetType.Prefab == null)
                {
                    continue;
                }
                m_ImmuneObjectPools.Add(immunePoolTargetType.ResistId, new GameObjectPool(immunePoolTargetType.Prefab.gameObject, ImmunePool.transform, m_PoolCapacity, ObjectPool<GameObject>.MaxCapacityBehaviour.ReturnNull));
            }
			m_DefaultImmunePool = CreatePool(m_DefaultImmunePrefab.gameObject, ResistPool.transform);

			// Registered last, after every pool dictionary has been filled.
			AddCommonEventListeners();
        }

        /// <summary>
        /// Shared factory for pools that, when full, reuse their oldest live instance.
        /// </summary>
        GameObjectPool CreatePool(GameObject prefab, Transform storageTransform)
        {
            return new GameObjectPool(prefab, storageTransform, m_PoolCapacity, ObjectPool<GameObject>.MaxCapacityBehaviour.RecycleOldest);
        }

        /// <summary>
        /// Runs only while no pause requests exist. Each actor queue releases at most one element
        /// per frame, and only after m_PerActorDelay has elapsed since that queue's last spawn.
        /// </summary>
        void Update()
        {
            if (m_PauseRequests.Count == 0)
            {
                foreach (var actorPopTextQueue in m_ActorPopTextQueues.Values)
                {
                    if (actorPopTextQueue.TimeSinceLastPopText >= m_PerActorDelay && actorPopTextQueue.NumQueued != 0)
                    {
                        PopTextQueueElement nextQueuedElement = actorPopTextQueue.GetNextQueuedElement();
                        if (nextQueuedElement != null)
                        {
                            // A refused element goes back through AddToQueue; its actor's queue is
                            // already in the dictionary, so no key is added while the dictionary
                            // is being enumerated.
                            if (nextQueuedElement.CanSpawn())
                            {
                                Spawn(nextQueuedElement);
                                // Tells the queue a spawn happened, so the per-actor delay applies
                                // to its next element.
                                actorPopTextQueue.OnSpawn();
                            }
                            else
                            {
                                AddToQueue(nextQueuedElement);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unregisters both sets of listeners; the mode set is chosen from whatever mode is current
        /// at destruction time.
        /// </summary>
        protected override void OnDestroy()
        {
            RemoveCommonEventListeners();
            RemoveGameModeEventListeners(GameModeMgr.CurrentMode);
        }

        /// <summary>
        /// Keeps the Inspector array at exactly one slot per static display type, so Initialize's
        /// index loop stays in bounds.
        /// </summary>
        void OnValidate()
        {
            if (m_StaticTypePrefabs.Length != m_NumberOfStaticPopupTextTypes)
            {
                Array.Resize(ref m_StaticTypePrefabs, m_NumberOfStaticPopupTextTypes);
            }
        }

	    /// <summary>
	    /// Serializable pairing of a tag with a pop text prefab, exposed through read-only
	    /// properties.
	    /// </summary>
	    [Serializable]
	    public class DotPopTextData
	    {
		    [SerializeField]
		    string m_Tag;
		    public string Tag => m_Tag;

		    [SerializeField]
		    PopTextInstanceBhv m_PopTextPrefab;
		    public PopTextInstanceBhv PoptextPrefab => m_PopTextPrefab;
	    }

        #region IGameModeEnterStart, IGameModeExitComplete, IGameModeEnterComplete

        /// <summary>
        /// No work is needed when a mode starts entering; listeners and unpausing wait for
        /// OnGameModeEnterComplete.
        /// </summary>
        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
        }

        /// <summary>
        /// Unregisters the leaving mode's listeners and discards every queued element, then pauses
        /// until the next mode finishes entering.
        /// </summary>
        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            RemoveGameModeEventListeners(exitingGameMode);
            m_modeListenersInitialized = false;

            m_ActorPopTextQueues.Clear();

            AddPauseRequest(this);
        }

        /// <summary>
        /// The flag stops a second enter-complete from registering the same handlers again. The
        /// pause request added on exit is removed here whether or not listeners were added.
        /// </summary>
        public void OnGameModeEnterComplete(GameModeType enteringGameMode, bool isLoad)
        {
            if(!m_modeListenersInitialized)
            {
                AddGameModeEventListeners(enteringGameMode);
                m_modeListenersInitialized = true;
            }
            RemovePauseRequest(this);
        }

        #endregion

        #region event handling

        /// <summary>
        /// Listeners that stay active in every game mode, from Initialize until OnDestroy.
        /// </summary>
        void AddCommonEventListeners()
        {
            EventManager.AddListener<EventActorRemove>(HandleEventActorRemove);
            EventManager.AddListener<EventTokenAdded>(HandleEventTokenAdded);

            EventManager.AddListener<EventBuffAdded>(HandleEventBuffAdded);

            EventManager.AddListener<EventDotAdded>(HandleEventDotAdded);
            EventManager.AddListener<EventDotApplied>(HandleEventDotApplied);
            EventManager.AddListener<EventDotRemoved>(HandleEventDotRemoved);

            EventManager.AddListener<EventActorHealthDamage>(HandleEventActorHealthDamage);
            EventManager.AddListener<EventActorResist>(HandleEventActorResist);

            EventManager.AddListener<EventStressDamage>(HandleEventStressDamage);
            EventManager.AddListener<EventStressHeal>(HandleEventStressHeal);

            EventManager.AddListener<EventQuirkAdded>(HandleEventQuirkAdded);
            EventManager.AddListener<EventQuirkRemoved>(HandleEventQuirkRemoved);
        }

        void RemoveCommonEventListeners()
        {
            EventManager.RemoveListener<EventActorRemove>(HandleEventActorRemove);
            EventManager.RemoveListener<EventBuffAdded>(HandleEventBuffAdded);
            EventManager.RemoveListener<EventTokenAdded>(HandleEventTokenAdded);

            EventManager.RemoveListener<EventDotAdded>(HandleEventDotAdded);
            EventManager.RemoveListener<EventDotApplied>(HandleEventDotApplied);
            EventManager.RemoveListener<EventDotRemoved>(HandleEventDotRemoved);

            EventManager.RemoveListener<EventActorHealthDamage>(HandleEventActorHealthDamage);
            EventManager.RemoveListener<EventActorResist>(HandleEventActorResist);

            EventManager.RemoveListener<EventStressDamage>(HandleEventStressDamage);
            EventManager.RemoveListener<EventStressHeal>(HandleEventStressHeal);

            EventManager.RemoveListener<EventQuirkAdded>(HandleEventQuirkAdded);
            EventManager.RemoveListener<EventQuirkRemoved>(HandleEventQuirkRemoved);
        }

        /// <summary>
        /// Only COMBAT, DRIVING and INN have mode-specific listeners; any other mode registers
        /// nothing.
        /// </summary>
        void AddGameModeEventListeners(GameModeType gameModeType)
        {
            if (gameModeType == GameModeType.COMBAT)
            {
                AddCombatEventListeners();
            }
            else if (gameModeType == GameModeType.DRIVING)
            {
                AddDrivingListeners();
            }
            else if (gameModeType == GameModeType.INN)
            {
                AddRestEventListeners();
            }
        }

        /// <summary>
        /// Must receive the same mode passed to AddGameModeEventListeners, or the wrong set is
        /// removed.
        /// </summary>
        void RemoveGameModeEventListeners(GameModeType gameModeType)
        {
            if (gameModeType == GameModeType.COMBAT)
            {
                RemoveCombatEventListeners();
            }
            else if (gameModeType == GameModeType.DRIVING)
            {
                RemoveDrivingListeners();
            }
            else if (gameModeType == GameModeType.INN)
            {
                RemoveRestEventListeners();
            }
        }

        /// <summary>
        /// Combat-only handlers: retreat, token negate, replace and consume, battle banners, and
        /// the combat variant of heal display.
        /// </summary>
        void AddCombatEventListeners()
        {
            EventManager.AddListener<EventBattleRetreat>(HandleEventBattleRetreat);
            EventManager.AddListener<EventBattleRetreatFailed>(HandleEventBattleRetreatFailed);

            EventManager.AddListener<EventTokenNegated>(HandleEventTokenNegated);
            EventManager.AddListener<EventTokenReplaced>(HandleEventTokenReplaced);
            EventManager.AddListener<EventTokenConsumed>(HandleEventTokenConsumed);

            EventManager.AddListener<EventBattleBegin>(HandleEventBattleBegin);
            EventManager.AddListener<EventFinalRound>(HandleEventFinalRound);

            // Combat routes heals to the combat handler, which uses the HEALTH_HEAL types; driving
            // and inn use the non-combat handler.
            EventManager.AddListener<EventActorHealthHeal>(HandleEventActorHealthHealCombat);
        }

        void RemoveCombatEventListeners()
        {
            EventManager.RemoveListener<EventBattleRetreat>(HandleEventBattleRetreat);
            EventManager.RemoveListener<EventBattleRetreatFailed>(HandleEventBattleRetreatFailed);

            EventManager.RemoveListener<EventTokenNegated>(HandleEventTokenNegated);
            EventManager.RemoveListener<EventTokenReplaced>(HandleEventTokenReplaced);
            EventManager.RemoveListener<EventTokenConsumed>(HandleEventTokenConsumed);

            EventManager.RemoveListener<EventBattleBegin>(HandleEventBattleBegin);
            EventManager.RemoveListener<EventFinalRound>(HandleEventFinalRound);

            EventManager.RemoveListener<EventActorHealthHeal>(HandleEventActorHealthHealCombat);
        }

        /// <summary>
        /// Driving handlers: hospital quirk treatment and non-combat heal display.
        /// </summary>
        void AddDrivingListeners()
        {
            EventManager.AddListener<EventHospitalQuirkTreated>(HandleEventHospitalQuirkTreated);
            
            EventManager.AddListener<EventActorHealthHeal>(HandleEventActorHealthHealNonCombat);
        }
        
        void RemoveDrivingListeners()
        {
            EventManager.RemoveListener<EventHospitalQuirkTreated>(HandleEventHospitalQuirkTreated);
            
            EventManager.RemoveListener<EventActorHealthHeal>(HandleEventActorHealthHealNonCombat);
        }

        /// <summary>
        /// Inn handlers: skill results, blocked rest items and non-combat heal display.
        /// </summary>
        void AddRestEventListeners()
        {
            EventManager.AddListener<EventSkillFinalizeResults>(HandleEventSkillFinalizeResults);

            EventManager.AddListener<EventRestItemBlocked>(HandleEventRestItemBlocked);

            EventManager.AddListener<EventActorHealthHeal>(HandleEventActorHealthHealNonCombat);
        }

        void RemoveRestEventListeners()
        {
            EventManager.RemoveListener<EventSkillFinalizeResults>(HandleEventSkillFinalizeResults);

            EventManager.RemoveListener<EventRestItemBlocked>(HandleEventRestItemBlocked);

            EventManager.RemoveListener<EventActorHealthHeal>(HandleEventActorHealthHealNonCombat);
        }

        /// <summary>
        /// Dropping the queue discards anything still waiting for the removed actor, so it never
        /// spawns.
        /// </summary>
        void HandleEventActorRemove(EventActorRemove actorRemove)
        {
            if (m_ActorPopTextQueues.ContainsKey(actorRemove.m_ActorGuid))
            {
                m_ActorPopTextQueues.Remove(actorRemove.m_ActorGuid);
            }
        }

        /// <summary>
        /// Both the source type and the buff itself must allow pop text. A buff eligible as both
        /// buff and debuff shows only as BUFF, because that branch is tested first.
        /// </summary>
        void HandleEventBuffAdded(EventBuffAdded evt)
        {
            if(! evt.SourceType.m_IsPopTextEligible || ! evt.Buff.m_showPopText)
            {
                return;
            }

            if (evt.Buff.IsEligibleToShowAsBuffPopText)
            {
                PopTextQueueElement buffQueueElement = new PopTextQueueElement(evt.TargetActorGuid, EffectDisplayType.BUFF, true)
                {
                    SfxAttempt = new PopTextSfxAttempt(AudioPathUtils.MakeBattleStatusEventRef("buff")),
                    CanSpawnDelegate = CanSpawnInnEntryPopTexts
                };
                AddToQueue(buffQueueElement);
            }
            else if (evt.Buff.IsEligibleToShowAsDebuffPopText)
            {
                PopTextQueueElement debuffQueueElement = new PopTextQueueElement(evt.TargetActorGuid, EffectDisplayType.DEBUFF, true)
                {
                    SfxAttempt = new PopTextSfxAttempt(AudioPathUtils.MakeBattleStatusEventRef("debuff")),
                    CanSpawnDelegate = CanSpawnInnEntryPopTexts
                };
                AddToQueue(debuffQueueElement);
            }
        }

        /// <summary>
        /// Shows a DOT_ADD element with the dot's sprite. A dot type with no ResourceDot produces
        /// nothing.
        /// </summary>
        void HandleEventDotAdded(EventDotAdded evt)
        {
            if(! evt.m_SourceType.m_IsPopTextEligible)
            {
                return;
            }
            ResourceDot dotResource = GetResourceFromDotDefinition(evt.m_DotDefinition);
            if(dotResource == null)
            {
                return;
            }
            var actorGuid = evt.m_Actor.ActorGuid;
            // A team string is produced only for heal-over-time dots; other dots pass null to the
            // audio path builder.
            var teamString = MakeBattleDotTeamString(evt.m_DotDefinition.IsHoT, actorGuid);
            PopTextQueueElement popTextQueueElement = new PopTextQueueElement(actorGuid, EffectDisplayType.DOT_ADD, true)
            {
                Id = dotResource.name,
                LocId = "pop_text_dot_added_" + dotResource.name,
                SpriteData = dotResource.m_DotSprite,
                SfxAttempt = new Assets.Code.Audio.Sfx.PopTextSfxAttempt(AudioPathUtils.MakeBattleDotAddEvent(dotResource.name, teamString))
            };
            AddToQueue(popTextQueueElement);
        }

        void HandleEventDotRemoved(EventDotRemoved evt)
        {
            if(! evt.Source.m_IsPopTextEligible)
            {
                return;
            }
            // Only skills and trinkets should have "cured" popups.
            if (evt.Source != SourceType.SKILL && evt.Source != SourceType.TRINKET)
            {
                return;
            }

            // A dot type with no resource, or one whose resource disables cured text, shows
            // nothing.
            ResourceDot dotResource = GetResourceFromDotDefinition(evt.Dot);
            if (dotResource == null || !dotResource.m_ShowCuredText)
            {
                return;
            }
            // Actors tagged as corpses get no cured popup.
            if (SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(evt.Actor.m_ActorGuid).ContainsTag("corpse"))
            {
                return;
            }

            PopTextQueueElement popTextQueueElement = new PopTextQueueElement(evt.Actor.m_ActorGuid, EffectDisplayType.CURED, true)
            {
                Id = "dot_cured",
                LocId = "pop_text_cured",
                SfxAttempt = new PopTextSfxAttempt(AudioPathUtils.MakeBattleStatusEventRef("cure"))
            };
            AddToQueue(popTextQueueElement);
        }

        /// <summary>
        /// Unlike the add and remove handlers, this one has no source eligibility check; the
        /// resource's m_ShowAppliedPopText flag alone decides.
        /// </summary>
        void HandleEventDotApplied(EventDotApplied evt)
        {
            ResourceDot dotResource = GetResourceFromDotDefinition(evt.m_dotType);
            if (dotResource == null) 
            {
                return;
            }
            if(! dotResource.m_ShowAppliedPopText)
            {
                return;
            }

            // Shows the larger magnitude of the two changes: health -3 with stress +5 gives 5.
            // When both are zero, no pop text is queued.
            float dotChangeAmount = Mathf.Max(Mathf.Abs(evt.m_effectApplyCombinedResult.HealthChange), Mathf.Abs(evt.m_effectApplyCombinedResult.StressChange));
            if (dotChangeAmount != 0.0f)
            {
                var actorGuid = evt.m_actorGuid;
                var teamString = MakeBattleDotTeamString(evt.m_effectApplyCombinedResult.IsHeal, actorGuid);
                PopTextQueueElement popTextQueueElement = new PopTextQueueElement(actorGuid, EffectDisplayType.DOT_APPLIED, true)
                {
                    Id = dotResource.name,
                    NumberData = Mathf.Abs(dotChangeAmount),
                    LocId = "pop_text_dot_applied_" + dotResource.name,
                    SpriteData = dotResource.m_DotSprite,
                    SfxAttempt = new Assets.Code.Audio.Sfx.PopTextSfxAttempt(AudioPathUtils.MakeBattleDotTickEvent(dotResource.name, teamString))
                };
                AddToQueue(popTextQueueElement);
            }
        }

        /// <summary>
        /// In the inn, skill outcomes arrive through this event rather than through
        /// OnSkillActivated.
        /// </summary>
        void HandleEventSkillFinalizeResults(EventSkillFinalizeResults skillFinalizeResultsEvent)
        {
            ProcessSkillResults(skillFinalizeResultsEvent.m_ActorResults);
        }

        /// <summary>
        /// Ignores events already marked as displayed, plus debug and dot sources, since dot ticks
        /// are shown through EventDotApplied.
        /// </summary>
        void HandleEventActorHealthHealCombat(EventActorHealthHeal actorHealthHealEvent)
        {
            if (actorHealthHealEvent.m_HasDisplayed)
            {
                return;
            }
            if (actorHealthHealEvent.m_SourceType == SourceType.DEBUG || actorHealthHealEvent.m_SourceType == SourceType.DOT)
            {
                return;
            }
            uint actorGuid = actorHealthHealEvent.m_ActorGuid;
            bool isCrit = actorHealthHealEvent.m_IsCrit;
            // Rounds up: 2.1 becomes 3, and -1.5 becomes -1, which the next line clamps to 0.
            float roundedHeal = Mathf.CeilToInt(actorHealthHealEvent.m_HealthHeal);
            // Clamp roundedHeal so that pop text is not negative if the rounded heal is negative.
            roundedHeal = roundedHeal < 0 ? 0 : roundedHeal;
            PopTextQueueElement healthHealElement = new PopTextQueueElement(actorGuid, isCrit ? EffectDisplayType.HEALTH_HEAL_CRIT : EffectDisplayType.HEALTH_HEAL, true)
            {
                NumberData = roundedHeal,
                SfxAttempt = new PopTextSfxAttempt(MakeBattleHealEvent(actorGuid, isCrit)),
                CanSpawnDelegate = CanSpawnInnEntryPopTexts
            };
            AddToQueue(healthHealElement);
        }
		
		/// <summary>
		/// Same flow as the combat heal handler, but it also drops driving and hospital sources and
		/// uses the NONCOMBAT display types.
		/// </summary>
		void HandleEventActorHealthHealNonCombat(EventActorHealthHeal actorHealthHealEvent)
        {
            if(actorHealthHealEvent.m_HasDisplayed)
            {
                return;
            }
            SourceType sourceType = actorHealthHealEvent.m_SourceType;
			if (sourceType == SourceType.DEBUG || sourceType == SourceType.DOT || 
                sourceType == SourceType.DRIVING || sourceType == SourceType.HOSPITAL)
			{ 
				return;
			}
            uint actorGuid = actorHealthHealEvent.m_ActorGuid;
            bool isCrit = actorHealthHealEvent.m_IsCrit;
            float roundedHeal = Mathf.CeilToInt(actorHealthHealEvent.m_HealthHeal);
            // Clamp roundedHeal so that pop text is not negative if the rounded heal is negative.
            roundedHeal = roundedHeal < 0 ? 0 : roundedHeal;

            PopTextQueueElement healthHealElement = new PopTextQueueElement(actorGuid, isCrit ? EffectDisplayType.HEALTH_HEAL_CRIT_NONCOMBAT : EffectDisplayType.HEALTH_HEAL_NONCOMBAT, true)
            {
                NumberData = roundedHeal,
                SfxAttempt = new PopTextSfxAttempt(MakeBattleHealEvent(actorGuid, isCrit)),
                CanSpawnDelegate = CanSpawnInnEntryPopTexts
            };

            AddToQueue(healthHealElement);
        }

        /// <summary>
        /// Unpacks the event into the shared overload, which negate and replace events also use.
        /// </summary>
        void HandleEventTokenAdded(EventTokenAdded tokenAddedEvent)
        {
            HandleEventTokenAdded(
                tokenAddedEvent.m_ActorGuid, 
                tokenAddedEvent.m_TokenId, 
                tokenAddedEvent.m_AddAmount, 
                tokenAddedEvent.m_SourceType, 
                tokenAddedEvent.m_SourceId, 
                tokenAddedEvent.m_IsPopTextValid
            );
        }

        /// <summary>
        /// Hidden tokens produce nothing. Visible ones show the token sprite, the added amount and
        /// a source description.
        /// </summary>
        void HandleEventTokenAdded(uint actorGuid, string tokenId, int addAmount, SourceType sourceType, string sourceid, bool isPopTextValid)
        {
            if(!isPopTextValid)
            {
                return;
            }

            TokenDefinition tokenDefinition = SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.GetLibraryElement(tokenId);
            if (!tokenDefinition.IsHidden)
            {
                ResourceToken tokenResource = Singleton<ResourceDatabaseTokens>.Instance.GetResource(tokenId);

                ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
                // Gender stays null when the actor or its data class is missing; it only affects
                // how the source description is localized.
                string gender = null;
                if (actorInstance != null && actorInstance.ActorDataClass != null)
                {
                    gender = actorInstance.ActorDataClass.m_LocalizationGender;
                }

                bool isFriendlyActor = AudioConditionUtils.IsHero(actorInstance) || AudioConditionUtils.IsAlly(actorInstance);

                string sourceDescription = SourceDescription.GetSourceDescription(sourceType, sourceid, gender, isFriendlyActor);
                // With no source description the generic localized label is used; otherwise a
                // colon is appended so the amount can follow it.
                if (string.IsNullOrEmpty(sourceDescription))
                {
                    sourceDescription = Singleton<Localization>.Instance.GetString("pop_text_token");
                }
                else
                {
                    sourceDescription += ":";
                }

                PopTextQueueElement popTextQueueElement = new PopTextQueueElement(actorGuid, EffectDisplayType.TOKEN, true)
                {
                    Id = tokenId,
                    StringData = sourceDescription,
                    NumberData = addAmount,
                    SpriteData = tokenResource.m_TokenSprite,
                    SfxAttempt = new PopTextSfxAttempt(tokenResource.m_AddedAudioEventRef, tokenDefinition.IsPositive, tokenDefinition.IsNegative)
                };
                AddToQueue(popTextQueueElement);
            }
        }

        void HandleEventTokenConsumed(EventTokenConsumed tokenConsumedEvent)
        {
            // Untracked consumes (previews and missed hits) spend nothing, so they produce no pop text.
            if (tokenConsumedEvent.m_TokenConsumeType == TokenConsumeType.UNTRACKED)
            {
                return;
            }
            // The localized description key is "pop_text_" followed by the token id.
            string tokenId = tokenConsumedEvent.m_TokenId;
            var tokenDefinition = SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.GetLibraryElement(tokenId);
            // A missing definition does not suppress the popup; both sfx flags then become false.
            if (tokenDefinition != null && !tokenDefinition.m_ShowConsumePopText)
            {
                return;
            }
            ResourceToken tokenResource = Singleton<ResourceDatabaseTokens>.Instance.GetResource(tokenId);
            string description = Singleton<Localization>.Instance.GetString("pop_text_" + tokenId);
            PopTextQueueElement popTextQueueElement = new PopTextQueueElement(tokenConsumedEvent.m_ActorGuid, EffectDisplayType.TOKEN, true)
            {
                Id = tokenId,
                StringData = description,
                SpriteData = tokenResource.m_TokenSprite,
                SfxAttempt = new PopTextSfxAttempt(tokenResource.m_ConsumedAudioEventRef, tokenDefinition != null && tokenDefinition.IsPositive, tokenDefinition != null && tokenDefinition.IsNegative),
                NumberData = 1
            };
            AddToQueue(popTextQueueElement);
        }

        /// <summary>
        /// A negation is shown as one added token of the cause token id, through the add path.
        /// </summary>
        void HandleEventTokenNegated(EventTokenNegated tokenNegateEvent)
        {
            HandleEventTokenAdded(
                tokenNegateEvent.m_ActorGuid, 
                tokenNegateEvent.m_CauseTokenId, 
                1, 
                tokenNegateEvent.m_SourceType, 
                tokenNegateEvent.m_SourceId, 
                tokenNegateEvent.m_IsPopTextValid
            );
        }

        /// <summary>
        /// A replacement is shown as one added token of the replacing token id.
        /// </summary>
        void HandleEventTokenReplaced(EventTokenReplaced tokenReplacedEvent)
        {
            HandleEventTokenAdded(
                tokenReplacedEvent.m_ActorGuid, 
                tokenReplacedEvent.m_ReplaceAddTokenId, 
                1, 
                tokenReplacedEvent.m_SourceType, 
                tokenReplacedEvent.m_SourceId, 
                tokenReplacedEvent.m_IsPopTextValid
            );
        }

        /// <summary>
        /// Skips events already marked as displayed and events from debug, dot or overstress
        /// sources.
        /// </summary>
        void HandleEventActorHealthDamage(EventActorHealthDamage actorHealthDamageEvent)
        {
            if(actorHealthDamageEvent.m_HasDisplayed)
            {
                return;
            }
            if (actorHealthDamageEvent.m_SourceType == SourceType.DEBUG || 
                actorHealthDamageEvent.m_SourceType == SourceType.DOT || 
                actorHealthDamageEvent.m_SourceType == SourceType.OVERSTRESS)
            {
                return;
            }

            // Always add any health damage to the pop-ups.
            bool hasHpLossSfx = true;
            bool isInLine = true;
            // The same value is passed as base and actual damage, so the block branch never
            // applies, and isInLine forces the in-line display type.
            QueueHealthDamage(
                actorHealthDamageEvent.m_ActorGuid,
                actorHealthDamageEvent.m_HealthDamage,
                actorHealthDamageEvent.m_HealthDamage,
                true,
                actorHealthDamageEvent.m_IsCrit,
                actorHealthDamageEvent.m_IsRiposte,
                hasHpLossSfx,
                isInLine,
                false);
        }

        /// <summary>
        /// Resists of the "death" id never show. Always-resist events become IMMUNE and others
        /// become RESIST, both with the same resist sound.
        /// </summary>
        void HandleEventActorResist(EventActorResist actorResistEvent)
        {
            if(! actorResistEvent.m_IsPopTextValid)
            {
                return;
            }

            const string deathId = "death";
            if(String.Compare(actorResistEvent.m_ResistId, deathId) == 0)
            {
                return;
            }
            if(actorResistEvent.m_IsAlwaysResist)
            {
                PopTextQueueElement popTextQueueElement = new PopTextQueueElement(actorResistEvent.m_TargetActorGuid, EffectDisplayType.IMMUNE, true)
                {
                    Id = actorResistEvent.m_ResistId,
                    SfxAttempt = new PopTextSfxAttempt(AudioPathUtils.MakeBattleStatusEventRef("resist"))
                };
                AddToQueue(popTextQueueElement);
                
            } else {
            
                PopTextQueueElement popTextQueueElement = new PopTextQueueElement(actorResistEvent.m_TargetActorGuid, EffectDisplayType.RESIST, true)
                {
                    Id = actorResistEvent.m_ResistId,
                    SfxAttempt = new PopTextSfxAttempt(AudioPathUtils.MakeBattleStatusEventRef("resist"))
                };
                AddToQueue(popTextQueueElement);
            }
        }

        /// <summary>
        /// A zero stress change shows nothing. In driving, outside a story screen, the smaller
        /// display variant is used.
        /// </summary>
        void HandleEventStressDamage(EventStressDamage stressDamageEvent)
        {
            if (stressDamageEvent.m_StressDamageAmount == 0.0f)
            {
                return;
            }

            EffectDisplayType displayType = EffectDisplayType.STRESS_DAMAGE;
            GameModeType gameMode = GameModeMgr.CurrentMode;
            if (GameModeType.DRIVING == gameMode && CommonUiBhv.Instance.IsStoryScreenActive == false)
            {
                displayType = EffectDisplayType.STRESS_DAMAGE_SMALL;
            }

            // Dot-sourced stress uses the horror dot tick sound. Other sources use "stressup",
            // with "_battle" appended in combat, giving "stressup_battle".
            EventReference eventRef;
            if (stressDamageEvent.m_SourceType == SourceType.DOT)
            {
                eventRef = AudioPathUtils.MakeBattleDotTickEvent("horror", null);
            }
            else
            {
                bool incombat = gameMode == GameModeType.COMBAT;
                string incombatvar = incombat ? "_battle" : string.Empty;
                eventRef = AudioPathUtils.MakeBattleStatusEventRef("stressup" + incombatvar);
            }

            PopTextQueueElement popTextQueueElement = new PopTextQueueElement(stressDamageEvent.m_ActorGuid, displayType, true)
            {
                NumberData = stressDamageEvent.m_StressDamageAmount,
                SfxAttempt = new PopTextSfxAttempt(eventRef),
                CanSpawnDelegate = CanSpawnStressPopText
            };
            AddToQueue(popTextQueueElement);
        }

        /// <summary>
        /// Only the inn can hold stress popups back; in every other mode they may spawn at once.
        /// </summary>
        bool CanSpawnStressPopText()
        {
            bool canSpawn = true;
            GameModeMgr gameModeMgr = Singleton<GameModeMgr>.Instance;
            GameModeType mode = gameModeMgr.GetCurrentMode();
            if (mode == GameModeType.INN)
            {
                canSpawn = CanSpawnInnEntryPopTexts();
            }
            return canSpawn;
        }

        /// <summary>
        /// Mirrors stress damage, but overstress heals are suppressed and the sound is always
        /// "stressdown", or "stressdown_battle" in combat.
        /// </summary>
        void HandleEventStressHeal(EventStressHeal stressHealEvent)
        {
            if (stressHealEvent.m_StressHealAmount == 0.0f)
            {
                return;
            }

            if (stressHealEvent.m_SourceType == SourceType.OVERSTRESS)
            {
                return;
            }

            EffectDisplayType displayType = EffectDisplayType.STRESS_HEAL;
            GameModeType gameMode = GameModeMgr.CurrentMode;
            if (GameModeType.DRIVING == gameMode && CommonUiBhv.Instance.IsStoryScreenActive == false)
            {
                displayType = EffectDisplayType.STRESS_HEAL_SMALL;
            }

            bool incombat = gameMode == GameModeType.COMBAT;
            string incombatvar = incombat ? "_battle" : string.Empty;
            string eventName = "stressdown" + incombatvar;

            PopTextQueueElement popTextQueueElement = new PopTextQueueElement(stressHealEvent.m_ActorGuid, displayType, true)
            {
                NumberData = stressHealEvent.m_StressHealAmount,
                SfxAttempt = new PopTextSfxAttempt(AudioPathUtils.MakeBattleStatusEventRef(eventName)),
                CanSpawnDelegate = CanSpawnStressPopText
            };
            AddToQueue(popTextQueueElement);
        }

        /// <summary>
        /// Locked treatments show nothing; other treatments show a CURED element with no sound
        /// attempt.
        /// </summary>
        void HandleEventHospitalQuirkTreated(EventHospitalQuirkTreated evt)
        {
            var locId = "pop_text_cured";

            if (evt.m_IsLock)
            {
                return;
            }

            PopTextQueueElement popTextQueueElement = new PopTextQueueElement(evt.m_ActorGuid, EffectDisplayType.CURED, true)
            {
                LocId = locId,
            };
            AddToQueue(popTextQueueElement);
        }

        /// <summary>
        /// Retreat and battle banners are positioned at the retreat spawn position rather than on
        /// an actor.
        /// </summary>
        void HandleEventBattleRetreatFailed(EventBattleRetreatFailed obj)
        {
            PopTextQueueElement popTextQueueElement = new PopTextQueueElement(BattleInfoUiBhv.RetreatSpawnPosition, EffectDisplayType.RETREAT, true)
            {
                LocId = "pop_text_retreat_fail",
            };
            AddToQueue(popTextQueueElement);
        }

        void HandleEventBattleRetreat(EventBattleRetreat obj)
        {
            PopTextQueueElement popTextQueueElement = new PopTextQueueElement(BattleInfoUiBhv.RetreatSpawnPosition, EffectDisplayType.RETREAT, true)
            {
                LocId = "pop_text_retreat_success",
            };
            AddToQueue(popTextQueueElement);
        }

        /// <summary>
        /// The first battle, index 0, shows no banner. The label uses a one-based number, so index
        /// 1 is shown as 2.
        /// </summary>
        void HandleEventBattleBegin(EventBattleBegin obj)
        {
            if (obj.m_battleIndex > 0)
            {
                var battleString = string.Format(Singleton<Localization>.Instance.GetString("battle_number_start_label"), obj.m_battleIndex+1);
                PopTextQueueElement element = new PopTextQueueElement(BattleInfoUiBhv.RetreatSpawnPosition, EffectDisplayType.BATTLE_START, true);
                element.SfxAttempt = new PopTextSfxAttempt(AudioPathsBhv.DungeonNextBattleStart);
                element.StringData = battleString;

                AddToQueue(element);
            }
        }
        void HandleEventFinalRound(EventFinalRound obj)
        {
            var finalString = Singleton<Localization>.Instance.GetString("final_round_label");
            PopTextQueueElement element = new PopTextQueueElement(BattleInfoUiBhv.RetreatSpawnPosition, EffectDisplayType.FINAL_ROUND, true);
            element.SfxAttempt = new PopTextSfxAttempt(AudioPathsBhv.FinalRound);
            element.StringData = finalString;

            AddToQueue(element);
        }

        /// <summary>
        /// A quirk-sourced quirk shows only when its source id is non-empty; the other listed
        /// sources always show, and all remaining sources show nothing.
        /// </summary>
        void HandleEventQuirkAdded(EventQuirkAdded obj)
        {
            var showPopText = !string.IsNullOrEmpty(obj.m_SourceId);
            if (obj.m_SourceType == SourceType.SKILL
                || obj.m_SourceType == SourceType.RETREAT
                || obj.m_SourceType == SourceType.REST_ITEM
                || obj.m_SourceType == SourceType.INN
                || obj.m_SourceType == SourceType.STORY
                || obj.m_SourceType == SourceType.OVERSTRESS
                || (obj.m_SourceType == SourceType.QUIRK && showPopText)
                )
            {
                var actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(obj.m_ActorGuid);
                var quirkDefinition = SingletonMonoBehaviour<Library<string, QuirkDefinition>>.Instance.GetLibraryElement(obj.m_QuirkId);
                var locId = Singleton<Localization>.Instance.GetString("pop_text_quirk_added");
                var popText = string.Format(locId, QuirkDescription.GetNameString(quirkDefinition, actor));
                EffectDisplayType display = EffectDisplayType.QUIRK;
                // Quirks tagged "disease" use the separate disease display type.
                if (ListUtils.Contains(quirkDefinition.Tags, "disease"))
                {
                    display = EffectDisplayType.DISEASE_QUIRK;
                }
                PopTextQueueElement popTextQueueElement = new PopTextQueueElement(obj.m_ActorGuid, display, true)
                {
                    LocId = popText,
                    StringData = popText,
                    SfxAttempt = new PopTextSfxAttempt(AudioPathUtils.MakeQuirkEvent(quirkDefinition)),
                    CanSpawnDelegate = CanSpawnInnEntryPopTexts
                };
                AddToQueue(popTextQueueElement);
            }
        }

        /// <summary>
        /// Only rest-item, trinket and skill removals show a popup.
        /// </summary>
        void HandleEventQuirkRemoved(EventQuirkRemoved obj)
        {
            if (obj.m_Source == SourceType.REST_ITEM || obj.m_Source == SourceType.TRINKET || obj.m_Source == SourceType.SKILL)
            {
                var actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(obj.m_ActorGuid);
                var quirkDefinition = SingletonMonoBehaviour<Library<string, QuirkDefinition>>.Instance.GetLibraryElement(obj.m_QuirkId);
                var popText = QuirkDescription.GetNameString(quirkDefinition, actor);
                PopTextQueueElement popTextQueueElement = new PopTextQueueElement(obj.m_ActorGuid, EffectDisplayType.QUIRK_REMOVED, true)
                {
                    LocId = popText,
                    StringData = popText,
                    SfxAttempt = new PopTextSfxAttempt(AudioPathUtils.MakeBattleStatusEventRef("cure")),
                    CanSpawnDelegate = CanSpawnInnEntryPopTexts
                };
                AddToQueue(popTextQueueElement);
            }
        }

        /// <summary>
        /// Outside the inn, or when no inn presentation exists, spawning is always allowed;
        /// otherwise the inn presentation decides. Update calls this through CanSpawnDelegate and
        /// requeues the element when it returns false.
        /// </summary>
        bool CanSpawnInnEntryPopTexts()
        {
            if (GameModeMgr.Instance.GetCurrentMode() != GameModeType.INN)
            {
                return true;
            }

            if (!InnPresentationBhv.HasInstance())
            {
                return true;
            }
            return InnPresentationBhv.Instance.CanSpawnPopText();
        }

        /// <summary>
        /// Each blocking source gets its own display type and the invalid-click sound. Sources
        /// other than quirk, inventory and relationship produce nothing.
        /// </summary>
        void HandleEventRestItemBlocked(EventRestItemBlocked obj)
        {
            if (obj.m_SourceType == SourceType.QUIRK)
            {
                var quirkDefinition = SingletonMonoBehaviour<Library<string, QuirkDefinition>>.Instance.GetLibraryElement(obj.m_sourceId);
                if (quirkDefinition != null)
                {
                    var actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(obj.m_ActorGuid);
                    var popText = QuirkDescription.GetNameString(quirkDefinition, actor);
                    PopTextQueueElement popTextQueueElement = new PopTextQueueElement(obj.m_ActorGuid, EffectDisplayType.REST_ITEM_BLOCK_QUIRK, true)
                    {
                        StringData = popText,
                        SfxAttempt = new PopTextSfxAttempt(AudioPathsBhv.ClickInvalid)
                    };
                    AddToQueue(popTextQueueElement);
                }
                else
                {
                    // A blocking quirk id with no definition is logged instead of shown.
                    Debug.LogError("Quirk \"" + obj.m_sourceId + "\" does not exist but is blocking a rest item.", gameObject);
                }
            }
            else if (obj.m_SourceType == SourceType.INVENTORY)
            {
                PopTextQueueElement popTextQueueElement = new PopTextQueueElement(obj.m_ActorGuid, EffectDisplayType.REST_ITEM_BLOCK_CONDITION, true)
                {
                    StringData = Singleton<Localization>.Instance.GetString("inn_rest_item_condition_blocked"),
                    SfxAttempt = new PopTextSfxAttempt(AudioPathsBhv.ClickInvalid)
                };
                AddToQueue(popTextQueueElement);
            }
            else if (obj.m_SourceType == SourceType.RELATIONSHIP)
            {
                PopTextQueueElement popTextQueueElement = new PopTextQueueElement(obj.m_ActorGuid, EffectDisplayType.REST_ITEM_BLOCK_RELATIONSHIP, true)
                {
                    StringData = AffinityRelationshipDescription.GetName(obj.m_sourceId),
                    SfxAttempt = new PopTextSfxAttempt(AudioPathsBhv.ClickInvalid)
                };
                AddToQueue(popTextQueueElement);
            }
        }

        #endregion

        /// <summary>
        /// Each call adds one entry even for the same requester, so it must be matched by one
        /// RemovePauseRequest call.
        /// </summary>
        public void AddPauseRequest(object requester)
        {
            m_PauseRequests.Add(requester);
        }

        /// <summary>
        /// Removes a single entry for the requester; a requester that was added twice stays paused
        /// until it is removed twice.
        /// </summary>
        public void RemovePauseRequest(object requester)
        {
            m_PauseRequests.Remove(requester);
        }

        public bool GetHasPauseRequests()
        {
            return m_PauseRequests.Count > 0;
        }

        #region ISkillActivated

        /// <summary>
        /// Recycles every pop text on screen, and moves all queued elements aside so this skill's
        /// results are queued ahead of them. The older elements are then appended behind the new
        /// ones.
        /// </summary>
        public void OnSkillActivated(SkillPresentationData skillPresentationData)
        {
            // Clear all displaying pop texts.
            foreach (PopTextInstanceBhv spawnedPopTextInstance in m_SpawnedPopTextInstances)
            {
                // The instances are returned through their pool tags; the list is cleared only
                // after the loop, so enumeration is not disturbed.
                spawnedPopTextInstance.PoolTag.Recycle();
            }
            m_SpawnedPopTextInstances.Clear();

            // Copy all queues but clear them.
            List<PopTextQueueElement> queueElementsToRestore = new List<PopTextQueueElement>();
            foreach (ActorPopTextQueue actorPopTextQueue in m_ActorPopTextQueues.Values)
            {
                foreach (PopTextQueueElement queueElement in actorPopTextQueue.m_QueuedElements)
                {
                    queueElementsToRestore.Add(queueElement);
                }
            }
            // Clearing the queues lets ProcessSkillResults recreate them, so its elements sit at
            // the front of each actor's queue.
            m_ActorPopTextQueues.Clear();

            // Build and spawn the new results.
            ProcessSkillResults(skillPresentationData.SkillResults);

            // Restore all queues.
            foreach (var queueElementToRestore in queueElementsToRestore)
            {
                AddToQueue(queueElementToRestore);
            }
        }

        #endregion

        /// <summary>
        /// Reports false while paused, even when instances are still visible. Otherwise it is true
        /// when any instance is tracked or, if requested, when some queue has elements and allows
        /// spawning.
        /// </summary>
        public bool IsPopTextDisplaying(bool waitForQueuedPopText)
        {
            if (m_PauseRequests.Count > 0)
            {
                return false;
            }

            bool isDisplayingPopText = false;

            isDisplayingPopText |= m_SpawnedPopTextInstances.Count > 0;
            foreach (ActorPopTextQueue actorPopTextQueue in m_ActorPopTextQueues.Values)
            {
                if (waitForQueuedPopText && actorPopTextQueue.NumQueued > 0 && actorPopTextQueue.CanSpawn)
                {
                    isDisplayingPopText = true;
                    break;
                }
            }

            return isDisplayingPopText;
        }

        /// <summary>
        /// Spawned instances are parented under this transform, so changing its scale scales every
        /// pop text.
        /// </summary>
        public void SetTransformOverrideScale(Vector3 overrideVal)
        {
            transform.localScale = overrideVal;
        }

        public void ClearTransformOverrideScale()
        {
            transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Creates the actor's queue on first use. Elements not tied to an actor are still keyed by
        /// their ActorGuid value.
        /// </summary>
        void AddToQueue(PopTextQueueElement element)
        {
            if (!m_ActorPopTextQueues.ContainsKey(element.ActorGuid))
            {
                m_ActorPopTextQueues.Add(element.ActorGuid, new ActorPopTextQueue());
            }

            m_ActorPopTextQueues[element.ActorGuid].AddToQueue(element);
        }

        /// <summary>
        /// Chooses one of three displays. Blocked damage, where base exceeds actual, shows both
        /// numbers as text. In-line damage shows only the number. Any other damage picks a crit,
        /// no-damage crit or plain type.
        /// </summary>
        void QueueHealthDamage(
            uint actorGuid, 
            float baseHealthDamage, 
            float healthDamage, 
            bool isDamageCalculated, 
            bool isCrit, 
            bool isRiposte, 
            bool hasHpLossSfx,
            bool isInLine,
            bool isCombo)
        {
            // An unknown actor is logged and nothing is queued. Team index 0 is treated as the
            // hero side for the combo sound.
            ActorInstance hitActorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
            if (hitActorInstance == null)
            {
                Debug.LogError(string.Format("Couldn't queue health damage pop text for missing actor GUID {0}.", actorGuid), gameObject);
                return;
            }
            bool isHero = hitActorInstance.TeamIndex == 0;
            // Example: base 10 and actual 6 join the block format filled with 10 to the damage
            // format filled with 6; a crit also prefixes the crit-block line.
            if (baseHealthDamage > healthDamage)
            {
                string damageBlockString = string.Format(Singleton<Localization>.Instance.GetString("pop_text_damage_block_format"), baseHealthDamage);
                string damageString = isCrit ? string.Format(Singleton<Localization>.Instance.GetString("pop_text_crit_damage_format"), healthDamage) : string.Format(Singleton<Localization>.Instance.GetString("pop_text_damage_format"), healthDamage);
                string combinedDamageString = damageBlockString + damageString;
                if (isCrit)
                {
                    combinedDamageString = Singleton<Localization>.Instance.GetString("pop_text_crit_damage_block_format") + "\n" + combinedDamageString;
                }

                PopTextSfxAttempt sfxAttempt = null;
                // Only combos get a sound in the blocked branch; otherwise sfxAttempt stays null
                // and the element is silent.
                if (isCombo)
                {
                    combinedDamageString = "<size=85%>" + Singleton<Localization>.Instance.GetString("combo_append_pop_text_label") + "</size>\n" + combinedDamageString;
                    sfxAttempt = new PopTextSfxAttempt(AudioPathUtils.MakeBattleComboEvent(isHero));
                }

                PopTextQueueElement popTextQueueElement = new PopTextQueueElement(actorGuid, EffectDisplayType.HEALTH_DAMAGE_BLOCK, true)
                {
                    SfxAttempt = sfxAttempt,
                    StringData = combinedDamageString
                };
                AddToQueue(popTextQueueElement);
            }
            else
            {
                if (isInLine)
                {
                    PopTextSfxAttempt sfxAttempt = null;
                    if (hasHpLossSfx)
                    {
                        sfxAttempt = new PopTextSfxAttempt(AudioPathUtils.MakeBattleStatusEventRef("hp_loss"));
                    }

                    PopTextQueueElement popTextQueueElement = new PopTextQueueElement(actorGuid, EffectDisplayType.HEALTH_DAMAGE_IN_LINE, true)
                    {
                        SfxAttempt = sfxAttempt,
                        NumberData = healthDamage
                    };
                    AddToQueue(popTextQueueElement);
                }
                else
                {
                    // A crit whose damage was not calculated becomes NO_DAMAGE_CRIT instead of
                    // HEALTH_DAMAGE_CRIT.
                    EffectDisplayType effectDisplayType = EffectDisplayType.HEALTH_DAMAGE;
                    if (isCrit)
                    {
                        if (isDamageCalculated)
                        {
                            effectDisplayType = EffectDisplayType.HEALTH_DAMAGE_CRIT;
                        }
                        else
                        {
                            effectDisplayType = EffectDisplayType.NO_DAMAGE_CRIT;
                        }
                    }
                    PopTextSfxAttempt sfxAttempt = null;

                    var comboText = "";
                    // The combo label is drawn smaller on crits, at 55 percent instead of 85, and
                    // a combo sound takes priority over the hp_loss sound.
                    if(isCombo)
                    {
                        if(isCrit)
                        {
                            comboText = "<size=55%>" + Singleton<Localization>.Instance.GetString("combo_append_pop_text_label") + "</size>";
                        }
                        else
                        {
                            comboText = "<size=85%>" + Singleton<Localization>.Instance.GetString("combo_append_pop_text_label") + "</size>";
                        }
                        
                        sfxAttempt = new PopTextSfxAttempt(AudioPathUtils.MakeBattleComboEvent(isHero));
                    }
                    else if(hasHpLossSfx)
                    {
                        sfxAttempt = new PopTextSfxAttempt(AudioPathUtils.MakeBattleStatusEventRef("hp_loss"));
                    }

                    PopTextQueueElement popTextQueueElement = new PopTextQueueElement(actorGuid, effectDisplayType, true)
                    {
                        SfxAttempt = sfxAttempt,
                        NumberData = healthDamage,
                        StringData = comboText
                    };
                    AddToQueue(popTextQueueElement);
                }
            }
        }

        /// <summary>
        /// The sound is attempted before any pool lookup, so it plays even when no pool or instance
        /// is found. Dynamic types pick a pool by element id; static types pick by display type.
        /// </summary>
        void Spawn(PopTextQueueElement queueElement)
        {
            TryPlayPopTextSfx(queueElement);

            GameObjectPool gameObjectPool = null;

            // Local function that applies the data and positions the instance. Instances that are
            // positioned get tracked; the rest go back to the captured pool at once. It is shared
            // by the main and world-space spawns.
            void SetPopTextDataAndSpawn(PopTextInstanceBhv popTextInstance)
            {
                popTextInstance.SetData(queueElement);
                bool didSpawnInSpawnerSpace = false;
                // Without a valid actor, a target transform wins over a position; a position equal
                // to Vector3.zero is treated as unset, and the instance stays unpositioned.
                if(!queueElement.ActorGuid.IsValid())
                {
                    if(queueElement.TargetTransform != null)
                    {
                        didSpawnInSpawnerSpace = popTextInstance.SetPosition(queueElement.TargetTransform);
                    }
                    else if(queueElement.TargetPosition != Vector3.zero)
                    {
                        didSpawnInSpawnerSpace = popTextInstance.SetPosition((Vector2)queueElement.TargetPosition);
                    }
                } else 
                {
                    didSpawnInSpawnerSpace = popTextInstance.SetTarget(queueElement.ActorGuid, m_bonePath);
                }
                // this is very specfic to tokens. This should only happen if we are spawning the pop text for the token in spawner space.
                if(didSpawnInSpawnerSpace && queueElement.EffectDisplayType == EffectDisplayType.TOKEN)
                {
                    // Counts tracked token instances modulo 4 to pick a stack slot. With 5
                    // tracked, the slot is 1 and the offset is 50 at the default spacing; with 4
                    // tracked, the slot is 0 and no offset applies.
                    int numTokens = 0;
                    foreach(var spawnedPopText in m_SpawnedPopTextInstances)
                    {
                        if(spawnedPopText.EffectDisplayType == EffectDisplayType.TOKEN)
                        {
                            numTokens+=1;
                        }
                    }
                    numTokens%=4;
                    if(numTokens > 0)
                    {
                        var offset = new Vector2(0, m_staggeredTokenSpacing * numTokens);
                        popTextInstance.SetOffset(offset);
                    }
                }
				if (queueElement.EffectDisplayType == EffectDisplayType.AFFINITY_CHANGE_INN)
				{
					// AFFINITY_CHANGE_INN relies on both the instance and the element being the
					// inn affinity subclasses; the casts throw otherwise.
					var affinityPopTextInstance = (InnAffinityPopTextInstanceBhv)popTextInstance;
					var innAffinityPopTextQueueElement = (InnAffinityPopTextQueueElement)queueElement;
					affinityPopTextInstance.SetAffinities(innAffinityPopTextQueueElement.NumbersHistory);
				}
                if(queueElement.EffectDisplayType == EffectDisplayType.TOKEN)
                {
                    var tokenPopText = popTextInstance as TokenPopTextInstanceBhv;
                    if(tokenPopText != null)
                    {
                        // The back panel shows only for counts above 1, so single token adds and
                        // consumes leave it hidden.
                        tokenPopText.SetBackPanelActive(queueElement.NumberData > 1);
                    }
                }
                if (didSpawnInSpawnerSpace)
                {
                    // Subscribing before tracking lets the instance remove itself from
                    // m_SpawnedPopTextInstances when it finishes.
                    popTextInstance.OnComplete += OnPopTextComplete;

                    m_SpawnedPopTextInstances.Add(popTextInstance);
                }
                else
                {
                    gameObjectPool.Recycle(popTextInstance.gameObject);
                }
                // Triggered whether or not positioning succeeded.
                EventPopTextSpawned.Trigger(queueElement.ActorGuid, queueElement.EffectDisplayType, queueElement.Id);
            }

            if (queueElement.EffectDisplayType.m_IsPopTextDynamic)
            {
                if (queueElement.EffectDisplayType == EffectDisplayType.TOKEN)
                {
                    // A token id without a pool leaves gameObjectPool null, and the method returns
                    // without spawning.
                    m_TokenObjectPools.TryGetValue(queueElement.Id, out gameObjectPool);
                }
                else if (queueElement.EffectDisplayType == EffectDisplayType.DOT_ADD)
                {
                    if(!m_DotAddedObjectPools.TryGetValue(queueElement.Id, out gameObjectPool))
                    {
                        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG, "No pop text prefab defined in ResourceDot for \"" + queueElement.Id + "\".", gameObject);
                        gameObjectPool = m_DefaultDotPool;
                    }
                }
                else if (queueElement.EffectDisplayType == EffectDisplayType.RESIST)
                {
                    if(!m_ResistObjectPools.TryGetValue(queueElement.Id, out gameObjectPool))
                    {
                        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG, "No pop text prefab defined for resist ID \"" + queueElement.Id + "\".", gameObject);
						// The id is prefixed so the fallback instance receives "resist_" plus the
						// original id through SetData.
						queueElement.Id = "resist_" + queueElement.Id;
                        gameObjectPool = m_DefaultResistPool;
                    }
                }
                else if (queueElement.EffectDisplayType == EffectDisplayType.IMMUNE)
                {
					if (!m_ImmuneObjectPools.TryGetValue(queueElement.Id, out gameObjectPool))
					{
						RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG, "No pop text prefab defined for resist ID \"" + queueElement.Id + "\".", gameObject);
						queueElement.Id = "resist_" + queueElement.Id;
						gameObjectPool = m_DefaultImmunePool;
					}
                }
            }
            else
            { 
                // In-line pools are considered only in combat, and only for actors whose
                // CombatActorBhv reports IsInLine; a missing in-line entry falls through to the
                // regular static pool.
                if (GameModeMgr.CurrentMode == GameModeType.COMBAT) 
                {
                    CombatActorBhv combatActorBhv = QueryGetCombatActorBhv.Trigger(queueElement.ActorGuid).CombatActorBhv;
                    if (combatActorBhv != null && combatActorBhv.IsInLine)
                    {
                        gameObjectPool = m_StaticTypeInLinePools.TryGetValue(queueElement.EffectDisplayType);
                    }
                }
                if (gameObjectPool == null)
                {
                    gameObjectPool = m_StaticTypeObjectPools.TryGetValue(queueElement.EffectDisplayType);
                }
            }

            // No pool means no visual; any sound attempted earlier has already been triggered.
            if (gameObjectPool == null)
            {
                return;
            }

            // May return null, for example from a ReturnNull pool at capacity; the world-space
            // spawn below is still attempted.
            PopTextInstanceBhv spawnedPopText = gameObjectPool.Spawn<PopTextInstanceBhv>(gameObject.transform);
            if (spawnedPopText != null)
            {
                if (queueElement.EffectDisplayType == EffectDisplayType.STRESS_DAMAGE || queueElement.EffectDisplayType == EffectDisplayType.STRESS_HEAL)
                {
                    bool isComicActive = CommonUiBhv.Instance.IsStoryScreenActive;
                    // For both stress types, the first child is shown only while a story screen is
                    // active.
                    spawnedPopText.transform.GetChild(0).gameObject.SetActive(isComicActive);
                }
                SetPopTextDataAndSpawn(spawnedPopText);
            }
            // Types with a world-space prefab get a second, independent instance from the same
            // element.
            if (m_StaticTypeWorldSpacePools.TryGetValue(queueElement.EffectDisplayType, out var worldSpacePool))
            {
                PopTextInstanceBhv spawnedWorldSpacePopText = worldSpacePool.Spawn<PopTextInstanceBhv>(gameObject.transform);
                if (spawnedWorldSpacePopText != null)
                {
                    SetPopTextDataAndSpawn(spawnedWorldSpacePopText);
                    spawnedWorldSpacePopText.name = "pop_text_" + queueElement.EffectDisplayType + "_world_space";
                }
            }
        }

        /// <summary>
        /// Unsubscribing stops a pooled instance that is reused later from calling this handler
        /// twice.
        /// </summary>
        void OnPopTextComplete(PopTextInstanceBhv popTextInstanceBhv)
        {
            m_SpawnedPopTextInstances.Remove(popTextInstanceBhv);
            popTextInstanceBhv.OnComplete -= OnPopTextComplete;
        }

        /// <summary>
        /// Queues damage for hits that are blocked, damaging, crit or carry a positive base damage.
        /// Heals are queued except for additional-effect results, and every non-hit becomes MISS or
        /// DODGE.
        /// </summary>
        void ProcessSkillResults(IReadOnlyList<ActorResult> results)
        {
            foreach (ActorResult actorResult in results)
            {
                if (actorResult.IsHit)
                {
                    if (actorResult.IsBlocked || actorResult.IsDamaging || actorResult.PopTextBaseHealthDamage > 0 || actorResult.IsCrit)
                    {
                        bool isInLine = false;
                        // In-line skills are always in line, zoom-in skills are in line only when
                        // they do not zoom, and all other skill types are not.
                        ResourceSkillBase skill = Singleton<ResourceDatabaseSkills>.Instance.GetResource(actorResult.m_SkillId);
                        if(skill is ResourceInLineSkill)
                        {
                            isInLine = true;
                        } else if(skill is ResourceZoomInSkill)
                        {
                            isInLine = ! (skill as ResourceZoomInSkill).ZoomIn;
                        }
                        QueueHealthDamage(actorResult.m_TargetActorGuid, actorResult.PopTextBaseHealthDamage, actorResult.HealthDamage, actorResult.IsDamageCalculated, 
                            actorResult.IsCrit, actorResult.IsRiposte, false, isInLine, actorResult.IsCombo);
                    }

                    if (actorResult.IsHealthHeal && actorResult.m_Type != ResultType.ADDITIONAL_EFFECTS)
                    {
                        // Heals from skill results use MathUtils.Round, while heal events round up
                        // with CeilToInt; negative values are clamped to 0 in both paths.
                        float roundedHeal = MathUtils.Round(actorResult.HealthHeal);
                        roundedHeal = roundedHeal < 0 ? 0 : roundedHeal;
                        PopTextQueueElement healthHealElement = new PopTextQueueElement(actorResult.m_TargetActorGuid, actorResult.IsHealthHealCrit ? EffectDisplayType.HEALTH_HEAL_CRIT : EffectDisplayType.HEALTH_HEAL, true)
                        {
                            NumberData = roundedHeal,
                            SfxAttempt = new PopTextSfxAttempt(MakeBattleHealEvent(actorResult.m_TargetActorGuid, actorResult.IsHealthHealCrit))
                        };
                        AddToQueue(healthHealElement);
                    }
                }
                else
                {
                    // Any result that is not a hit and not a miss is shown as a dodge.
                    EffectDisplayType type = actorResult.IsMiss ? EffectDisplayType.MISS : EffectDisplayType.DODGE;
                    PopTextQueueElement popTextQueueElement = new PopTextQueueElement(actorResult.m_TargetActorGuid, type, true);
                    AddToQueue(popTextQueueElement);
                }
            }
        }

        /// <summary>
        /// Resolves through the dot's m_Type string, so both overloads use the same database
        /// lookup.
        /// </summary>
        ResourceDot GetResourceFromDotDefinition(DotDefinition dot)
        {
            return GetResourceFromDotDefinition(dot.m_Type);
        }

        ResourceDot GetResourceFromDotDefinition(string dotType)
        {
            return m_DotResourceDatabase.GetResource(dotType);
        }

        /// <summary>
        /// Team index 0 selects the hero variant of the heal sound; the actor must exist in the
        /// library.
        /// </summary>
        static EventReference MakeBattleHealEvent(uint actorGuid, bool isCrit)
        {
            var actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
			return AudioPathUtils.MakeBattleHealEvent(actorInstance.TeamIndex == 0, isCrit);
        }

        /// <summary>
        /// Returns null for anything that is not a heal over time, so damaging dots get no team
        /// suffix.
        /// </summary>
        static string MakeBattleDotTeamString(bool isHoT, uint actorGuid)
        {
            string teamString = null;
            if (isHoT)
            {
                var actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
                teamString = AudioPathUtils.MakeTeamString(actorInstance.TeamIndex == 0);
            }
            return teamString;
        }

        /// <summary>
        /// Elements without an sfx attempt are silent. Otherwise the sound goes to the stackable
        /// sfx system at the actor's transform, using the attempt's positive flag.
        /// </summary>
        void TryPlayPopTextSfx(PopTextQueueElement queueElement)
        {
            PopTextSfxAttempt sfxAttempt = queueElement.SfxAttempt;

            if (sfxAttempt != null)
            {
                QueryActorTransform actorTransformQuery = QueryActorTransform.Trigger(queueElement.ActorGuid, null);
                EventAttemptStackableSfx.TriggerAttemptStackableSfx(sfxAttempt.m_audioEventRef, actorTransformQuery.Transform, sfxAttempt.m_isPositive);
            }
        }

        /// <summary>
        /// Serializable inspector pair that links one resist id to the prefab Initialize uses to
        /// build that id's pool.
        /// </summary>
        [Serializable]
        public class ResistMapping
        {
			[SerializeField]
			private string m_resistId;
			public string ResistId => m_resistId;
			[SerializeField]
			private PopTextInstanceBhv m_prefab;
			public PopTextInstanceBhv Prefab => m_prefab;
        } 
    }
}

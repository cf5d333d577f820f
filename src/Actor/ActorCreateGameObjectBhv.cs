/*
 * Creates actor game objects and manages which actor prefabs and skill resources are loaded
 * through Addressables. A serialized list of prefabs is loaded at startup. Roster, run and party
 * events then add or release prefabs, and all loaded references are tracked in one shared set.
 * Event listeners are subscribed lazily on the first game mode entry and removed at shutdown.
 * Creating an actor instantiates one shared root prefab and starts a coroutine that initializes
 * its art, then applies layer and animation once loading finishes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Campaign;
using Assets.Code.Campaign.Events;
using Assets.Code.Combat;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Management;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.Utils;
using LoadingSequencer.Src;
using UnityEngine;
using UnityEngine.AddressableAssets;


namespace Assets.Code.Actor
{
    /// <summary>
    /// Behavior that creates game objects of actors from mecanim data.
    /// </summary>
    public class ActorCreateGameObjectBhv : SingletonMonoBehaviour<ActorCreateGameObjectBhv>, IGameModeEnterAsyncPreStart
    {
        /// <summary>
        /// Missing prefab or database is only logged, and startup continues. The serialized
        /// always-preload prefabs are loaded here and block until done.
        /// </summary>
        [RunInMainThread]
        protected override void Initialize()
        {
            base.Initialize();

            if (m_ActorPrefab == null)
            {
                Debug.LogError("ActorCreateGameObjectBhv: Missing Actor Prefab");
            }

            if (!ResourceDatabaseActors.HasInstance())
            {
                Debug.LogError("ActorCreateGameObjectBhv: Missing Resource Database Actors");
            }

            LoadAssets(m_PrefabToPreload);
        }

        /// <summary>
        /// Releases every prefab still in the tracked set, including the always-preload ones, then
        /// empties the set.
        /// </summary>
        protected override void DoShutdown()
        {
            base.DoShutdown();

            if (m_AreListenersSubscribed)
            {
                RemoveEventListeners();
            }

            foreach (AssetReferenceGameObject preloadedPrefab in m_PreloadedPrefabs)
            {
                AddressableUtils.SafeRelease(preloadedPrefab);
            }
            m_PreloadedPrefabs.Clear();
        }

        private void AddEventListeners()
        {
            EventManager.AddListener<EventRosterEntryStatusChanged>(Handle_EventRosterEntryStatusChanged, false, 0);
            EventManager.AddListener<EventRunStarted>(Handle_EventRunStarted, false, 0);
            EventManager.AddListener<EventRunEnded>(Handle_EventRunEnded, false, 0);
            EventManager.AddListener<EventRosterConfirmParty>(Handle_EventRosterConfirmParty, false, 0);
            // The flag lets GameModeEnterAsyncPreStart subscribe only once and tells DoShutdown
            // whether there is anything to remove.
            m_AreListenersSubscribed = true;
        }

        private void RemoveEventListeners()
        {
            EventManager.RemoveListener<EventRosterEntryStatusChanged>(Handle_EventRosterEntryStatusChanged);
            EventManager.RemoveListener<EventRunStarted>(Handle_EventRunStarted);
            EventManager.RemoveListener<EventRunEnded>(Handle_EventRunEnded);
            EventManager.RemoveListener<EventRosterConfirmParty>(Handle_EventRosterConfirmParty);
            m_AreListenersSubscribed = false;
        }

        /// <summary>
        /// A move from PARTY to DEAD releases that actor's prefab, and those of its conjoined
        /// actors, if the prefab is tracked. Any move into PARTY loads the prefab if it is not
        /// tracked yet. Other transitions are ignored.
        /// </summary>
        private void Handle_EventRosterEntryStatusChanged(EventRosterEntryStatusChanged evt)
        {
            if (evt.m_FromRosterStatus == RosterStatusType.PARTY && evt.m_ToRosterStatus == RosterStatusType.DEAD)
            {
                ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(evt.m_ActorGuid);
                ResourceActor resourceActor = Singleton<ResourceDatabaseActors>.Instance.GetResource(actor.ActorDataId, true, false);
                
                if (m_PreloadedPrefabs.Contains(resourceActor.PrefabReference))
                {
                    RemovePreloadForActor((IResourceActorArt)resourceActor);
                }
            }
            else if (evt.m_ToRosterStatus == RosterStatusType.PARTY)
            {
                ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(evt.m_ActorGuid);
                ResourceActor resourceActor = Singleton<ResourceDatabaseActors>.Instance.GetResource(actor.ActorDataId, true, false);
                
                if (!m_PreloadedPrefabs.Contains(resourceActor.PrefabReference))
                {
                    LoadAsset(resourceActor.PrefabReference);
                }
            }
        }

        private void Handle_EventRunStarted(EventRunStarted evt)
        {
            // Only actors whose roster status type has m_IsPreloaded set are taken.
            IReadOnlyList<uint> allRosterActorGuids = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(rosterStatusType => rosterStatusType.m_IsPreloaded);

            int numAllRosterActorGuids = allRosterActorGuids.Count;
            List<AssetReferenceGameObject> toPreload = new(numAllRosterActorGuids);
            for (int i = 0; i < numAllRosterActorGuids; i++)
            {
                ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(allRosterActorGuids[i]);
                
                // The prefab comes from the actor's art resource, resolved through ActorUtils
                // rather than the base resource, so it may differ from the prefab used in the
                // roster and party handlers.
                AssetReferenceGameObject actorPrefab = GetActorArtByActor(actor).PrefabReference;
                if (!m_PreloadedPrefabs.Contains(actorPrefab))
                {
                    toPreload.Add(actorPrefab);
                }
            }

            LoadAssets(toPreload);
        }

        private void Handle_EventRunEnded(EventRunEnded evt)
        {
            // The handler iterates a copy because m_PreloadedPrefabs is modified inside the loop.
            // For example, a tracked set {A, B, C} with always-preload {A} releases B and C and
            // keeps A.
            HashSet<AssetReferenceGameObject> removeFromPreload = new HashSet<AssetReferenceGameObject>(m_PreloadedPrefabs);
            removeFromPreload.ExceptWith(m_PrefabToPreload);

            foreach (AssetReferenceGameObject assetReferenceGameObject in removeFromPreload)
            {
                m_PreloadedPrefabs.Remove(assetReferenceGameObject);
                AddressableUtils.SafeRelease(assetReferenceGameObject);
            }
        }

        /// <summary>
        /// Works like the run-start handler, but for the confirmed party's guids, and it uses the
        /// base actor resource's prefab.
        /// </summary>
        private void Handle_EventRosterConfirmParty(EventRosterConfirmParty evt)
        {
            IReadOnlyList<uint> partyActorGuids = evt.m_PartyActorGuids;
            int numPartyActorGuids = partyActorGuids.Count;
            List<AssetReferenceGameObject> toPreload = new(numPartyActorGuids);
            for (int i = 0; i < numPartyActorGuids; i++)
            {
                ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(partyActorGuids[i]);
                
                AssetReferenceGameObject actorPrefab = Singleton<ResourceDatabaseActors>.Instance.GetResource(actor.ActorDataId).PrefabReference;
                if (!m_PreloadedPrefabs.Contains(actorPrefab))
                {
                    toPreload.Add(actorPrefab);
                }
            }

            LoadAssets(toPreload);
        }

        /// <summary>
        /// Called on every game mode entry. It subscribes listeners the first time and reports
        /// ready only when no LoadAssets wait is in progress.
        /// </summary>
        public bool GameModeEnterAsyncPreStart(GameModeType previousGameMode, GameModeType nextGameMode, bool isLoad)
        {
            if (!m_AreListenersSubscribed)
            {
                AddEventListeners();
            }

            return !IsPreloadRunning;
        }

        /// <summary>
        /// Returns null after logging if the guid has no instance or the instance has no resource.
        /// A missing palette is only logged, and the actor is still created with a null palette.
        /// </summary>
        public ActorBhv CreateActorGameObject(uint actorGuid, Transform parent, int characterRendingLayer, string characterAnimationState, bool loadSubclasses)
        {
            // find actor
            ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);

            if (actorInstance != null)
            {
                // find the palette
                IResourceActorAccessor actorResource = ActorUtils.GetActorAccessorByActor(actorInstance);
                ResourceActorPalette actorPalette = null;
                if (!string.IsNullOrEmpty(actorInstance.ActorPaletteId))
                {
                    // The palette id is tried first as a shortname scoped to this actor's
                    // resource, then as a full resource id.
                    actorPalette = Singleton<ResourceDatabaseActorPalettes>.Instance.GetResourceByShortname(actorResource, actorInstance.ActorPaletteId);
                    if (actorPalette == null)
                    {
                        actorPalette = Singleton<ResourceDatabaseActorPalettes>.Instance.GetResource(actorInstance.ActorPaletteId);
                    }

                    if (actorPalette == null)
                    {
                        Debug.LogError($"Unable to find a {nameof(ResourceActorPalette)} for '{actorInstance.ActorPaletteId}'");
                    }
                }

                if (actorResource != null)
                {
                    return CreateActorGameObject(actorGuid, actorResource, actorPalette, parent, characterRendingLayer, characterAnimationState, loadSubclasses);
                }
                else
                {
                    Debug.LogErrorFormat("ActorCreateGameObjectBhv: Can not create actor game object because actor does not have resource with ActorDataId [{0}]", actorInstance.ActorDataId);
                }
            }
            else
            {
                Debug.LogErrorFormat("ActorCreateGameObjectBhv: Can not create actor game object because actor does not exist with guid [{0}]", actorGuid);
            }

            return null;
        }

        /// <summary>
        /// Creates an actor with no library instance, passing guid 0, and with no palette.
        /// </summary>
        public ActorBhv CreateActorGameObject(IResourceActorAccessor resourceActor, Transform parent, int characterRendingLayer, string characterAnimationState, bool loadSubclasses)
        {
            return CreateActorGameObject(0, resourceActor, null, parent, characterRendingLayer, characterAnimationState, loadSubclasses);
        }

        public ActorBhv CreateActorGameObject(string actorDataId, Transform parent, int characterRendingLayer, string characterAnimationState, bool loadSubclasses)
        {
            IResourceActorAccessor resourceActor = ActorUtils.GetActorAccessorById(actorDataId);
            if (resourceActor != null)
            {
                return CreateActorGameObject(resourceActor, parent, characterRendingLayer, characterAnimationState, loadSubclasses);
            }

            Debug.LogError("Could not find ResourceActor for " + actorDataId, gameObject);
            return null;
        }

        /// <summary>
        /// Collects the art prefab, plus the prefabs of any conjoined actors when the art also
        /// exposes the base resource. Already tracked prefabs are skipped, and nothing is loaded
        /// when all of them are tracked.
        /// </summary>
        public void AddPreloadForActor(IResourceActorArt resourceActorArt)
        {
            List<AssetReferenceGameObject> toPreload = new List<AssetReferenceGameObject>();
            if(!m_PreloadedPrefabs.Contains(resourceActorArt.PrefabReference))
            {
                toPreload.Add(resourceActorArt.PrefabReference);
            }

            IResourceActorAccessor resourceActorAccessor = resourceActorArt as IResourceActorAccessor;
            if (resourceActorAccessor != null)
            {
                foreach (ResourceActor conjoinedActor in resourceActorAccessor.BaseResourceActor.ConjoinedActors)
                {
                    if (!m_PreloadedPrefabs.Contains(conjoinedActor.PrefabReference))
                    {
                        toPreload.Add(conjoinedActor.PrefabReference);
                    }
                }
            }

            if (toPreload.Count == 0)
            {
                return;
            }

            LoadAssets(toPreload);
        }

        /// <summary>
        /// Requests the actor's skill resources with this behaviour as the holder, then preloads
        /// its art. The returned art resource lets callers use it directly.
        /// </summary>
        public IResourceActorArt AddPreloadForActor(string actorDataId)
        {
            AddPreloadForActorSkills(Singleton<ResourceDatabaseActors>.Instance.GetResource(actorDataId, true, this));

            IResourceActorArt actorArt = ActorUtils.GetActorArtById(actorDataId);
            AddPreloadForActor(actorArt);
            return actorArt;
        }

        /// <summary>
        /// Requests every starting, additional and act-out skill and the optional riposte skill,
        /// passing this behaviour. RemovePreloadForActorSkills calls CleanAssetReference for the
        /// same ids with the same holder.
        /// </summary>
        public void AddPreloadForActorSkills(ResourceActor resourceActor)
        {
            if (resourceActor != null)
            {
                foreach (ResourceSkillBase startingCombatSkill in resourceActor.m_StartingCombatSkills)
                {
                    Singleton<ResourceDatabaseSkills>.Instance.GetResource(startingCombatSkill.GetSkillId(), true, this);
                }

                foreach (ResourceSkillBase additionalCombatSkill in resourceActor.m_AdditionalCombatSkills)
                {
                    Singleton<ResourceDatabaseSkills>.Instance.GetResource(additionalCombatSkill.GetSkillId(), true, this);
                }

                foreach (ResourceSkillBase actOutSkill in resourceActor.m_ActOutSkills)
                {
                    Singleton<ResourceDatabaseSkills>.Instance.GetResource(actOutSkill.GetSkillId(), true, this);
                }

                if (resourceActor.m_RiposteSkill != null)
                {
                    Singleton<ResourceDatabaseSkills>.Instance.GetResource(resourceActor.m_RiposteSkill.GetSkillId(), true, this);
                }
            }
        }

        /// <summary>
        /// Removes and releases the art prefab and any conjoined prefabs without checking whether
        /// they were tracked.
        /// </summary>
        public void RemovePreloadForActor(IResourceActorArt resourceActor)
        {
            m_PreloadedPrefabs.Remove(resourceActor.PrefabReference);
            AddressableUtils.SafeRelease(resourceActor.PrefabReference);

            IResourceActorAccessor resourceActorAccessor = resourceActor as IResourceActorAccessor;
            if (resourceActorAccessor != null)
            {
                foreach (ResourceActor conjoinedActor in resourceActorAccessor.BaseResourceActor.ConjoinedActors)
                {
                    m_PreloadedPrefabs.Remove(conjoinedActor.PrefabReference);
                    AddressableUtils.SafeRelease(conjoinedActor.PrefabReference);
                }
            }
        }

        /// <summary>
        /// Mirrors AddPreloadForActor(string) in reverse: it cleans the skills, releases the art,
        /// then cleans the actor resource reference held by this behaviour.
        /// </summary>
        public void RemovePreloadForActor(string actorDataId)
        {
            RemovePreloadForActorSkills(Singleton<ResourceDatabaseActors>.Instance.GetResource(actorDataId));

            IResourceActorArt actorArt = ActorUtils.GetActorArtById(actorDataId);
            RemovePreloadForActor(actorArt);

            Singleton<ResourceDatabaseActors>.Instance.CleanAssetReference(actorDataId, this);
        }

        public void RemovePreloadForActorSkills(ResourceActor resourceActor)
        {
            if (resourceActor != null)
            {
                foreach (ResourceSkillBase startingCombatSkill in resourceActor.m_StartingCombatSkills)
                {
                    Singleton<ResourceDatabaseSkills>.Instance.CleanAssetReference(startingCombatSkill.GetSkillId(), this);
                }

                foreach (ResourceSkillBase additionalCombatSkill in resourceActor.m_AdditionalCombatSkills)
                {
                    Singleton<ResourceDatabaseSkills>.Instance.CleanAssetReference(additionalCombatSkill.GetSkillId(), this);
                }

                foreach (ResourceSkillBase actOutSkill in resourceActor.m_ActOutSkills)
                {
                    Singleton<ResourceDatabaseSkills>.Instance.CleanAssetReference(actOutSkill.GetSkillId(), this);
                }

                if (resourceActor.m_RiposteSkill != null)
                {
                    Singleton<ResourceDatabaseSkills>.Instance.CleanAssetReference(resourceActor.m_RiposteSkill.GetSkillId(), this);
                }
            }
        }

        /// <summary>
        /// These thin wrappers expose the ActorUtils and palette database lookups through this
        /// singleton instance.
        /// </summary>
        public IResourceActorAccessor GetActorAccessorById(string actorDataId)
        {
            return ActorUtils.GetActorAccessorById(actorDataId);
        }

        public IResourceActorAccessor GetActorAccessorByActor(ActorInstance actor)
        {
            return ActorUtils.GetActorAccessorByActor(actor);
        }

        public IResourceActorArt GetActorArtById(string actorDataId)
        {
            return ActorUtils.GetActorArtById(actorDataId);
        }

        public IResourceActorArt GetActorArtByActor(ActorInstance actor)
        {
            return ActorUtils.GetActorArtByActor(actor);
        }

        public ResourceActorPalette GeActorPalette(string id)
        {
            return Singleton<ResourceDatabaseActorPalettes>.Instance.GetResource(id);
        }

        /// <summary>
        /// Every actor id the scenario could spawn goes through AddPreloadForActor.
        /// RemovePreloadCombatScenario gathers the same ids and undoes the preload for each.
        /// </summary>
        public void PreloadCombatScenario(CombatScenarioData combatScenarioData)
        {
            List<string> potentialActorIds = GatherScenarioPotentialActors(combatScenarioData);
            foreach (string potentialActorId in potentialActorIds)
            {
                AddPreloadForActor(potentialActorId);
            }
        }

        public void RemovePreloadCombatScenario(CombatScenarioData combatScenarioData)
        {
            List<string> potentialActorIds = GatherScenarioPotentialActors(combatScenarioData);
            foreach (string potentialActorId in potentialActorIds)
            {
                RemovePreloadForActor(potentialActorId);
            }
        }

        /// <summary>
        /// The root prefab is placed at the parent's origin with identity rotation and unit scale.
        /// The ActorBhv is returned right away, while its art initialization is still running in a
        /// coroutine, so callers get it before loading completes.
        /// </summary>
        private ActorBhv CreateActorGameObject(uint actorGuid, IResourceActorAccessor resourceActor, ResourceActorPalette actorPalette, Transform parent, int characterRendingLayer, string characterAnimationState, bool loadSubclasses)
        {
            if (resourceActor != null)
            {
                GameObject spawned = Instantiate(m_ActorPrefab, parent, false);
                spawned.transform.localPosition = Vector3.zero;
                spawned.transform.localRotation = Quaternion.identity;
                spawned.transform.localScale = Vector3.one; // I don't think we want 'new Vector3(0.75f, 0.75f, 1f)' here, because this is the base root object for a combat actor, and it's then also used for battlefield or team animations and such. So setting it to one and placing each combat actor at the right position and size is the better way to go

                ActorBhv spawnedActorBhv = spawned.GetComponent<ActorBhv>();
                if (spawnedActorBhv != null)
                {
                    StartCoroutine(InitializeActorRoutine(spawnedActorBhv, actorGuid, resourceActor, actorPalette, characterRendingLayer, characterAnimationState, loadSubclasses));
                }
                else
                {
                    Debug.LogErrorFormat("ActorCreateGameObjectBhv: Missing ActorBhv in prefab from ResourceActor [{0}]", resourceActor.name);
                }

                return spawnedActorBhv;
            }

            return null;
        }

        /// <summary>
        /// Ids are appended from the current and additional battle configurations, the active torch
        /// level group for the configuration's torch override, and the current biome modifier.
        /// </summary>
        private List<string> GatherScenarioPotentialActors(CombatScenarioData combatScenarioData)
        {
            List<string> potentialActorIds = new List<string>();
            ActorUtils.AddPotentialActorIds(combatScenarioData.CurrentBattleConfiguration, ref potentialActorIds);
            ActorUtils.AddPotentialActorIds(combatScenarioData.AdditionalBattleConfiguration, ref potentialActorIds);
            ActorUtils.AddPotentialActorIds(SingletonMonoBehaviour<RunBhv>.Instance.GetActiveTorchLevelGroup(combatScenarioData.CurrentBattleConfiguration.m_TorchOverride), ref potentialActorIds);
            ActorUtils.AddPotentialActorIds(SingletonMonoBehaviour<RunBhv>.Instance.RunManager.CurrentBiomeModifier, ref potentialActorIds);
            return potentialActorIds;
        }

        private IEnumerator InitializeActorRoutine(ActorBhv spawnedActorBhv, uint actorGuid, IResourceActorAccessor resourceActor, ResourceActorPalette actorPalette, int characterRendingLayer, string characterAnimationState, bool loadSubclasses)
        {
            // The actor's Initialize coroutine runs on MonoBehaviourRunner rather than on this
            // behaviour. Its fourth argument is true only for a non-empty animation state.
            SingletonMonoBehaviour<MonoBehaviourRunner>.Instance.StartCoroutine(spawnedActorBhv.Initialize(actorGuid, resourceActor, actorPalette, !string.IsNullOrEmpty(characterAnimationState), loadSubclasses));
            spawnedActorBhv.gameObject.name = "actor_" + resourceActor.BaseResourceActor.name;

            yield return new WaitForActorsToLoad(new[] { spawnedActorBhv });
            // The actor may have been destroyed while loading, which Unity's null comparison
            // reports as null.
            if (spawnedActorBhv == null)
            {
                yield break;
            }

            // A negative layer falls back to this behaviour's own layer, so -1 makes the actor
            // render on gameObject.layer.
            spawnedActorBhv.SetRendererLayers(characterRendingLayer >= 0 ? characterRendingLayer : gameObject.layer);
            if (characterAnimationState != null)
            {
                // A random offset from the ANIMATION stream is applied to the animator state.
                float animatorOffset = RandomContainer.GetValue(RandomIdentifier.ANIMATION);
                spawnedActorBhv.SetAnimatorState(characterAnimationState, animatorOffset);
            }
        }

        /// <summary>
        /// Set to true only around the blocking wait in LoadAssets.
        /// </summary>
        public bool IsPreloadRunning { get; private set; }

        public int NumActorsPreloaded { get { return m_PreloadedPrefabs.Count; } }

        /// <summary>
        /// Duplicates are dropped, and loads are started only for references with no asset that are
        /// not yet done. The method then blocks on each load's completion, so it returns only after
        /// loading finishes. Every input reference is added to the tracked set, including ones that
        /// were already loaded, and the set ignores repeats.
        /// </summary>
        private void LoadAssets(IEnumerable<AssetReferenceGameObject> toLoad)
        {
            var noDuplicates = toLoad.Distinct();
            var notYetLoaded = noDuplicates.Where(x => x.Asset == null);
            var outstandingPreload = notYetLoaded.Where(x => !x.IsDone);

            foreach (AssetReferenceGameObject preload in outstandingPreload)
            {
                preload.LoadAssetAsync();
            }

            IsPreloadRunning = true;
            foreach (AssetReferenceGameObject preload in outstandingPreload)
            {
                preload.OperationHandle.WaitForCompletion();
            }

            IsPreloadRunning = false;

            foreach (AssetReferenceGameObject assetReferenceGameObject in toLoad)
            {
                m_PreloadedPrefabs.Add(assetReferenceGameObject);
            }
        }

        /// <summary>
        /// Null references are ignored. A reference that is already done or loaded returns without
        /// being added to the tracked set; otherwise the load blocks until complete and the
        /// reference is then tracked.
        /// </summary>
        private void LoadAsset(AssetReferenceGameObject toLoad)
        {
            if(toLoad == null)
            {
                return;
            }

            if(toLoad.IsDone || toLoad.Asset != null)
            {
                return;
            }

            toLoad.LoadAssetAsync().WaitForCompletion();
            m_PreloadedPrefabs.Add(toLoad);
        }

        /// <summary>
        /// This one root prefab is instantiated for every actor and must carry an ActorBhv
        /// component.
        /// </summary>
        [SerializeField]
        private GameObject m_ActorPrefab;

        private bool m_AreListenersSubscribed;
        /// <summary>
        /// Holds the prefab references this behaviour treats as loaded. Entries are released on a
        /// PARTY-to-DEAD change, at run end (except the always-preload ones), by
        /// RemovePreloadForActor, and at shutdown.
        /// </summary>
        private HashSet<AssetReferenceGameObject> m_PreloadedPrefabs = new HashSet<AssetReferenceGameObject>();

        /// <summary>
        /// These prefabs are loaded in Initialize and kept when a run ends.
        /// </summary>
        [SerializeField]
        private AssetReferenceGameObject[] m_PrefabToPreload = { };

    }
}

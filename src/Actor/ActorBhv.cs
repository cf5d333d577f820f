/*
 * Presents one actor in the scene. It loads the art prefab for each class the actor can take
 * through Addressables and instantiates each one under the character root as an inactive art
 * state, keyed by asset GUID. It then shows one art state at a time. Initialize must run first: it
 * loads the starting class, and optionally the related classes, before IsInitialized is set.
 * Timeline requests made before that are queued in m_PostLoadActions. ChangeClass loads a class if
 * needed and swaps art states through SetClassState, which rebinds the animator, bone remapping,
 * timeline property map and rendering layer. When ProxyTarget is set, animator and timeline calls
 * are forwarded to it, and most name-based animator calls add the current resource's proxy prefix.
 * Destroy releases the Addressables references this actor took.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Code.Animation.Tweens;
using Assets.Code.Audio;
using Assets.Code.Campaign;
using Assets.Code.Combat.Presentation;
using Assets.Code.Combat.Presentation.Queries;
using Assets.Code.Combat.Queries;
using Assets.Code.Combat.Signals;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Gfx;
using Assets.Code.Inputs;
using Assets.Code.Library;
using Assets.Code.Management;
using Assets.Code.Math;
using Assets.Code.Presentation;
using Assets.Code.Resource;
using Assets.Code.UI.Events;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Playables;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Timeline;

namespace Assets.Code.Actor {
    /// <summary>
    /// Receives pointer clicks through IPointerClickHandler and reports loading through
    /// IIsLoading.IsLoading, which stays true until initialization finishes and while any art
    /// prefab is being loaded.
    /// </summary>
    public class ActorBhv : MonoBehaviour, IPointerClickHandler, IIsLoading {
        /// <summary>
        /// Input action name used to register and unregister HandleInputInspectActor with
        /// InputSystemBhv.
        /// </summary>
        private const string INPUT_ACTION_COMBAT_INSPECT = "CharacterSheet";

        /// <summary>
        /// Key into the ActorInstance library, and the id that queries, selection events and the
        /// pause event are matched against.
        /// </summary>
        [Header("State")]
        [SerializeField, ReadOnly]
        private uint m_ActorGuid;

        /// <summary>
        /// Parent of every instantiated art state; Initialize hides it, and InitializeRoutine shows
        /// it again once the first art has loaded.
        /// </summary>
        [Header("3D")]
        [SerializeField] private Transform m_CharacterRoot;
        /// <summary>
        /// Fallback shown by GetActiveMesh, and used by SetClassState when no art state is loaded
        /// yet for the requested class.
        /// </summary>
        [SerializeField] private GameObject m_PlaceholderMesh;

        /// <summary>
        /// Remembered so that SetClassState can hide the shadow on an art state activated later;
        /// only the disabled case is reapplied there.
        /// </summary>
        private bool m_IsShadowEnabled = true;
        /// <summary>
        /// Filled on the first successful lookup; a null result is not cached, so the next get
        /// looks the actor up again.
        /// </summary>
        private ActorInstance m_CachedActorInstance;
        private Animator m_CurrentAnimator;
        private BoneRemapping m_CurrentBoneRemapping;
        /// <summary>
        /// When set, timeline, layer and most animator calls are redirected to this other ActorBhv
        /// instead of driving this actor's own art.
        /// </summary>
        public ActorBhv ProxyTarget { get; set; }
        public ActorInstance ActorInstance {
            get {
                if (m_CachedActorInstance == null) {
                    m_CachedActorInstance = SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance
                        .GetLibraryElement(m_ActorGuid);
                }

                return m_CachedActorInstance;
            }
        }
        public bool IsProxy => ProxyTarget != null;
        
        private bool m_IsDestroyed;
        private bool m_IsEventListening;
        
        /// <summary>
        /// Art state per prefab asset GUID. A null value reserves the slot while the prefab is
        /// loading, so a second AddResource for the same GUID returns early instead of
        /// instantiating it twice. Several classes that share one prefab share one art state.
        /// </summary>
        private Dictionary<string, GameObject> m_ArtStatesByAssetGuid = new();
        /// <summary>
        /// First art registered for each class id; AddResource replaces it only when called with
        /// allowReplaceArt.
        /// </summary>
        private Dictionary<string, IResourceActorArt> m_ClassIdToResourceActorArt = new();
        /// <summary>
        /// Prefab references this actor loaded, keyed by asset GUID, so that Destroy and art
        /// replacement can release them through AddressableReferencesManager.
        /// </summary>
        private Dictionary<string, AssetReferenceGameObject> m_LoadedPrefabReferences =
            new Dictionary<string, AssetReferenceGameObject>();

        private Dictionary<int, IResourceActorArt> m_ResourceActorArtForInstanceId = new();
        /// <summary>
        /// Every art resource AddResource has accepted; this is what stops the recursive subclass
        /// and parent loading from visiting a class twice.
        /// </summary>
        private HashSet<IResourceActorArt> m_ResourceActorsArtInUse = new();
        /// <summary>
        /// True while AddResource waits on a prefab load; it feeds IsLoading and holds
        /// ChangeClassRoutine back until the load ends.
        /// </summary>
        private bool m_IsLoadingArt;
        /// <summary>
        /// Set by the pause event; Update re-applies the matching animator speed every frame, so
        /// speeds set elsewhere are overwritten while this actor has an animator.
        /// </summary>
        private bool m_PauseAnimation;
        /// <summary>
        /// Set only once SetToStartingAnimation finds its state; OnEnable retries while it is still
        /// false.
        /// </summary>
        private bool m_IsStartingAnimationSet;
        private bool m_IsTimelineBlocking;
        /// <summary>
        /// -1 means no layer chosen yet; the first art state that loads supplies its own layer.
        /// </summary>
        private int m_CurrentRenderingLayer = -1;
        
        private Collider m_DefaultCollider;
        private Coroutine m_ChangeClassCoroutine;
        /// <summary>
        /// Director time recorded each frame by PlayTimelineAssetAndYield, used by
        /// PlayableDirectorCachedOnStopped to resume from where playback was.
        /// </summary>
        private double m_LastPlayableDirectorTime = 0;
        /// <summary>
        /// Callbacks deferred until InitializeRoutine completes; they run once and are then
        /// cleared.
        /// </summary>
        private LightweightAction<ActorBhv> m_PostLoadActions = new LightweightAction<ActorBhv>();

        private GameObject m_CurrentArtState;
        /// <summary>
        /// Animator state treated as idle. 0 means none has been captured yet. SetClassState fills
        /// it, and every SetAnimatorState call overwrites it.
        /// </summary>
        private int m_StartingAnimatorStateHash;
        private IResourceActorAccessor m_CurrentActorAccessor;
        private PlayableDirector m_PlayableDirectorCached;

        private List<MaterialPropertyBhv> m_MaterialPropertyBlocks = new();
        /// <summary>
        /// Latest class requested through ChangeClass; non-empty while that change is pending, and
        /// compared by ChangeClassRoutine to detect that it was superseded.
        /// </summary>
        private string m_ChangingToClassId;
        private TimelinePropertyMapBhv m_CurrentTimelinePropertyMap;
        private TimelineSuffixMuter m_timelineSuffixMuter = new TimelineSuffixMuter();

        public IResourceActorArt CurrentResourceActorArt { get; private set; }
        public ResourceActorPalette CurrentPalette { get; private set; }
        public Transform CharacterRoot => m_CharacterRoot;
        public ResourceActor CurrentResource => m_CurrentActorAccessor.BaseResourceActor;
        
        public uint GetActorGuid() {
            return m_ActorGuid;
        }

        /// <summary>
        /// Looked up fresh on each read rather than through the cached ActorInstance; defaults to 1
        /// when the library has no actor for this guid.
        /// </summary>
        public int Size {
            get {
                int returnValue = 1;
                ActorInstance actorInstance =
                    SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_ActorGuid);
                if (actorInstance != null) {
                    returnValue = actorInstance.Size;
                }
                return returnValue;
            }
        }

        /// <summary>
        /// Tries the bone remapping first, then a transform path relative to the active mesh (the
        /// proxy's mesh when proxied), and only logs a warning if both fail, so callers must handle
        /// null.
        /// </summary>
        public Transform GetAnimationBone(string bonePath) {
            Transform returnValue = null;
            if (CurrentBoneRemapping != null) {
                returnValue = CurrentBoneRemapping.GetBone(bonePath);
            }

            if (returnValue == null) {
                returnValue = GetActiveMesh().transform.Find(bonePath);
            }

            if (returnValue == null) {
                Debug.LogWarning("Could not find " + bonePath + " for " + m_CurrentActorAccessor.name,
                    gameObject);
            }

            return returnValue;
        }

        /// <summary>
        /// Returns 0 as a neutral value when no animator is bound, otherwise the float parameter
        /// with the given id.
        /// </summary>
        public float GetAnimatorCurveValue(int curveId) {
            if (m_CurrentAnimator == null) {
                return 0f;
            }
            
            return m_CurrentAnimator.GetFloat(curveId);
        }

        /// <summary>
        /// Returns a new list each call and skips null slots, which are art states still loading or
        /// already destroyed.
        /// </summary>
        public IReadOnlyList<GameObject> GetArtStates() {
            List<GameObject> returnValue = new List<GameObject>(m_ArtStatesByAssetGuid.Count);
            foreach (GameObject artState in m_ArtStatesByAssetGuid.Values) {
                if (artState != null) {
                    returnValue.Add(artState);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// The proxy's mesh wins; otherwise the current art state, or the placeholder when no art
        /// state is active.
        /// </summary>
        public GameObject GetActiveMesh() {
            if (ProxyTarget != null) {
                return ProxyTarget.GetActiveMesh();
            }

            if (m_CurrentArtState != null) {
                return m_CurrentArtState;
            } else {
                return m_PlaceholderMesh;
            }
        }
        
        /// <summary>
        /// With ignoreProxy true this returns this actor's own art state even while proxied, and
        /// that can be null.
        /// </summary>
        public GameObject GetCurrentArtState(bool ignoreProxy) {
            if (!ignoreProxy && ProxyTarget != null) {
                return ProxyTarget.GetCurrentArtState(false);
            }
            
            return m_CurrentArtState;
        }

        public bool GetIsChangingClass() {
            return !string.IsNullOrEmpty(m_ChangingToClassId);
        }

        /// <summary>
        /// Reverse lookup: finds the asset GUID of the given art state, then collects every in-use
        /// class that uses that same prefab. Several classes can map to one shared art state. An
        /// unknown art state gives an empty array.
        /// </summary>
        public IReadOnlyList<ResourceActor> GetResourceActorsForArtState(GameObject artState) {
            string assetGuid = null;
            foreach (var keyPair in m_ArtStatesByAssetGuid) {
                if (keyPair.Value == artState) {
                    assetGuid = keyPair.Key;
                    break;
                }
            }

            if (assetGuid == null) {
                return Array.Empty<ResourceActor>();
            }

            List<ResourceActor> returnValue = new();
            foreach (IResourceActorArt resourceActorArt in m_ResourceActorsArtInUse) {
                if (resourceActorArt.PrefabReference.AssetGUID == assetGuid) {
                    IResourceActorAccessor accessor = resourceActorArt as IResourceActorAccessor;
                    if (accessor != null) {
                        returnValue.Add(accessor.BaseResourceActor);
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Also returns null while the prefab for that GUID is still loading, because its slot then
        /// holds null.
        /// </summary>
        public GameObject GetArtStateForResourceActor(ResourceActor resourceActor) {
            if (m_ArtStatesByAssetGuid.TryGetValue(
                resourceActor.PrefabReference.AssetGUID,
                out GameObject returnValue)) {
                return returnValue;
            }

            return null;
        }

        public bool HasArtState => m_CurrentArtState != null;
        public bool IsInitialized { get; private set; }
        /// <summary>
        /// True both before initialization and during any later art load, for example one started
        /// by SetActorArt or ChangeClass.
        /// </summary>
        public bool IsLoading => m_IsLoadingArt || !IsInitialized;
        
        public bool IsTimelinePlaying {
            get {
                return PlayableDirectorUtil.IsPlaying(m_PlayableDirectorCached);
            }
        }

        /// <summary>
        /// Blocking only counts while the director is actually playing; the flag itself is left set
        /// after playback ends.
        /// </summary>
        public bool IsTimelineBlocking => m_IsTimelineBlocking && PlayableDirectorUtil.IsPlaying(m_PlayableDirectorCached);

        /// <summary>
        /// Compares by reference against the director's currently assigned asset.
        /// </summary>
        public bool IsTimelineAssetPlaying(TimelineAsset timelineAsset) {
            return IsTimelinePlaying && m_PlayableDirectorCached.playableAsset == timelineAsset;
        }

        /// <summary>
        /// Yields null when nothing is assigned or the assigned playable is not a TimelineAsset.
        /// </summary>
        public TimelineAsset GetCurrentTimelineAsset() {
            return m_PlayableDirectorCached.playableAsset as TimelineAsset;
        }

        public float GetAnimatorWeightFromPlayableDirector() {
            return PlayableDirectorUtil.GetWeightFromAnimatorTrack(m_PlayableDirectorCached, m_CurrentAnimator);
        }

        /// <summary>
        /// The proxy's list is returned directly, so callers see the art of the actor that is
        /// really rendering.
        /// </summary>
        public IReadOnlyList<MaterialPropertyBhv> MaterialPropertyBlocks {
            get {
                if (ProxyTarget != null) {
                    return ProxyTarget.m_MaterialPropertyBlocks;
                }
                return m_MaterialPropertyBlocks;
            }
        }

        /// <summary>
        /// When the cached remapping is missing or inactive, falls back to the first BoneRemapping
        /// under the first art state active in the hierarchy, without caching it. If no art state
        /// is active, the stale cached value, possibly null, is returned.
        /// </summary>
        protected BoneRemapping CurrentBoneRemapping {
            get {
                if (m_CurrentBoneRemapping == null || !m_CurrentBoneRemapping.isActiveAndEnabled) {
                    foreach (GameObject artState in m_ArtStatesByAssetGuid.Values) {
                        if (artState != null && artState.activeInHierarchy) {
                            return artState.GetComponentInChildren<BoneRemapping>();
                        }
                    }
                }

                return m_CurrentBoneRemapping;
            }
        }

        /// <summary>
        /// Raised by SetClassState after each art swap, before CurrentResourceActorArt is updated;
        /// Destroy clears its listeners.
        /// </summary>
        public LightweightAction<ActorBhv> OnClassStateLoaded = new LightweightAction<ActorBhv>();
        /// <summary>
        /// Raised once, when InitializeRoutine finishes loading the starting art.
        /// </summary>
        public LightweightAction<ActorBhv> OnSpawned = new LightweightAction<ActorBhv>();

        public delegate void OnResourceActorCallback(ResourceActor resourceActor);

        /// <summary>
        /// Before initialization nothing happens, because InitializeRoutine registers the listeners
        /// itself. Later re-enables retry the starting animation if it never found its state and
        /// re-register listeners removed by OnDisable.
        /// </summary>
        private void OnEnable() {
            if (!IsInitialized) {
                return;
            }

            if (!m_IsStartingAnimationSet) {
                SetToStartingAnimation();
            }
            AddEventListeners();
        }

        private void OnDisable() {
            if (!IsInitialized) {
                return;
            }

            RemoveEventListeners();
        }

        /// <summary>
        /// The timeline is stopped and unassigned first, so the director is left without the asset
        /// before references are released.
        /// </summary>
        private void OnDestroy() {
            StopAndClearTimeline();
            Destroy();
        }

        /// <summary>
        /// Must be run as a coroutine before most other calls. It clears any timeline already
        /// assigned on the prefab's director, turns off TweenPosition and hides the character root
        /// until art has loaded. Art that does not implement IResourceActorArt is only logged, so
        /// IsInitialized stays false and IsLoading keeps returning true.
        /// </summary>
        public IEnumerator Initialize(uint actorGuid, IResourceActorAccessor resourceActor, 
                                        ResourceActorPalette actorPalette, bool startArtInActiveState, 
                                        bool loadSubclasses, CoroutineUtil.RoutineRunFunc runFunc = null) {
            m_ActorGuid = actorGuid;
            m_PlayableDirectorCached = GetComponentInChildren<PlayableDirector>();
            
            if (m_PlayableDirectorCached != null) {
                m_PlayableDirectorCached.playableAsset = null;
            }
            TweenPosition tweenPosition = transform.GetComponent<TweenPosition>();
            if (tweenPosition != null) {
                tweenPosition.enabled = false;
            }
            
            m_DefaultCollider = GetComponent<Collider>();
            m_CurrentActorAccessor = resourceActor;
            m_CharacterRoot.gameObject.SetActive(false);
            CurrentPalette = actorPalette;

            if (resourceActor is IResourceActorArt resourceActorArt) {
                CurrentResourceActorArt = resourceActorArt;
                yield return InitializeRoutine(resourceActor.BaseResourceActor.name,
                    resourceActorArt, startArtInActiveState, loadSubclasses);
            } else {
                Debug.LogError(resourceActor.name + " does not implement IResourceActorArt", this);
            }
        }

        /// <summary>
        /// Loads the starting class without replacing anything. If art is still flagged as loading
        /// afterwards, the routine stops without showing the root or setting IsInitialized.
        /// </summary>
        private IEnumerator InitializeRoutine(string classId, IResourceActorArt resourceActorArt, 
                                                bool startArtInActiveState, bool loadSubclasses) {
            yield return AddResource(classId, resourceActorArt, loadSubclasses, false);
            if (m_IsLoadingArt) {
                yield break;
            }

            if (m_CharacterRoot != null) {
                m_CharacterRoot.gameObject.SetActive(true);
                if (startArtInActiveState) {
                    Show();
                }
            }

            OnSpawned.Invoke(this);
            AddEventListeners();
            // IsInitialized must be true before the deferred actions run: they call
            // Internal_PlayTimelineAsset, which goes back through SetTimelineAsset, and that would
            // otherwise queue the work again on the list being invoked.
            IsInitialized = true;
            m_PostLoadActions.Invoke(this);
            m_PostLoadActions.Clear();
        }

        /// <summary>
        /// Called from OnDestroy and also public. It undoes the preloads AddResource requested for
        /// conjoined actors and then releases every loaded prefab reference whose art state is
        /// still registered. The containers are then emptied and m_IsDestroyed is set, so any
        /// AddResource still waiting on a load stops after its load returns.
        /// </summary>
        public void Destroy() {
            RemoveEventListeners();

            if (SingletonMonoBehaviour<ActorCreateGameObjectBhv>.HasInstance(false)) {
                foreach (IResourceActorArt resourceActorArt in m_ResourceActorsArtInUse) {
                    if (resourceActorArt is IResourceActorAccessor accessor) {
                        foreach (ResourceActor conjoinedActor in accessor.BaseResourceActor.ConjoinedActors) {
                            SingletonMonoBehaviour<ActorCreateGameObjectBhv>.Instance.RemovePreloadForActor(conjoinedActor);
                        }
                    }
                }
            }
            
            if (Singleton<AddressableReferencesManager>.HasInstance()) {

                // Flag passed to ReleaseReference, true in hero-select mode or when the campaign
                // roster lists this actor in the party.
                bool releaseWithIgnore =
                    Singleton<GameModeMgr>.Instance.GetCurrentMode() == GameModeType.HERO_SELECT ||
                    SingletonMonoBehaviour<CampaignBhv>.Instance?.Roster?.GetIsActorInParty(m_ActorGuid) == true;
                
                foreach (var keyPair in m_LoadedPrefabReferences) {
                    if (!m_ArtStatesByAssetGuid.TryGetValue(keyPair.Key, out GameObject artState)) {
                        continue;
                    }
                    Singleton<AddressableReferencesManager>.Instance.ReleaseReference(
                        keyPair.Value,
                        artState,
                        releaseWithIgnore
                    );
                }
            }
            
            m_LoadedPrefabReferences.Clear();
            m_ArtStatesByAssetGuid.Clear();
            m_ResourceActorsArtInUse.Clear();
            m_ResourceActorArtForInstanceId.Clear();
            OnClassStateLoaded.Clear();

            m_IsDestroyed = true;
        }

        /// <summary>
        /// Activates only the current art state and deactivates every other one.
        /// </summary>
        public void ReevaluateArtPrefabs() {
            foreach (GameObject artPrefab in m_ArtStatesByAssetGuid.Values) {
                artPrefab.SetActive(artPrefab == m_CurrentArtState);
            }
        }

        /// <summary>
        /// Only assigns a material when the placeholder's renderer currently reports none.
        /// </summary>
        public void SetPlaceholderMaterial(Material material) {
            if (material == null || m_PlaceholderMesh == null) {
                return;
            }

            var renderer = m_PlaceholderMesh.GetComponent<Renderer>();
            if (renderer == null || renderer.material != null) {
                return;
            }
            
            renderer.material = material;
        }

        /// <summary>
        /// The this == null test uses Unity's destroyed-object check. m_IsEventListening keeps
        /// OnEnable and InitializeRoutine from registering the same handlers twice.
        /// </summary>
        private void AddEventListeners() {
            if (!Application.isPlaying || m_IsEventListening || this == null) {
                return;
            }
            
            EventManager.AddListener<QueryGetActorBhv>(Handle_QueryActorBhv);
            EventManager.AddListener<Actor.Events.EventSelectActor>(HandleEventSelectActor, false, -1000);
            EventManager.AddListener<Actor.Events.EventActorSetAnimationPause>(HandleEventSetAnimationPause);
            InputSystemBhv.AddListener(INPUT_ACTION_COMBAT_INSPECT, HandleInputInspectActor);
            
            m_IsEventListening = true;
        }

        private void RemoveEventListeners() {
            if (!Application.isPlaying || !m_IsEventListening) {
                return;
            }
            
            EventManager.RemoveListener<QueryGetActorBhv>(Handle_QueryActorBhv);
            EventManager.RemoveListener<Actor.Events.EventSelectActor>(HandleEventSelectActor);
            EventManager.RemoveListener<Actor.Events.EventActorSetAnimationPause>(HandleEventSetAnimationPause);
            InputSystemBhv.RemoveListener(INPUT_ACTION_COMBAT_INSPECT, HandleInputInspectActor);
            
            m_IsEventListening = false;
        }
        
        /// <summary>
        /// Every listening actor receives the query, and only the one whose guid matches fills in
        /// the answer.
        /// </summary>
        private void Handle_QueryActorBhv(QueryGetActorBhv query) {
            if (query.actorGuid != m_ActorGuid) {
                return;
            }

            query.actorBhv = this;
        }
        
        /// <summary>
        /// Ignored while combat is presenting. When another actor with a selected skill is active
        /// and this actor is not a valid target for that skill, an invalid-click sound plays at
        /// this actor's transform; the selection itself is handled elsewhere.
        /// </summary>
        private void HandleEventSelectActor(Actor.Events.EventSelectActor evt) {
            if (QueryIsCombatPresenting.Trigger().m_IsCombatPresenting) {
                return;
            }
            
            if (evt.m_ActorGuid == m_ActorGuid) {
                ActorInstance selectedActor = Actor.Queries.QuerySelectedActor.Trigger().SelectedActor;
                if (selectedActor != null && selectedActor.m_ActorGuid != m_ActorGuid &&
                    selectedActor.GetSelectedSkill() != null &&
                    !QueryIsSelectedSkillTarget.Trigger(selectedActor.m_ActorGuid, m_ActorGuid).m_IsValidTarget) {
                    // Play SFX here
                    var queryTransform = Actor.Queries.QueryActorTransform.Trigger(m_ActorGuid, null);
                    SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickInvalid, queryTransform.Transform,
                        8, null);
                }
            }
        }
        
        /// <summary>
        /// Pauses every actor except the one named as ignored, and unpauses on a resume event.
        /// Besides the animator speed, the root playable of an assigned timeline is stopped or
        /// restarted; this only happens when an animator is bound.
        /// </summary>
        private void HandleEventSetAnimationPause(Actor.Events.EventActorSetAnimationPause evt) {
            m_PauseAnimation = evt.m_setAsPaused && evt.m_ignoredActorGuid != m_ActorGuid;

            if (m_CurrentAnimator != null) {
                if (evt.m_setAsPaused && evt.m_ignoredActorGuid != m_ActorGuid) {
                    m_CurrentAnimator.speed = 0f;
                    if (m_PlayableDirectorCached != null && m_PlayableDirectorCached.playableAsset != null) {
                        m_PlayableDirectorCached.playableGraph.GetRootPlayable(0).SetSpeed(0.0);
                    }
                }
                else {
                    m_CurrentAnimator.speed = 1f;
                    if (m_PlayableDirectorCached != null && m_PlayableDirectorCached.playableAsset != null) {
                        m_PlayableDirectorCached.playableGraph.GetRootPlayable(0).SetSpeed(1.0);
                    }
                }
            }
        }

        /// <summary>
        /// Enforces the pause flag every frame, so a pause survives art swaps that bind a new
        /// animator.
        /// </summary>
        private void Update() {
            if (m_CurrentAnimator != null) {
                if (m_PauseAnimation) {
                    m_CurrentAnimator.speed = 0f;
                } else {
                    m_CurrentAnimator.speed = 1f;
                }
            }
        }

        /// <summary>
        /// Reference comparison against every registered art state, whether active or not.
        /// </summary>
        public bool IsArtRoot(GameObject go) {
            foreach (GameObject artState in m_ArtStatesByAssetGuid.Values) {
                if (go == artState) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// While initialization is pending, each call is queued and replayed in order, so the last
        /// queued asset ends up assigned.
        /// </summary>
        public void SetTimelineAsset(TimelineAsset timelineAsset, DirectorWrapMode wrapMode = DirectorWrapMode.Hold, bool immediatelyEvaluate = false) {
            if (ProxyTarget != null) {
                ProxyTarget.SetTimelineAsset(timelineAsset, wrapMode, immediatelyEvaluate);
                return;
            }
            
            if (!IsInitialized) {
                m_PostLoadActions.AddListener(actor => {
                    
                    Internal_SetTimelineAsset(timelineAsset, wrapMode, immediatelyEvaluate);
                });
                return;
            }
            
            Internal_SetTimelineAsset(timelineAsset, wrapMode, immediatelyEvaluate);
        }

        /// <summary>
        /// Falls back to a PlayableDirector on this object when none was found among the children.
        /// A previous asset is stopped and rewound to 0 before the new one is assigned, so playback
        /// does not continue from the old time.
        /// </summary>
        private void Internal_SetTimelineAsset(TimelineAsset timelineAsset, DirectorWrapMode wrapMode, bool immediatelyEvaluate) {
            if (m_PlayableDirectorCached == null) {
                m_PlayableDirectorCached = GetComponent<PlayableDirector>();
            }
            if (m_PlayableDirectorCached.playableAsset != null) {
                m_PlayableDirectorCached.Stop();
                m_PlayableDirectorCached.time = 0d;
            }
            m_PlayableDirectorCached.extrapolationMode = wrapMode;
            m_PlayableDirectorCached.playableAsset = timelineAsset;
            
            if (timelineAsset != null) {
                // Mute any tracks in the timeline matching a specific suffix set in ResourceActorArt for the currently
                // selected actor art - this is used for animation tracks that do not match the current actor class, in
                // cases like proxy timelines. This does NOT mute the entire timeline, so adjustment tracks with that
                // suffix will still function.
                m_timelineSuffixMuter.MuteTimelineBySuffix(timelineAsset, CurrentResourceActorArt.TimelineMutingSuffix);
                
                // Rebinds the property map of the current art state to the tracks of the newly
                // assigned timeline.
                m_CurrentTimelinePropertyMap.PopulateFromBindings();
                
                // Forces animator status senders and material blocks up to date before Evaluate,
                // so the first timeline frame is applied this frame instead of on the next update.
                if (immediatelyEvaluate) {
                    foreach (AnimatorStatusSender statusSender in GetComponentsInChildren<AnimatorStatusSender>()) {
                        statusSender.ForceUpdate(true);
                    }
                    
                    UpdateMaterialPropertyBlocks();
                    m_PlayableDirectorCached.Evaluate();
                }
            }
        }
        
        public void PlayTimelineAsset(TimelineAsset timelineAsset, DirectorWrapMode wrapMode, 
                                        bool immediatelyEvaluate = false, 
                                        bool isTimelineBlocking = true) {
            if (ProxyTarget != null) {
                ProxyTarget.PlayTimelineAsset(timelineAsset, wrapMode, immediatelyEvaluate, isTimelineBlocking);
                return;
            }
            
            if (!IsInitialized) {
                m_PostLoadActions.AddListener(actor => {
                    
                    Internal_PlayTimelineAsset(timelineAsset, wrapMode, immediatelyEvaluate, isTimelineBlocking);
                });
                return;
            }
            
            Internal_PlayTimelineAsset(timelineAsset, wrapMode, immediatelyEvaluate, isTimelineBlocking);
        }
        
        /// <summary>
        /// Goes through SetTimelineAsset again, which also honours a proxy. Outside play mode the
        /// asset is only assigned, and a null asset only clears the director.
        /// </summary>
        private void Internal_PlayTimelineAsset(TimelineAsset timelineAsset, DirectorWrapMode wrapMode, 
                                                bool immediatelyEvaluate = false, 
                                                bool isTimelineBlocking = true) {
            SetTimelineAsset(timelineAsset, wrapMode, immediatelyEvaluate);
            
            if (!Application.isPlaying) {
                return;
            }
            
            if (timelineAsset == null) {
                return;
            }
            m_IsTimelineBlocking = isTimelineBlocking;
            m_PlayableDirectorCached.Play();
            
            // With Hold, the last frame stays posed and the asset stays assigned. With other wrap
            // modes a watcher clears the timeline once playback ends; a looping asset keeps the
            // watcher waiting until it is stopped.
            if (wrapMode != DirectorWrapMode.Hold) {
                StartCoroutine(WaitForTimeline(timelineAsset));
            }
        }

        /// <summary>
        /// Leaves the director alone if a different asset was assigned while it waited, so a newer
        /// timeline is not cleared by an older watcher.
        /// </summary>
        private IEnumerator WaitForTimeline(TimelineAsset timelineAsset) {
            while (IsTimelinePlaying) {
                yield return null;
            }

            if (m_PlayableDirectorCached.playableAsset != timelineAsset) {
                yield break;
            }

            StopAndClearTimeline();
        }

        /// <summary>
        /// The layer is stored so that art loaded later, and art swaps, pick it up through
        /// UpdateRendererLayers.
        /// </summary>
        public void SetRendererLayers(int layer) {
            if (ProxyTarget != null) {
                ProxyTarget.SetRendererLayers(layer);
                return;
            }
            
            m_CurrentRenderingLayer = layer;
            UpdateRendererLayers();
        }

        /// <summary>
        /// Returns at once when the class is already current or already pending. The art comes from
        /// the per-class cache when present, otherwise from the actor resource database.
        /// </summary>
        public void ChangeClass(string classId, bool setToStartingAnimation, OnResourceActorCallback classChangeCallback = null) {
            if (m_CurrentActorAccessor.name == classId || m_ChangingToClassId == classId) {
                return;
            }

            IResourceActorArt resourceActorArtToSpawn;
            if (m_ClassIdToResourceActorArt.TryGetValue(classId, out IResourceActorArt actorArt)) {
                resourceActorArtToSpawn = actorArt;
            } else {
                resourceActorArtToSpawn = Singleton<ResourceDatabaseActors>.Instance.GetResource(classId, true, null);
            }

            // A newer request cancels the pending change unless art is mid-load, in which case the
            // old routine finishes loading and then steps aside; only the latest class is applied.
            if (m_ChangeClassCoroutine != null && !m_IsLoadingArt) {
                MonoBehaviourRunner.StopRoutine(m_ChangeClassCoroutine);
                m_ChangeClassCoroutine = null;
            }
            // Set before the routine starts. When a request for A is followed by one for B while A
            // is loading, A's routine sees B here once its load ends and exits, and B's routine
            // applies B.
            m_ChangingToClassId = classId;
            m_ChangeClassCoroutine = MonoBehaviourRunner.RunRoutine(ChangeClassRoutine(classId,
                resourceActorArtToSpawn, setToStartingAnimation, classChangeCallback));
        }

        /// <summary>
        /// Only activates the current accessor's art when nothing is shown yet, and resets it to
        /// the starting animation.
        /// </summary>
        public void Show() {
            if (m_CurrentArtState == null) {
                SetClassState(m_CurrentActorAccessor, true);
            }
        }

        /// <summary>
        /// Toggles the Shadow-tagged child found under this object and under the current art state.
        /// </summary>
        public void SetShadowEnable(bool shadowEnabled) {
            m_IsShadowEnabled = shadowEnabled;

            UpdateShadowActiveState(transform, shadowEnabled);
            if (m_CurrentArtState != null) {
                UpdateShadowActiveState(m_CurrentArtState.transform, shadowEnabled);
            }
        }

        /// <summary>
        /// Loads one class's art without waiting on other loads. It returns early for an invalid
        /// key, for art already in use, for a known class unless replacing, and for a GUID already
        /// present (loaded or loading). On a new class with loadSubclasses it then loads every
        /// class reachable through subclass, parent and death links. With allowReplaceArt it swaps
        /// an existing class's art for a new prefab.
        /// </summary>
        private IEnumerator AddResource(string classId, IResourceActorArt artResource, bool loadSubclasses,
                                        bool allowReplaceArt) {
            if (!artResource.PrefabReference.RuntimeKeyIsValid() || m_ResourceActorsArtInUse.Contains(artResource)) {
                yield break;
            }

            if (m_ClassIdToResourceActorArt.TryGetValue(classId,
                out IResourceActorArt existingActorArt)) {
                if (!allowReplaceArt || existingActorArt == artResource) {
                    yield break;
                }
            } else {
                m_ClassIdToResourceActorArt.Add(classId, artResource);
            }
            
            m_ResourceActorsArtInUse.Add(artResource);

            if (m_ArtStatesByAssetGuid.ContainsKey(artResource.PrefabReference.AssetGUID)) {
                yield break;
            }

            // The null slot reserves the GUID before the yield, so concurrent calls for the same
            // prefab return early instead of instantiating a second copy.
            m_IsLoadingArt = true;
            m_ArtStatesByAssetGuid.Add(artResource.PrefabReference.AssetGUID, null);

            GameObject artGo = null;
            if (Application.isPlaying) {
                ActorBhv thisActor = this;
                GameObject artPrefab = null;
                yield return AddressableUtils.SafeLoad<GameObject>(artResource.PrefabReference,
                    delegate(bool success, GameObject result) {
                        if (success) {
                            artPrefab = result;
                        }
                    });

                // The captured local uses Unity's destroyed check after the asynchronous load;
                // m_IsDestroyed covers a Destroy call made while the load was pending.
                if (thisActor == null || m_IsDestroyed) {
                    m_IsLoadingArt = false;
                    yield break;
                }

                // A failed load frees the GUID slot; the class stays registered in the class map
                // and the in-use set.
                if (artPrefab == null) {
                    m_ArtStatesByAssetGuid.Remove(artResource.PrefabReference.AssetGUID);
                    m_IsLoadingArt = false;
                    yield break;
                }
            
                artGo = Instantiate(artPrefab, m_CharacterRoot, false);
                foreach (Animator artGoAnimator in artGo.GetComponentsInChildren<Animator>(true)) {
                    // We'll manage this ourselves
                    artGoAnimator.keepAnimatorStateOnDisable = true;
                }

                // The reference is recorded both with the manager and locally, so Destroy or a
                // later replacement can release it.
                Singleton<AddressableReferencesManager>.Instance.AddReference(artResource.PrefabReference, artGo);
                m_LoadedPrefabReferences.Add(artResource.PrefabReference.AssetGUID, artResource.PrefabReference);
            }

            artGo.name = classId;
            artGo.SetActive(false);

            // Palette overrides apply only to the art of the top-most parent class of the current
            // resource.
            if (CurrentPalette != null &&
                CurrentResource.GetTopMostParent().DataClassId == classId) {
                CurrentPalette.ApplyOverrides(artGo.GetComponentInChildren<MaterialPropertyBhv>());
            }
            
            // SetClassState looks this component up on every art state, so it is added when the
            // prefab lacks one.
            if (artGo.GetComponentInChildren<TimelinePropertyMapBhv>() == null) {
                artGo.AddComponent<TimelinePropertyMapBhv>();
            }
            if (m_CurrentRenderingLayer == -1) {
                m_CurrentRenderingLayer = artGo.layer;
            }

            m_ArtStatesByAssetGuid[artResource.PrefabReference.AssetGUID] = artGo;
            // Cleared before the recursive loads below; each nested AddResource raises and clears
            // the flag for its own prefab.
            m_IsLoadingArt = false;
            
            // Only runs for a class seen for the first time. Each recursive call also passes
            // loadSubclasses, and the in-use set stops repeats. For example, class B with parent A
            // loads B's subclasses, then A, then A's other subclasses, and A's own recursion
            // continues to A's parent.
            if (loadSubclasses && existingActorArt == null) {
                IResourceActorAccessor actorResource = artResource as IResourceActorAccessor;
                if (actorResource.BaseResourceActor != null) {
                    ResourceActor baseResourceActor = actorResource.BaseResourceActor;
                    foreach (ResourceActor subClass in baseResourceActor.m_SubClasses) {
                        if (subClass == null) {
                            continue;
                        }

                        yield return AddResource(subClass.name, subClass, true, false);
                    }

                    if (baseResourceActor.m_ParentClass != null) {
                        yield return AddResource(baseResourceActor.m_ParentClass.name,
                            baseResourceActor.m_ParentClass, true, false);
                        foreach (ResourceActor subClass in baseResourceActor.m_ParentClass.m_SubClasses) {
                            if (subClass == null) {
                                continue;
                            }

                            yield return AddResource(subClass.name, subClass, true, false);
                        }
                    }

                    if (actorResource.BaseResourceActor.m_DeathClassResource != null) {
                        ResourceActor deathResourceActor = actorResource.BaseResourceActor.m_DeathClassResource;
                        yield return AddResource(deathResourceActor.name, deathResourceActor,
                            true, false);
                    }

                    // Conjoined actors are only preloaded here; Destroy removes the preloads
                    // again.
                    foreach (ResourceActor conjoinedActor in actorResource.BaseResourceActor.ConjoinedActors) {
                        SingletonMonoBehaviour<ActorCreateGameObjectBhv>.Instance.AddPreloadForActor(conjoinedActor);
                    }
                }
            }

            UpdateRendererLayers();
            MaterialPropertyBhv materialPropertyBhv = artGo.AddOrGetComponent<MaterialPropertyBhv>();
            m_MaterialPropertyBlocks.Add(materialPropertyBhv);

            // Replacement path. The class is remapped to the new art. The old art state is looked
            // up before its slot is removed, and swapped out through SetClassState first if it was
            // current. Its reference is then released, its palette overrides removed, and the
            // object destroyed.
            if (existingActorArt != null) {
                m_ClassIdToResourceActorArt[classId] = artResource;

                GameObject actorArtToDelete = m_ArtStatesByAssetGuid[existingActorArt.PrefabReference.AssetGUID];

                if (existingActorArt == CurrentResourceActorArt) {
                    SetClassState(artResource as IResourceActorAccessor, true);
                }

                m_ArtStatesByAssetGuid.Remove(existingActorArt.PrefabReference.AssetGUID);

                if (Application.IsPlaying(this) && Singleton<AddressableReferencesManager>.HasInstance()) {
                    Singleton<AddressableReferencesManager>.Instance.ReleaseReference(
                        existingActorArt.PrefabReference,
                        actorArtToDelete,
                        false
                    );
                    m_LoadedPrefabReferences.Remove(existingActorArt.PrefabReference.AssetGUID);
                }
                
                m_ResourceActorArtForInstanceId.Remove(artGo.GetInstanceID());
                m_ResourceActorsArtInUse.Remove(existingActorArt);

                if (CurrentPalette != null) {
                    CurrentPalette.RemoveOverrides(actorArtToDelete.GetComponent<MaterialPropertyBhv>());
                }

                // Destroy is deferred to the end of the frame, while DestroyImmediate is used
                // outside play mode, where deferred destruction is not processed.
                if (Application.IsPlaying(this)) {
                    Destroy(actorArtToDelete);
                } else {
                    DestroyImmediate(actorArtToDelete);
                }
            }
        }

        /// <summary>
        /// Makes one class's art the visible art state and rebinds everything tied to it. The
        /// previous art state, animator and starting hash are kept so the old art can be reset and
        /// hidden after the new one is up.
        /// </summary>
        private void SetClassState(IResourceActorAccessor resourceActorAccessor, bool setToStartingAnimation) {
            GameObject previousArtState = m_CurrentArtState;
            int previousStartingHash = m_StartingAnimatorStateHash;
            Animator previousAnimator = m_CurrentAnimator;
            IResourceActorAccessor previousClassAccessor = m_CurrentActorAccessor;
            m_CurrentActorAccessor = resourceActorAccessor;

            IResourceActorArt resourceActorArt = resourceActorAccessor as IResourceActorArt;
            // Without loaded art for the class, the placeholder is used only when nothing is shown
            // yet; otherwise the old art stays active, and only the accessor changes.
            if (!m_ArtStatesByAssetGuid.ContainsKey(resourceActorArt.PrefabReference.AssetGUID)) {
                if (m_CurrentArtState == null) {
                    m_CurrentArtState = m_PlaceholderMesh;
                    m_CurrentAnimator = null;
                } else {
                    Debug.LogWarning("Actor: " + name + " tried to transition from " + previousClassAccessor.name + " to " +
                                     resourceActorAccessor.name +
                                     " but does not have an Art Prefab defined. Keeping previous art active.", (UnityEngine.Object)resourceActorArt);
                }
            } else {
                m_CurrentArtState = m_ArtStatesByAssetGuid[resourceActorArt.PrefabReference.AssetGUID];
                m_CurrentArtState.name = resourceActorAccessor.BaseResourceActor.name;
                m_CurrentArtState.SetActive(true);
                // Looked up after activation and among active children only, so an animator on an
                // inactive child is not bound.
                m_CurrentAnimator = m_CurrentArtState.GetComponentInChildren<Animator>(false);

                if (m_CurrentAnimator != null) {
                    m_CurrentAnimator.gameObject.AddOrGetComponent<AnimatorStateSender>();
                    if (m_CurrentAnimator.runtimeAnimatorController == null) {
                        Debug.LogWarningFormat("{0} is missing an Animator Controller", name);
                    } else if (Application.isPlaying && m_CurrentArtState != previousArtState) {
                        m_CurrentAnimator.ResetAllTriggers();
                    }
                }
            }

            // A per-art override always wins. Otherwise a hash already captured, possibly from an
            // earlier class or from SetAnimatorState, is kept, and only a value of 0 is replaced
            // by the current state of layer 0.
            if (m_CurrentAnimator != null) {
                if (resourceActorArt.DefaultAnimatorStateOverrideId != null) {
                    m_StartingAnimatorStateHash = resourceActorArt.DefaultAnimatorStateOverrideId.Value;
                } else if (m_StartingAnimatorStateHash == 0) {
                    m_StartingAnimatorStateHash = m_CurrentAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash;
                }

                if (setToStartingAnimation) {
                    SetToStartingAnimation();
                }
            }

            // Scans inactive children too. A remapping not tied to any actor is remembered as a
            // fallback, and a later one replaces an earlier one. A remapping for the current base
            // actor wins and ends the scan. With [generic G, one for another actor, one for this
            // actor S], S is chosen.
            m_CurrentBoneRemapping = null;
            foreach (BoneRemapping boneRemapping in m_CurrentArtState.GetComponentsInChildren<BoneRemapping>(true)) {
                if (boneRemapping.ValidForActor == null) {
                    m_CurrentBoneRemapping = boneRemapping;
                }
                if (boneRemapping.ValidForActor == m_CurrentActorAccessor.BaseResourceActor) {
                    m_CurrentBoneRemapping = boneRemapping;
                    break;
                }
            }
            if (m_CurrentBoneRemapping == null) {
                Debug.LogError("We did not find an appropriate BoneRemapping component for actor:"+m_CurrentActorAccessor.BaseResourceActor.name, m_CurrentArtState);
            }
            
            UpdateRendererLayers();

            if (!m_IsShadowEnabled) {
                UpdateShadowActiveState(m_CurrentArtState.transform, false);
            }

            // The default collider is disabled once art has been applied.
            m_DefaultCollider.enabled = false;

            // The old animator is briefly reactivated so it can be put back to its starting state
            // at time 0 before being hidden; otherwise the kept-on-disable state would be reused
            // the next time that art is shown.
            if (previousArtState != null && previousArtState != m_CurrentArtState) {
                if (previousAnimator != null) {
                    if (!previousArtState.activeInHierarchy) {
                        previousArtState.SetActive(true);
                    }

                    previousAnimator.Play(previousStartingHash, -1, 0f);
                }
                previousArtState.SetActive(false);
            }

            m_CurrentTimelinePropertyMap =
                m_CurrentArtState.GetComponentInChildren<TimelinePropertyMapBhv>(true);
            // Listeners and IActorArtChanged components run before CurrentResourceActorArt is
            // updated, so at that point they still see the previous art while CurrentResource is
            // already the new class.
            OnClassStateLoaded.Invoke(this);

            foreach (IActorArtChanged actorArtChanged in m_CurrentArtState.GetComponentsInChildren<IActorArtChanged>()) {
                actorArtChanged.OnClassLoaded(this, CurrentResource);
            }

            CurrentResourceActorArt = resourceActorArt;
            // Deactivates every art state other than the new one, including any left active by
            // AddResource or earlier swaps.
            ReevaluateArtPrefabs();
            Combat.Events.EventActorClassStateChanged.Trigger(this, previousClassAccessor, CurrentResource);
        }

        /// <summary>
        /// Loads the art if its prefab GUID is not registered yet, then waits for all art loading
        /// and for any playing timeline to finish, so a class swap never cuts into a running
        /// timeline. Art that is not an accessor clears the pending request without changing class.
        /// </summary>
        private IEnumerator ChangeClassRoutine(string classId, IResourceActorArt newActorArt,
                                               bool setToStartingAnimation,
                                               OnResourceActorCallback classChangeCallback) {
            if (!m_ArtStatesByAssetGuid.ContainsKey(newActorArt.PrefabReference.AssetGUID)) {
                yield return AddResource(classId, newActorArt, true, false);
            }

            while (m_IsLoadingArt || PlayableDirectorUtil.IsPlaying(m_PlayableDirectorCached)) {
                yield return null;
            }

            // A newer ChangeClass call has taken over; its own routine applies the class and
            // clears the pending fields.
            if (m_ChangingToClassId != classId) {
                yield break;
            }

            if (newActorArt is IResourceActorAccessor accessor) {
                SetClassState(accessor, setToStartingAnimation);

                if (classChangeCallback != null) {
                    classChangeCallback(accessor.BaseResourceActor);
                }
            }
            m_ChangingToClassId = null;
            m_ChangeClassCoroutine = null;
        }

        /// <summary>
        /// Includes inactive renderers and particle systems, and every art state root, so art
        /// states hidden now already carry the right layer when shown.
        /// </summary>
        private void UpdateRendererLayers() {
            Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
            foreach (Renderer artRenderer in renderers) {
                artRenderer.gameObject.layer = m_CurrentRenderingLayer;
            }

            if (m_CurrentAnimator != null) {
                m_CurrentAnimator.gameObject.layer = m_CurrentRenderingLayer;
            }

            ParticleSystem[] particleSystem = GetComponentsInChildren<ParticleSystem>(true);
            foreach (ParticleSystem particles in particleSystem) {
                particles.gameObject.layer = m_CurrentRenderingLayer;
            }

            foreach (GameObject artPrefab in m_ArtStatesByAssetGuid.Values) {
                if (artPrefab == null) {
                    continue;
                }

                artPrefab.layer = m_CurrentRenderingLayer;
            }
        }

        /// <summary>
        /// Only the child that TransformUtils finds for the Shadow tag is toggled; roots without
        /// one are left as they are.
        /// </summary>
        private void UpdateShadowActiveState(Transform root, bool active) {
            Transform shadowProxy = TransformUtils.FindChildByTag(root, "Shadow");

            if (shadowProxy != null) {
                shadowProxy.gameObject.SetActive(active);
            }
        }

        /// <summary>
        /// When proxied, the name gets this actor's proxy prefix, for example prefix Ride with
        /// trigger Attack becomes Ride_Attack on the proxy. Update(0.1) advances the animator by
        /// 0.1 seconds so the trigger takes effect this frame. Returns false when no animator is
        /// bound.
        /// </summary>
        public bool AttemptAnimatorTrigger(string triggerName, bool evaluateImmediately = false) {
            if (ProxyTarget != null) {
                return ProxyTarget.AttemptAnimatorTrigger(CurrentResource.ProxyAnimationPrefix + "_" + triggerName);
            }
            
            bool returnValue = false;
            if (m_CurrentAnimator != null) {
                returnValue = m_CurrentAnimator.AttemptTrigger(triggerName);
                if (evaluateImmediately) {
                    m_CurrentAnimator.Update(.1f);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Same proxy prefixing as AttemptAnimatorTrigger; returns false without an animator.
        /// </summary>
        public bool AttemptAnimatorSetBool(string valueName, bool value) {
            if (ProxyTarget != null) {
                return ProxyTarget.AttemptAnimatorSetBool(CurrentResource.ProxyAnimationPrefix + "_" + valueName, value);
            }

            bool returnValue = false;
            if (m_CurrentAnimator != null) {
                returnValue = m_CurrentAnimator.AttemptSetBool(valueName, value);
            }
            return returnValue;
        }

        /// <summary>
        /// Same proxy prefixing; does nothing without an animator.
        /// </summary>
        public void AttemptAnimatorSetInt(string valueName, int value) {
            if (ProxyTarget != null) {
                ProxyTarget.AttemptAnimatorSetInt(CurrentResource.ProxyAnimationPrefix + "_" + valueName, value);
                return;
            }
            
            if (m_CurrentAnimator != null) {
                m_CurrentAnimator.AttemptSetInt(valueName, value);
            }
        }

        /// <summary>
        /// Checks the in-use art set, so it is true only for classes this actor has already
        /// accepted through AddResource.
        /// </summary>
        public bool ContainsResourceActor(ResourceActor resourceActor) {
            return m_ResourceActorsArtInUse.Contains(resourceActor);
        }

        /// <summary>
        /// Plays a blocking timeline and yields until it stops. While it waits, the director time
        /// is recorded every frame, and a stopped handler is attached so that an unexpected stop
        /// can resume from the last recorded time. The handler is detached afterwards.
        /// </summary>
        public IEnumerator PlayTimelineAssetAndYield(TimelineAsset timelineAsset, DirectorWrapMode wrapMode, bool evaluateImmediately = false) {
            if (ProxyTarget != null) {
                yield return ProxyTarget.PlayTimelineAssetAndYield(timelineAsset, wrapMode);
                yield break;
            }
            
            PlayTimelineAsset(timelineAsset, wrapMode, evaluateImmediately, true);
            if (m_PlayableDirectorCached == null) {
                yield break;
            }

            m_PlayableDirectorCached.stopped += PlayableDirectorCachedOnStopped;
            
            while (IsTimelinePlaying) {
                m_LastPlayableDirectorTime = m_PlayableDirectorCached.time;
                yield return null;
            }
            m_PlayableDirectorCached.stopped -= PlayableDirectorCachedOnStopped;
        }

        /// <summary>
        /// Runs when the director raises its stopped event. If IsTimelinePlaying still reports
        /// playing, the director is rewound to the last recorded time and played again.
        /// </summary>
        private void PlayableDirectorCachedOnStopped(PlayableDirector playableDirector) {
            if (ProxyTarget != null) {
                ProxyTarget.PlayableDirectorCachedOnStopped(playableDirector);
                return;
            }
            
            if (IsTimelinePlaying) {
                playableDirector.time = m_LastPlayableDirectorTime;
                playableDirector.Play();
            }
        }

        /// <summary>
        /// Does nothing when no asset is assigned. Otherwise it stops the director, clears and
        /// rewinds it, and detaches the resume handler.
        /// </summary>
        public void StopAndClearTimeline() {
            if (ProxyTarget != null) {
                ProxyTarget.StopAndClearTimeline();
                return;
            }
            
            if (m_PlayableDirectorCached != null && m_PlayableDirectorCached.playableAsset != null) {
                m_PlayableDirectorCached.Stop();
                m_PlayableDirectorCached.playableAsset = null;
                m_PlayableDirectorCached.time = 0d;
                m_PlayableDirectorCached.stopped -= PlayableDirectorCachedOnStopped;
            }
        }

        /// <summary>
        /// Hashes the name with Animator.StringToHash; a proxy receives the hash without any
        /// prefix.
        /// </summary>
        public bool SetAnimatorState(string stateName, float normalizedTime = 0) {
            return SetAnimatorState(Animator.StringToHash(stateName), normalizedTime);
        }

        /// <summary>
        /// The hash becomes the new idle state even when it is forwarded to the proxy or the state
        /// is missing. Plays on layer -1 at the given normalized time, and returns false when there
        /// is no animator or layer 0 lacks the state.
        /// </summary>
        public bool SetAnimatorState(int stateNameHash, float normalizedTime = 0) {
            m_StartingAnimatorStateHash = stateNameHash;
            if (ProxyTarget != null) {
                return ProxyTarget.SetAnimatorState(stateNameHash, normalizedTime);
            }
            
            if (m_CurrentAnimator != null &&
                m_CurrentAnimator.HasState(0, m_StartingAnimatorStateHash)) {
                m_CurrentAnimator.Play(stateNameHash, -1, normalizedTime);
                return true;
            }

            return false;
        }

        /// <summary>
        /// A crossfade time of 0 or below, including the default of -1, jumps straight to the idle
        /// state; a positive value blends over that many seconds.
        /// </summary>
        public void SetIdleAnimatorState(float crossfadeTime = -1) {
            if (m_CurrentAnimator != null) {
                if (crossfadeTime <= 0) {
                    m_CurrentAnimator.Play(m_StartingAnimatorStateHash);
                } else {
                    m_CurrentAnimator.CrossFadeInFixedTime(m_StartingAnimatorStateHash, crossfadeTime);
                }
            }
        }

        /// <summary>
        /// Ignored while loading. Otherwise the art of the class named by the resource's base actor
        /// is replaced in a coroutine on this object.
        /// </summary>
        public void SetActorArt(IResourceActorArt actorArt) {
            if (!IsLoading) {
                IResourceActorAccessor resourceActorAccessor = actorArt as IResourceActorAccessor;
                StartCoroutine(AddResource(resourceActorAccessor.BaseResourceActor.name, actorArt, false, true));
            }
        }

        /// <summary>
        /// Moves palette overrides on the top-most parent class's art from the old palette to the
        /// new one. CurrentPalette ends up as the given palette even when that art is not loaded,
        /// and AddResource then applies it when the art loads.
        /// </summary>
        public void SetActorPalette(ResourceActorPalette palette) {
            if (m_ClassIdToResourceActorArt.TryGetValue(CurrentResource.GetTopMostParent().DataClassId,
                    out IResourceActorArt actorArt)) {
                if (m_ArtStatesByAssetGuid.TryGetValue(actorArt.PrefabReference.AssetGUID,
                        out GameObject artState)) {
                    MaterialPropertyBhv materialPropertyBhv = artState.GetComponent<MaterialPropertyBhv>();
                    if (CurrentPalette != null) {
                        CurrentPalette.RemoveOverrides(materialPropertyBhv);
                        CurrentPalette = null;
                    }

                    if (palette != null) {
                        palette.ApplyOverrides(materialPropertyBhv);
                    }
                }
            }

            CurrentPalette = palette;
        }

        public bool HasAnimator() {
            return m_CurrentAnimator != null;
        }

        /// <summary>
        /// The string form adds the proxy prefix before forwarding; the hash form below forwards
        /// unchanged. Both check layer 0 only.
        /// </summary>
        public bool HasAnimatorState(string stateName) {
            if (ProxyTarget != null) {
                return ProxyTarget.HasAnimatorState(CurrentResource.ProxyAnimationPrefix + "_" + stateName);
            }

            return HasAnimatorState(Animator.StringToHash(stateName));
        }
        public bool HasAnimatorState(int stateHash) {
            if (ProxyTarget != null) {
                return ProxyTarget.HasAnimatorState(stateHash);
            }
            
            return m_CurrentAnimator != null && m_CurrentAnimator.HasState(0, stateHash);
        }

        /// <summary>
        /// Checks only layer 0's current state, and returns false during art swaps that leave no
        /// animator.
        /// </summary>
        public bool IsInAnimatorState(string stateName) {
            if (ProxyTarget != null) {
                return ProxyTarget.IsInAnimatorState(CurrentResource.ProxyAnimationPrefix + "_" + stateName);
            }
            
            if (m_CurrentAnimator != null) {
                return m_CurrentAnimator.GetCurrentAnimatorStateInfo(0).IsName(stateName);
            }

            return false;
        }

        /// <summary>
        /// Compares against the short name hash, so a hash from a bare state name matches but a
        /// full-path hash does not.
        /// </summary>
        public bool IsInAnimatorState(int stateNameHash) {
            if (ProxyTarget != null) {
                return ProxyTarget.IsInAnimatorState(stateNameHash);
            }
            
            if (m_CurrentAnimator != null) {
                return m_CurrentAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash == stateNameHash;
            }

            return false;
        }

        /// <summary>
        /// False when no animator is bound; otherwise reports a transition on layer 0 only.
        /// </summary>
        public bool IsAnimatorInTransition() {
            bool returnValue = false;
            if (m_CurrentAnimator != null) {
                returnValue = m_CurrentAnimator.IsInTransition(0);
            }

            return returnValue;
        }

        /// <summary>
        /// When the resource asks for it, a random normalized offset from RandomContainer's
        /// ANIMATION stream starts the idle at a different point, so actors of one class do not
        /// animate in lockstep. The flag is set only when the state was found.
        /// </summary>
        private void SetToStartingAnimation() {
            float normalizedOffset = 0f;
            if (CurrentResource != null && CurrentResource.m_StartAnimationRandomOffset) {
                normalizedOffset = RandomContainer.GetValue(RandomIdentifier.ANIMATION);
            }

            if (SetAnimatorState(m_StartingAnimatorStateHash, normalizedOffset)) {
                m_IsStartingAnimationSet = true;
            }
        }

        /// <summary>
        /// Resets the prefixed trigger on the proxy, then also the unprefixed trigger on this
        /// actor's own animator if one is bound.
        /// </summary>
        public void ResetAnimatorTrigger(string triggerName) {
            if (ProxyTarget != null) {
                ProxyTarget.ResetAnimatorTrigger(CurrentResource.ProxyAnimationPrefix + "_" + triggerName);
            }
            if (m_CurrentAnimator != null) {
                m_CurrentAnimator.AttemptResetTrigger(triggerName);
            }
        }

        /// <summary>
        /// Refreshes the renderers of every material block this actor added, including those on
        /// hidden art states.
        /// </summary>
        public void UpdateMaterialPropertyBlocks() {
            foreach (MaterialPropertyBhv materialPropertyBlock in m_MaterialPropertyBlocks) {
                materialPropertyBlock.RefreshRenderers();
            }
        }

        /// <summary>
        /// Left click selects, right click raises the inspect event, and middle click opens the
        /// editor context menu only when the battle-test preference is on and Shift is held.
        /// </summary>
        public void OnPointerClick(PointerEventData evt) {
            switch (evt.button) {
                case PointerEventData.InputButton.Left:
                    OnClick();
                    break;
                case PointerEventData.InputButton.Right:
                    Actor.Events.EventInspectActor.Trigger(m_ActorGuid);
                    break;
                case PointerEventData.InputButton.Middle:
                    if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_CONTROLS) &&
                        Keyboard.current.shiftKey.isPressed) {
                        EventEditorActorContextMenu.Trigger(m_ActorGuid);
                    }
                    break;
            }
        }

        /// <summary>
        /// Selection is suppressed while combat is presenting, matching HandleEventSelectActor.
        /// </summary>
        public void OnClick() {
            if (QueryIsCombatPresenting.Trigger().m_IsCombatPresenting) {
                return;
            }
            
            Actor.Events.EventSelectActor.Trigger(m_ActorGuid, true);
        }
        
        /// <summary>
        /// Selects the first party member whose team position matches; if none matches, nothing is
        /// raised.
        /// </summary>
        private void TrySelectPartyMemberAtPosition(int teamPosition) {
            foreach (var actorGuid in SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(RosterStatusType.PARTY)) {
                ActorInstance actorInstance = SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
                if (actorInstance.TeamPosition == teamPosition) {
                    Actor.Events.EventSelectActor.Trigger(actorInstance.m_ActorGuid, true);
                    return;
                }
            }
        }
        
        /// <summary>
        /// Returns early unless the input action reports it was performed.
        /// </summary>
        private void HandleInputInspectActor(string actionName, InputActionDelegateValues values) {
            if (!values.m_performed) {
                return;
            }
        }
    }
}

/*
 * Applies a list of material property overrides, at a fixed priority and a weight, to
 * MaterialPropertyBhv components on three kinds of target: every current actor when combat starts
 * with neither a spawn source nor fixed targets set, the actors of an IActorSpawnSource, and the
 * MaterialPropertyBhvs under fixed GameObjects. Game mode callbacks turn event subscriptions on
 * and off. Spawn events apply the overrides to a new actor at once, while changes to a fixed
 * target's children, actor class state loads and finished loading only set m_IsDirty, so
 * LateUpdate collects the targets again through UpdateRenderers. When the blend in curve has keys,
 * the first dirty LateUpdate after enabling applies at weight 0 and a coroutine raises the weights
 * along the curve. Disabling can fade the weights along the blend out curve before RemoveAll runs.
 * m_PreviouslyAppliedOverrides remembers property names so OnValidate can strip overrides deleted
 * from the list in the inspector.
 */
namespace Assets.Code.Rendering.MaterialPropertyBlocks
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Serialization;
    using Assets.Code.CommonLogic;
    using Assets.Code.Presentation;
    using Assets.Code.Game;
    using Assets.Code.Actor;
    using Assets.Code.Utils;
    using Assets.Code.Management;
    using Assets.Code.Actor.Events;
    using Assets.Code.Events;
    using Assets.Code.UI.Queries;
    using Assets.Code.Combat.Presentation.Queries;

    /// <summary>
    /// Addressables asset reference limited to MaterialPropertySettings assets, so a serialized
    /// field can point at one by its GUID.
    /// </summary>
    [System.Serializable]
    public class AssetReferenceMaterialPropertySettings : UnityEngine.AddressableAssets.AssetReferenceT<MaterialPropertySettings>
    {
        public AssetReferenceMaterialPropertySettings(string guid) : base(guid)
        {

        }
    }

    [ExecuteAlways]
    public class ApplyMaterialPropertyOverrideBhv : MonoBehaviour, IGameModeEnterStart, IGameModeExitStart
    {
        /// <summary>
        /// FormerlySerializedAs keeps data saved under the older field name. Apply adds each entry
        /// to every target, and Remove takes each one off again.
        /// </summary>
        [FormerlySerializedAs("m_propertyData")]
        public List<MaterialPropertyOverride> m_PropertyDataOverrides = new List<MaterialPropertyOverride>();

        /// <summary>
        /// Passed with every AddOverride call; MaterialPropertyBhv decides how this priority ranks
        /// against other override owners.
        /// </summary>
        [SerializeField]
        private uint m_Priority = 4;

        /// <summary>
        /// When set, this GameObject must carry an IActorSpawnSource, otherwise UpdateRenderers and
        /// RemoveAll log a warning. Setting it also stops entering combat from targeting every
        /// current actor.
        /// </summary>
        [SerializeField, Tooltip("If null we apple to EventSpawnCombatActor events"), InterfaceReference(typeof(IActorSpawnSource))]
        private GameObject m_ActorSpawnSource = null;

        /// <summary>
        /// Only read in AddEvents; m_HasSubbedToGlobalEvents keeps the global listener from being
        /// added twice.
        /// </summary>
        [SerializeField]
        private bool m_SubscribeToGlobalSpawnEvents = false;

        /// <summary>
        /// Null entries are skipped in both UpdateRenderers and RemoveAll.
        /// </summary>
        [SerializeField]
        private GameObject[] m_FixedTargets = new GameObject[0];

        /// <summary>
        /// With no keys, overrides are applied at full weight immediately; otherwise the curve's
        /// duration sets the length of the fade in.
        /// </summary>
        [SerializeField]
        private AnimationCurve m_BlendInOverTimeCurve = new AnimationCurve();

        [SerializeField]
        private AnimationCurve m_BlendOutOverTimeCurve = new AnimationCurve();

        /// <summary>
        /// Property names written at the end of every full UpdateRenderers pass, so OnValidate can
        /// tell which names left m_PropertyDataOverrides since then.
        /// </summary>
        private HashSet<string> m_PreviouslyAppliedOverrides = new HashSet<string>();

        /// <summary>
        /// Collects IIsLoading components under fixed targets that are still loading; the
        /// WaitForIsLoading coroutine yields on it and then applies again.
        /// </summary>
        private WaitForIsLoading m_WaitForIsLoading = new WaitForIsLoading();

        /// <summary>
        /// True only while in combat with no spawn source and no fixed targets; then
        /// UpdateRenderers and RemoveAll cover every current actor.
        /// </summary>
        private bool m_EnabledByGameMode = false;

        /// <summary>
        /// Starts true so the first LateUpdate applies the overrides.
        /// </summary>
        private bool m_IsDirty = true;

        private bool m_HasPlayedBlendIn = false;

        private bool m_HasSubbedToGlobalEvents = false;

        /// <summary>
        /// Set when a game mode starts, so OnEnable resubscribes only after a game mode has asked
        /// for events.
        /// </summary>
        private bool m_EventsRequested = false;

        /// <summary>
        /// Targets from the last UpdateRenderers pass; OnDisable fades these out and then sets the
        /// field to null.
        /// </summary>
        private IReadOnlyList<MaterialPropertyBhv> m_AffectedMaterialPropertyBhvs = null;

        public IReadOnlyList<GameObject> FixedTargets { get { return m_FixedTargets; } }

        /// <summary>
        /// The spawn-source handler is registered on every call without a guard, so OnEnable
        /// removes before adding; the global listener is guarded by m_HasSubbedToGlobalEvents.
        /// </summary>
        private void AddEvents()
        {
            if (m_ActorSpawnSource != null)
            { 
                m_ActorSpawnSource.GetComponent<IActorSpawnSource>().RegisterSpawnHandler(Handle_IActorSpawnSource);
            }
            if(!m_HasSubbedToGlobalEvents && m_SubscribeToGlobalSpawnEvents)
            {
                EventManager.AddListener<EventSpawnCombatActor>(Handle_SpawnCombatActor);
                m_HasSubbedToGlobalEvents = true;
            }
        }

        private void RemoveEvents()
        {
            if (m_ActorSpawnSource != null)
            {
                IActorSpawnSource spawnSource = m_ActorSpawnSource.GetComponent<IActorSpawnSource>();
                if(spawnSource != null)
                {
                    spawnSource.UnregisterSpawnHandler(Handle_IActorSpawnSource);
                }                
            }
            if(m_HasSubbedToGlobalEvents)
            {
                EventManager.RemoveListener<EventSpawnCombatActor>(Handle_SpawnCombatActor);
                m_HasSubbedToGlobalEvents = false;
            }
        }

        private void Handle_SpawnCombatActor(EventSpawnCombatActor evt)
        {   //We shouldn't have to handle the 'despawn' since if the combat actor goes away we just loose the material property anyway
            // Only Spawned states are handled, and at weight 1, so an actor that spawns later gets
            // the overrides without any blend.
            if(evt.SpawnState == Combat.CombatActorBhv.SpawnStates.Spawned)
            {
                UpdateActor(evt.CombatActorGuid, out _, 1.0f);
            }
        }

        private void Handle_IActorSpawnSource(ActorBhv spawnedActor)
        {
            UpdateActor(spawnedActor, out _, 1.0f);
        }

        private void OnEnable()
        {
            m_IsDirty = true;
            m_HasPlayedBlendIn = false;
            // Application.IsPlaying is false in edit mode, where ExecuteAlways still calls
            // OnEnable, so events are only rebuilt in play mode.
            if (m_EventsRequested && Application.IsPlaying(gameObject))
            {
                RemoveEvents();
                AddEvents();
            }
        }

        /// <summary>
        /// When a blend in curve exists, the overrides fade out over the blend out curve and are
        /// only removed once the fade ends, unless the component was enabled again by then. The
        /// list is cleared so a later enable collects a fresh set.
        /// </summary>
        private void OnDisable()
        {                   
            // The check is on the blend in curve but the fade uses the blend out curve down to
            // weight 0. It runs on MonoBehaviourRunner because this component's own coroutines
            // cannot run while its GameObject is inactive. When the fade ends, the callback
            // removes everything only if the component is still disabled; otherwise it marks the
            // component dirty so overrides are applied again.
            if(m_BlendInOverTimeCurve.length > 0 && m_AffectedMaterialPropertyBhvs != null)
            {
                MonoBehaviourRunner.RunRoutine(BlendInMaterialPropertyBhvs(m_AffectedMaterialPropertyBhvs, m_BlendOutOverTimeCurve, 0.0f, () =>
                {
                    if (isActiveAndEnabled) { m_IsDirty = true; } else { RemoveAll(); }
                }));
                // Clearing the list means a further OnDisable before the next LateUpdate takes the
                // RemoveAll branch instead of starting a second fade.
                m_AffectedMaterialPropertyBhvs = null;
            }
            else
            {
                RemoveAll();
            }
        }

        private void LateUpdate()
        {
            if(m_IsDirty)
            {
                // Only the first dirty pass after enabling fades in: it applies at weight 0 and
                // the coroutine raises the weight to 1. Later dirty passes, such as a child change
                // under a fixed target, apply at full weight at once.
                if(!m_HasPlayedBlendIn && m_BlendInOverTimeCurve.length > 0)
                {
                    UpdateRenderers(out m_AffectedMaterialPropertyBhvs, 0.0f);
                    StartCoroutine(BlendInMaterialPropertyBhvs(m_AffectedMaterialPropertyBhvs, m_BlendInOverTimeCurve, 1.0f));
                    m_HasPlayedBlendIn = true;
                }
                else
                {
                    UpdateRenderers(out m_AffectedMaterialPropertyBhvs, 1.0f);
                }
                m_IsDirty = false;
            }
        }

        private void OnValidate()
        {
            // Example: previous names {A, B} and a current list with A and C give
            // overridesToRemove = {B}; the pass then adds A and C and removes B from each target.
            List<string> overridesToRemove = new List<string>(m_PreviouslyAppliedOverrides);
            foreach(MaterialPropertyOverride propOverride in m_PropertyDataOverrides)
            {
                overridesToRemove.Remove(propOverride.PropertyName);
            }
            UpdateRenderers(out m_AffectedMaterialPropertyBhvs, 1.0f, overridesToRemove);
        }

        /// <summary>
        /// Adds or updates every override first, then removes the given names. OnValidate keeps
        /// current names out of overridesToRemove, so a removal never undoes an override added in
        /// the same call.
        /// </summary>
        public void Apply(MaterialPropertyBhv materialPropertyBhv, List<string> overridesToRemove, float weightValue)
        {
            foreach(MaterialPropertyOverride propOverride in m_PropertyDataOverrides)
            {
                materialPropertyBhv.AddOverride(propOverride, m_Priority, weightValue, this);
            }
            if(overridesToRemove != null)
            {
                foreach (string nameToRemove in overridesToRemove)
                {
                    materialPropertyBhv.RemoveOverride(nameToRemove, this);
                }
            }
        }

        /// <summary>
        /// Removes only the overrides now in m_PropertyDataOverrides, matched by override rather
        /// than by name.
        /// </summary>
        public void Remove(MaterialPropertyBhv materialPropertyBhv)
        {
            foreach(MaterialPropertyOverride propOverride in m_PropertyDataOverrides)
            {
                materialPropertyBhv.RemoveOverride(propOverride, this);
            }            
        }

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode == GameModeType.COMBAT)
            {
                // Example: entering combat with m_ActorSpawnSource null and no fixed targets sets
                // the flag, so the pass below walks every actor from QueryCurrentActors.
                m_EnabledByGameMode = m_ActorSpawnSource == null && m_FixedTargets.Length == 0;
                UpdateRenderers(out m_AffectedMaterialPropertyBhvs, 1.0f);
            }
            // Events are requested for every game mode, not only combat, so spawn-source and
            // global spawn handlers also work outside combat.
            m_EventsRequested = true;
            AddEvents();            
        }

        public void OnGameModeExitStart(GameModeType exitingGameMode)
        {
            RemoveEvents();
            m_EventsRequested = false;
            // Clearing the flag stops a later RemoveAll or UpdateRenderers from walking the
            // current actors.
            m_EnabledByGameMode = false;
        }

        private void UpdateRenderers(out IReadOnlyList<MaterialPropertyBhv> affectedBhvs, float weightValue, List<string> overrideToRemove = null)
        {
            // An inactive or disabled component touches nothing, returns an empty list and leaves
            // m_PreviouslyAppliedOverrides unchanged.
            if (!gameObject.activeInHierarchy || !enabled)
            {
                affectedBhvs = System.Array.Empty<MaterialPropertyBhv>();
                return;
            }
            List<MaterialPropertyBhv> affectedBhvList = new List<MaterialPropertyBhv>();
            
            if(m_EnabledByGameMode)
            {
                List<uint> currentActorGuids = QueryCurrentActors.Trigger().m_CurrentActorGuids;
                foreach(uint actorGuid in currentActorGuids)
                {
                    UpdateActor(actorGuid, out IReadOnlyList<MaterialPropertyBhv>  bhvs, weightValue, overrideToRemove);
                    affectedBhvList.AddRange(bhvs);
                }
            }            

            if(m_ActorSpawnSource != null)
            {
                IActorSpawnSource spawnSource = m_ActorSpawnSource.GetComponent<IActorSpawnSource>();
                if (spawnSource != null)
                {
                    ICollection<ActorBhv> actors = spawnSource.GetActors();
                    foreach (ActorBhv ab in actors)
                    {
                        UpdateActor(ab, out IReadOnlyList<MaterialPropertyBhv> bhvs, weightValue, overrideToRemove);
                        affectedBhvList.AddRange(bhvs);
                    }
                }
                else
                {
                    Debug.LogWarning(m_ActorSpawnSource.name + " does not have an IActorSpawnSource component", gameObject);
                }
            }

            // Fixed targets are handled in full here: overrides, a child-change listener, loading
            // waits and class state listeners.
            foreach(GameObject go in m_FixedTargets)
            {
                if(go == null)
                {
                    continue;
                }
                go.AddOrGetComponent<TransformEventBhv>().onChildrenChangedEvent.AddListener(HandleFixedTargetChanged);
                // The true argument includes inactive children, so targets that are hidden for now
                // still get the overrides.
                List<MaterialPropertyBhv> bhvs = go.GetTopMostComponentsInChildren<MaterialPropertyBhv>(true);
                foreach (MaterialPropertyBhv matBhv in bhvs)
                {
                    Apply(matBhv, overrideToRemove, weightValue);                    
                }
                affectedBhvList.AddRange(bhvs);

                // keepWaiting is read before new interfaces are added, so the coroutine starts
                // only when the waiter goes from idle to waiting; if it was already waiting, the
                // running coroutine covers the new interfaces.
                bool startKeepWaiting = m_WaitForIsLoading.keepWaiting;
                IIsLoading[] isLoading = go.GetComponentsInChildren<IIsLoading>();
                foreach(IIsLoading l in isLoading)
                {
                    if(l.IsLoading)
                    {
                        m_WaitForIsLoading.AddInterface(l);
                    }
                }
                if(startKeepWaiting == false && m_WaitForIsLoading.keepWaiting == true)
                {
                    StartCoroutine(WaitForIsLoading());
                }

                ActorBhv[] actors = go.GetComponentsInChildren<ActorBhv>();

                foreach (ActorBhv ab in actors)
                {
                    // A class state load on any actor under the fixed target marks the component
                    // dirty, and the next LateUpdate applies again.
                    ab.OnClassStateLoaded.AddListener(HandleActorArtChange);
                }                
            }
           
            
            // Rebuilt from the current list after every complete pass; OnValidate uses it as its
            // baseline.
            m_PreviouslyAppliedOverrides.Clear();
            foreach(var propOverride in m_PropertyDataOverrides)
            {
                m_PreviouslyAppliedOverrides.Add(propOverride.PropertyName);
            }
            affectedBhvs = affectedBhvList;
        }

        /// <summary>
        /// Resolves the GUID through QueryGetActorBhv; an unknown actor or an inactive GameObject
        /// yields an empty list and no change.
        /// </summary>
        private void UpdateActor(uint actorGuid, out IReadOnlyList<MaterialPropertyBhv> modifiedMaterialPropertyBhvs, float weightValue, List<string> overridesToRemove = null)
        {
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                modifiedMaterialPropertyBhvs = System.Array.Empty<MaterialPropertyBhv>();
                return;
            }
            QueryGetActorBhv queryResponse = QueryGetActorBhv.Trigger(actorGuid);
            ActorBhv actorBhv = queryResponse.actorBhv;
            if(actorBhv == null)
            {
                modifiedMaterialPropertyBhvs = System.Array.Empty<MaterialPropertyBhv>();
                return;
            }
            UpdateActor(actorBhv, out modifiedMaterialPropertyBhvs, weightValue, overridesToRemove);            
        }

        /// <summary>
        /// Passes back the actor's MaterialPropertyBlocks list itself rather than building a new
        /// one.
        /// </summary>
        private void UpdateActor(ActorBhv actorBhv, out IReadOnlyList<MaterialPropertyBhv> modifiedMaterialPropertyBhvs, float weightValue, List<string> overridesToRemove = null)
        {
            if (!gameObject.activeInHierarchy)
            {
                modifiedMaterialPropertyBhvs = System.Array.Empty<MaterialPropertyBhv>();
                return;
            }
            IReadOnlyList<MaterialPropertyBhv> matBhvs = actorBhv.MaterialPropertyBlocks;
            foreach (MaterialPropertyBhv matBhv in matBhvs)
            {
                Apply(matBhv, overridesToRemove, weightValue);
            }
            modifiedMaterialPropertyBhvs = matBhvs;
        }

        /// <summary>
        /// Calls with three arguments bind to this overload, because C# prefers a candidate that
        /// needs no default arguments; it forwards null so nothing is removed.
        /// </summary>
        private void UpdateActor(ActorBhv actorBhv, out IReadOnlyList<MaterialPropertyBhv> modifiedMaterialPropertyBhvs, float weightValue)
        {
            UpdateActor(actorBhv, out modifiedMaterialPropertyBhvs, weightValue, null);
        }

        private void RemoveActor(ActorBhv actorBhv)
        {
            IReadOnlyList<MaterialPropertyBhv> matBhvs = actorBhv.MaterialPropertyBlocks;
            foreach (MaterialPropertyBhv matBhv in matBhvs)
            {
                Remove(matBhv);
            }
        }

        private void RemoveActor(uint actorGuid)
        {
            QueryGetActorBhv queryResponse = QueryGetActorBhv.Trigger(actorGuid);
            ActorBhv actorBhv = queryResponse.actorBhv;
            if (actorBhv != null)
            {
                RemoveActor(actorBhv);
            }
        }

        /// <summary>
        /// Walks the same three target sources as UpdateRenderers and removes the current overrides
        /// from each.
        /// </summary>
        private void RemoveAll()
        {            
            if(gameObject == null)
            {   //Application is shutting down
                return;
            }
            // Event removal happens only in play mode, matching where OnEnable adds them.
            if (Application.IsPlaying(gameObject))
            {
                RemoveEvents();
            }

            if (m_EnabledByGameMode)
            {
                List<uint> currentActorGuids = QueryCurrentActors.Trigger().m_CurrentActorGuids;
                foreach (uint actorGuid in currentActorGuids)
                {
                    RemoveActor(actorGuid);
                }
            }

            if (m_ActorSpawnSource != null)
            {
                IActorSpawnSource spawnSource = m_ActorSpawnSource.GetComponent<IActorSpawnSource>();
                if (spawnSource != null)
                {
                    ICollection<ActorBhv> actors = spawnSource.GetActors();
                    foreach (ActorBhv ab in actors)
                    {
                        IReadOnlyList<MaterialPropertyBhv> matBhvs = ab.MaterialPropertyBlocks;
                        foreach (MaterialPropertyBhv matBhv in matBhvs)
                        {
                            Remove(matBhv);
                        }
                    }
                }
                else
                {
                    Debug.LogWarning(m_ActorSpawnSource.name + " does not have an IActorSpawnSource component", gameObject);
                }
            }

            foreach (GameObject go in m_FixedTargets)
            {
                if (go == null)
                {
                    continue;
                }
                go.AddOrGetComponent<TransformEventBhv>().onChildrenChangedEvent.RemoveListener(HandleFixedTargetChanged);
                // Removal looks at every MaterialPropertyBhv below the target, inactive ones
                // included.
                MaterialPropertyBhv[] bhvs = go.GetComponentsInChildren<MaterialPropertyBhv>(true);
                foreach (MaterialPropertyBhv matBhv in bhvs)
                {
                    Remove(matBhv);
                }
            }
        }

        /// <summary>
        /// Changes only the weight of overrides this component already added; it adds none.
        /// </summary>
        private void SetPropertyWeights(MaterialPropertyBhv mpb, float weight)
        {
            foreach (MaterialPropertyOverride propOverride in m_PropertyDataOverrides)
            {
                mpb.SetOverrideWeight(propOverride, this, weight);
            }
        }

        private void HandleFixedTargetChanged(Transform transform)
        {
            m_IsDirty = true;
        }

        private void HandleActorArtChange(ActorBhv actorBhv)
        {
            m_IsDirty = true;
        }

        private delegate void SimpleCallback();

        /// <summary>
        /// Each step first waits a frame, so the first weight is sampled at one frame's deltaTime,
        /// not at 0. Example: a 0.5 s curve at 0.2 s frames samples at 0.2, 0.4 and 0.6, and the
        /// loop then sets finalWeight. Null entries are skipped because targets can be destroyed
        /// during the fade.
        /// </summary>
        private IEnumerator BlendInMaterialPropertyBhvs(IReadOnlyList<MaterialPropertyBhv> mpBhvs, AnimationCurve blendCurve, float finalWeight, SimpleCallback callback = null)
        {
            if (gameObject == null)
            {
                yield break;
            }

            float elapsedTime = 0.0f;
            float blendInDuration = blendCurve.GetDuration();
            // Kept in a local so the check after the loop can use Unity's overloaded == to see
            // whether this component was destroyed during the fade.
            ApplyMaterialPropertyOverrideBhv thisBehaviour = this;            

            while (elapsedTime < blendInDuration)
            {
                yield return null;
                elapsedTime += Time.deltaTime;
                float weight = blendCurve.Evaluate(elapsedTime);
                foreach(MaterialPropertyBhv bhv in mpBhvs)
                {
                    if(bhv != null)
                    { 
                        SetPropertyWeights(bhv, weight);
                    }
                }
            }

            foreach (MaterialPropertyBhv bhv in mpBhvs)
            { //Guarantees a final value
                if (bhv != null)
                {
                    SetPropertyWeights(bhv, finalWeight);
                }
            }

            // The callback touches this component's state, so it is skipped once the component is
            // destroyed.
            if(thisBehaviour == null)
            {
                yield break;
            }
            if(callback != null)
            {
                callback();
            }
        }

        /// <summary>
        /// Resumes once every registered interface has stopped loading, clears the waiter for the
        /// next round and applies again at full weight to every target source.
        /// </summary>
        private IEnumerator WaitForIsLoading()
        {
            yield return m_WaitForIsLoading;
            m_WaitForIsLoading.Clear();
            UpdateRenderers(out m_AffectedMaterialPropertyBhvs, 1.0f);
        }

        /// <summary>
        /// Replaces only the first fixed target, so m_FixedTargets must already hold at least one
        /// slot.
        /// </summary>
        public void PhotoboothAddFixedTarget(GameObject go)
        {
            m_FixedTargets[0] = go;
        }
    }
}

/*
 * Keeps a list of instance overrides, plus an optional MaterialPropertySettings, applied to every
 * non-proxy combat actor. The weight is 1 for actors in line and otherwise falls toward 0 as a
 * zoom tween progresses. Actors are gathered one frame after enabling, from QueryCurrentActors in
 * play mode or from the children of the TeamLayout-tagged object in edit mode; in combat, spawn
 * and unspawn events add and remove them. Weights are recomputed when the observed team layout
 * tween or an actor's zoom tween changes, and on zoom-in events. m_PreviouslyAppliedPropertyNames
 * keeps every name applied, so removal also clears names that were later taken out of
 * m_InstanceValues.
 */
namespace Assets.Code.Rendering.MaterialPropertyBlocks
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    using Assets.Code.Combat;
    using Assets.Code.Utils;
    using Assets.Code.UI.Queries;
    using Assets.Code.Management;
    using Assets.Code.Actor;
    using Assets.Code.Actor.Events;
    using Assets.Code.Events;
    using Assets.Code.Combat.Presentation;
    using CombatPreview = Assets.Code.Combat.Presentation.CombatPreview;
    using Assets.Code.CommonLogic;
    using Assets.Code.Animation.Tweens;
    using Assets.Code.Game;
    using Assets.Code.Combat.Queries;

    [ExecuteAlways]
    public class ControlMaterialOverridesForCombatActorsBhv : MonoBehaviour, CombatPreview.ICombatPreviewLoaded, IGameModeEnterComplete, IGameModeExitComplete
    {
        [SerializeField]
        private uint m_Priority = 4;
        /// <summary>
        /// Each entry is added to every MaterialPropertyBhv of every tracked actor at m_Priority.
        /// </summary>
        [SerializeField]
        private List<MaterialPropertyOverride> m_InstanceValues = new List<MaterialPropertyOverride>();
        /// <summary>
        /// Optional; every use goes through ?. so a null value just skips the settings asset.
        /// </summary>
        [SerializeField]
        private MaterialPropertySettings m_Settings = null;

        /// <summary>
        /// Grows as actors are updated and is cleared only by ClearOverrides; Remove strips every
        /// recorded name from an actor.
        /// </summary>
        private HashSet<string> m_PreviouslyAppliedPropertyNames = new HashSet<string>();

        /// <summary>
        /// Add keeps this free of duplicates and proxies.
        /// </summary>
        private List<CombatActorBhv> m_CombatActors = new List<CombatActorBhv>(8);

        /// <summary>
        /// Tween of the TeamLayout object; GetWeight falls back to it when an actor has no zoom
        /// tween of its own.
        /// </summary>
        private TweenBase m_ObservedTween;

        /// <summary>
        /// True while combat mode is active and the global events were added, so they can be
        /// added again when the component is re-enabled.
        /// </summary>
        private bool m_InCombatMode;


        /// <summary>
        /// Global events are used only in play mode; edit mode relies on the TeamLayout scan in
        /// AddCurrentActors.
        /// </summary>
        private void AddEvents()
        {
            if (Application.IsPlaying(this))
            {
                EventManager.AddListener<EventSpawnCombatActor>(Handle_SpawnCombatActor);
                EventManager.AddListener<EventActorZoomIn>(Handle_ActorZoomIn);
            }
        }

        private void RemoveEvents()
        {
            if (Application.IsPlaying(this))
            {
                EventManager.RemoveListener<EventSpawnCombatActor>(Handle_SpawnCombatActor);
                EventManager.RemoveListener<EventActorZoomIn>(Handle_ActorZoomIn);
            }
        }

        /// <summary>
        /// Only one tween is observed; the early return keeps its listener from being added twice.
        /// </summary>
        private void AddObservedTween()
        {
            if(m_ObservedTween != null)
            {
                return;
            }
            GameObject teamLayout = GameObject.FindGameObjectWithTag("TeamLayout");
            if (teamLayout != null)
            {
                //NOTE: I am not ready to tie the external tween to the internal tween, but I want something to influence
                //the the observation of the tween.
                m_ObservedTween = teamLayout.GetComponentInChildren<TweenBase>();
                if(m_ObservedTween != null)
                { 
                    m_ObservedTween.OnChanged.AddListener(Handle_TweenChanged);
                }
            }
        }

        private void RemoveObservedTween()
        {
            if(m_ObservedTween != null)
            {
                m_ObservedTween.OnChanged.RemoveListener(Handle_TweenChanged);
                m_ObservedTween = null;
            }
        }


        private void Handle_SpawnCombatActor(EventSpawnCombatActor evt)
        {
            if (evt.SpawnState == CombatActorBhv.SpawnStates.Spawned)
            {
                QueryGetCombatActorBhv queryResponse = QueryGetCombatActorBhv.Trigger(evt.CombatActorGuid);
                Add(queryResponse.CombatActorBhv);
            }
            else if(evt.SpawnState == CombatActorBhv.SpawnStates.Unspawned)
            {
                // Linear search by GUID. The break is needed because Remove changes
                // m_CombatActors, and continuing the foreach would then throw.
                foreach (CombatActorBhv combatActorBhv in m_CombatActors)
                {
                    if (combatActorBhv.GetActorGuid() == evt.CombatActorGuid)
                    {
                        Remove(combatActorBhv);
                        break;
                    }
                }
            }
        }

        private void Handle_ActorZoomIn(EventActorZoomIn evt)
        {
			// When zooming out while any actor is still zoomed in, nothing changes; weights are
			// reset only when the last actor leaves.
			if(!evt.IsAdd)
			{
				if(QueryAreAnyActorsInZoomIn.Trigger())
				{
					return;
				}
			}


            // Zooming in uses the tween-based weight and follows the actor's zoom tween from then
            // on; zooming out resets to 1 and stops listening.
            ApplyWeight(evt.Actor, evt.IsAdd ? GetWeight(evt.Actor) : 1.0f);
			if(evt.IsAdd)
			{
				evt.Actor.GetZoomTween().OnChanged.AddListener(Handle_TweenChanged);
			}
			else
			{
				evt.Actor.GetZoomTween().OnChanged.RemoveListener(Handle_TweenChanged);
			}
        }
		
        private void Handle_TweenChanged(TweenBase tween)
        {
            // Only actors not in line are recomputed; for in-line actors GetWeight would return 1
            // anyway.
            foreach (CombatActorBhv combatActor in m_CombatActors)
            {
                if (!combatActor.IsInLine)
                {
                    ApplyWeight(combatActor, GetWeight(combatActor));
                }
            }
        }

        private void Handle_ClassStateLoaded(ActorBhv actorBhv)
        {
            // Applies the overrides again to the actor's current MaterialPropertyBlocks after its
            // class state loads.
            UpdateActor(actorBhv.GetComponent<CombatActorBhv>());
        }

        private void AddCurrentActors()
        {
            if (Application.IsPlaying(this))
            {
                //NOTE: At the moment we are using whatever actors have been spawned in the current tweeen state, we may want to instead use all possible actors
                List<uint> actors = QueryCurrentActors.Trigger().m_CurrentActorGuids;
                foreach (uint actorGuid in actors)
                {
                    QueryGetCombatActorBhv queryResponse = QueryGetCombatActorBhv.Trigger(actorGuid);
                    CombatActorBhv combatActor = queryResponse.CombatActorBhv;
                    if (combatActor != null)
                    {
                        Add(combatActor);
                    }
                }
            }
            else
            {
                // In edit mode the actors are found by the TeamLayout tag, including any that
                // spawn events would not report.
                GameObject teamLayout = GameObject.FindGameObjectWithTag("TeamLayout");
                if(teamLayout != null)
                {
                    CombatActorBhv[] actors = teamLayout.GetComponentsInChildren<CombatActorBhv>();
                    foreach(CombatActorBhv combatActor in actors)
                    {
                        Add(combatActor);
                    }
                }
            }
        }

        /// <summary>
        /// Proxies are ignored, and the Contains check keeps Handle_ClassStateLoaded from being
        /// subscribed twice for one actor.
        /// </summary>
        private void Add(CombatActorBhv combatActor)
        {
            if (combatActor.CachedActorBhv.IsProxy)
            {
                return;
            }
            if (m_CombatActors.Contains(combatActor))
            {
                return;
            }
            m_CombatActors.Add(combatActor);
            UpdateActor(combatActor);
            combatActor.CachedActorBhv.OnClassStateLoaded.AddListener(Handle_ClassStateLoaded);            
        }

        private void UpdateActor(CombatActorBhv combatActor)
        {
            float weight = GetWeight(combatActor);
            // Settings and instance overrides share the same priority, owner and weight.
            m_Settings?.AddTarget(combatActor.CachedActorBhv, m_Priority, this, weight);            
            
            IReadOnlyList<MaterialPropertyBhv> materials = combatActor.CachedActorBhv.MaterialPropertyBlocks;
            foreach (MaterialPropertyBhv mpb in materials)
            {
                foreach (MaterialPropertyOverride property in m_InstanceValues)
                {
                    mpb.AddOverride(property, m_Priority, weight, this);
                    m_PreviouslyAppliedPropertyNames.Add(property.PropertyName);
                }
            }
        }

        /// <summary>
        /// Only changes the weights of overrides already added by UpdateActor.
        /// </summary>
        private void ApplyWeight(CombatActorBhv combatActor, float weight)
        {
            if (combatActor.CachedActorBhv.IsProxy)
            {
                return;
            }
            
            m_Settings?.SetWeight(weight, combatActor.CachedActorBhv, this);

            IReadOnlyList<MaterialPropertyBhv> materials = combatActor.CachedActorBhv.MaterialPropertyBlocks;
            foreach (MaterialPropertyBhv mpb in materials)
            {
                foreach (MaterialPropertyOverride property in m_InstanceValues)
                {
                    mpb.SetOverrideWeight(property, this, weight);
                }
            }
        }

        private void ClearOverrides()
        {
            foreach (CombatActorBhv combatActor in m_CombatActors)
            {
                // Passes false because removing from m_CombatActors inside this foreach would
                // throw; the list is cleared after the loop.
                Remove(combatActor, false);
            }
            m_PreviouslyAppliedPropertyNames.Clear();
            m_CombatActors.Clear();
        }

        private void Remove(CombatActorBhv combatActor, bool removeFromList = true)
        {
            if (combatActor == null)
            {   //Tends to happen when the team changes
                return;
            }
            if (combatActor.CachedActorBhv.IsProxy)
            {
                return;
            }
            combatActor.CachedActorBhv.OnClassStateLoaded.RemoveListener(Handle_ClassStateLoaded);            
            if (removeFromList)
            {
                m_CombatActors.Remove(combatActor);
            }
            m_Settings?.RemoveTarget(combatActor.CachedActorBhv, this);

            // Removes every name recorded so far, not only the current m_InstanceValues, so
            // entries deleted from the list are still cleared.
            foreach (string name in m_PreviouslyAppliedPropertyNames)
            {
                IReadOnlyList<MaterialPropertyBhv> materials = combatActor.CachedActorBhv.MaterialPropertyBlocks;
                foreach (MaterialPropertyBhv mpb in materials)
                {
                    mpb.RemoveOverride(name, this);
                }
            }
        }

        /// <summary>
        /// Example: an actor not in line whose tween has Progress 0.25 gets weight 0.75. An in-line
        /// actor, or one with no tween at all, gets 1.
        /// </summary>
        private float GetWeight(CombatActorBhv combatActor)
        {   //We use the tween of the actor itself, otherwise we observe the team layout, we don't start zooming out
            //until that tween is done.
            TweenBase tween = combatActor.GetZoomTween();
            if (tween == null)
            {
                tween = m_ObservedTween;
            }
            float weight = 1.0f;
            if (!combatActor.IsInLine && tween != null)
            {
                weight = 1.0f - tween.Progress;
            }
            return weight;
        }

        private void OnEnable()
        {
            // Nothing happens in the prefab editing scene; OnDisable and OnDestroy skip it the
            // same way.
            if (GameObjectUtils.IsGameObjectInPrefabEditingScene(gameObject))
            {
                return;
            }
            // Adds events again if the component is re-enabled during combat.
            if (m_InCombatMode)
            {
                AddEvents();
            }
            StartCoroutine(WaitAndAddCurrentActors());            
        }

        private IEnumerator WaitAndAddCurrentActors()
        {   //Active actors are not fully spawned yet when OnEnable is called
            yield return new WaitForEndOfFrame();
            AddCurrentActors();
            AddObservedTween();            
        }

        private void OnDisable()
        {
            if (GameObjectUtils.IsGameObjectInPrefabEditingScene(gameObject))
            {
                return;
            }
            // Clears every override on disable; the coroutine in OnEnable collects the actors
            // again.
            RemoveEvents();
            RemoveObservedTween();
            ClearOverrides();
        }

        private void OnDestroy()
        {
            if (GameObjectUtils.IsGameObjectInPrefabEditingScene(gameObject))
            {
                return;
            }
            // After an OnDisable the list is already empty, so this only matters if the component
            // is destroyed without being disabled first.
            ClearOverrides();
        }

        /// <summary>
        /// Drops every override and rebuilds the actor list while the component is enabled.
        /// </summary>
        private void Refresh()
        {                        
            ClearOverrides();
            if (enabled)
            {
                AddCurrentActors();
            }
        }

        public void OnLoadCombatPreview(CombatPresentationBhv combatPresentation)
        {
            AddObservedTween();
            Refresh();
        }

        public void OnGameModeEnterComplete(GameModeType enteringGameMode, bool isLoad)
        {
            // An inactive component returns here without setting m_InCombatMode, so a later
            // OnEnable in that combat adds no events.
            if(!isActiveAndEnabled)
            {
                return;
            }
            if (enteringGameMode == GameModeType.COMBAT)
            {
                AddCurrentActors();
                AddEvents();
                m_InCombatMode = true;
                AddObservedTween();
            }
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.COMBAT)
            {
                // Leaving combat stops events and tween observation but keeps existing overrides
                // until disable, destroy or refresh.
                RemoveEvents();
                m_InCombatMode = false;
                RemoveObservedTween();
            }
        }
    }
}

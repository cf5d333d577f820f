/*
 * Holds the list of container instances attached to one actor and is the only place that list
 * changes. Subclasses supply the definition type and fill in the abstract hooks. Every add or
 * removal path runs the matching hook (OnAddedInstance or OnRemovedInstance) and then
 * OnChangeNumberOfInstances, which tells the actor its containers changed. UpdateDuration counts
 * instance durations down and then removes whatever reports it should go. SaveToJson and
 * LoadFromJson write and read the instances as a JSON array keyed by the concrete class name. Init
 * must run before anything that reaches the actor, and Destroy detaches the actor and the buff
 * container and empties the list.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Buff;
using Assets.Code.Duration;
using Assets.Code.Game;
using Assets.Code.Skill;
using UnityEngine;
using Assets.Code.Utils;
using Newtonsoft.Json.Linq;
using Assets.Code.Utils.Serialization;
using System.Linq;
using Assets.Code.Token;
using Assets.Code.Source;

namespace Assets.Code.Actor.ActorContainer
{
    /// <summary>
    /// Base class for a typed list of container instances. Entries are kept behind the
    /// IActorContainerInstance interface, but many methods hard-cast them to
    /// ActorContainerInstanceType, so every stored entry is expected to be of that type.
    /// </summary>
    public abstract class ActorContainer<ActorContainerInstanceType, ActorContainerDefinitionType> : IActorContainer, IReadOnlyActorContainer<ActorContainerInstanceType>
        where ActorContainerInstanceType : ActorContainerInstance<ActorContainerDefinitionType>, IActorContainerInstance, IJsonSerializable
        where ActorContainerDefinitionType : ActorContainerDefinition<ActorContainerDefinitionType>
    {
        #region Properties

        [DontSerializeToJson]
        public ActorInstance ActorInstance { get { return m_Actor; } }

        [DontSerializeToJson]
        public BuffContainer BuffContainer { get { return m_BuffContainer; } }

        /// <summary>
        /// Gives the owning actor's guid, or 0 while no actor is attached (before Init or after
        /// Destroy).
        /// </summary>
        [DontSerializeToJson]
        public uint m_ActorGuid
        {
            get
            {
                uint actorGuid = 0;
                if(m_Actor != null)
                {
                    actorGuid = m_Actor.m_ActorGuid;    
                }

                return actorGuid;
            }
        }

        [DontSerializeToJson]
        public IReadOnlyList<TokenIgnoreDefinition> PersistentTokenIgnores { get { return m_PersistentTokenIgnores; } }

        #endregion

        #region Member Fields

        [DontSerializeToJson]
        private ActorInstance m_Actor;

        [DontSerializeToJson]
        private BuffContainer m_BuffContainer;

        /// <summary>
        /// This list is the only field here without DontSerializeToJson. SaveToJson and
        /// LoadFromJson read and write its contents by hand.
        /// </summary>
        private List<IActorContainerInstance> m_ActorContainerInstances = new List<IActorContainerInstance>();

        /// <summary>
        /// Token ignores that subclasses add and remove through the protected helpers at the end of
        /// the class. The public property exposes this list read-only.
        /// </summary>
        [DontSerializeToJson]
        private List<TokenIgnoreDefinition> m_PersistentTokenIgnores = new List<TokenIgnoreDefinition>();

        #endregion

        #region Unimplemented

        /// <summary>
        /// Subclass hooks. The add, remove, duration and load paths below call them at fixed
        /// points, so an override runs inside those operations and sees the list as it is at that
        /// moment.
        /// </summary>
        protected abstract void InitInternal();
        protected abstract void DestroyInternal();
        protected abstract void OnChangeNumberOfInstancesInternal();
        protected abstract void OnBeforeDecrementDurations();
        /// <summary>
        /// Runs once for each instance, right after that instance's duration has been decremented.
        /// </summary>
        protected abstract void OnDecrementDuration(ActorContainerInstanceType combatContainerInstance);
        protected abstract void OnAfterDecrementDurations();
        protected abstract void OnAddedInstance(ActorContainerInstanceType conbatContainerInstance, bool sendEvent);
        /// <summary>
        /// Runs for each removed instance, carrying the source of the removal through. Some removal
        /// paths call it before taking the instance out of the list and others call it after.
        /// </summary>
        protected abstract void OnRemovedInstance(ActorContainerInstanceType combatContainerInstance, SourceType sourceType, string sourceId, uint sourceActorGuid, bool sendEvent);
        protected abstract bool GetIsCombatSpecificInternal();
        /// <summary>
        /// Lets a subclass turn off an instance's skill blocking. GetIsBlocked consults it for each
        /// definition that has a SkillBlockDefinition.
        /// </summary>
        protected abstract bool GetIsBlockingValid(ActorContainerDefinitionType actorContainerDefinition);
        protected abstract void OnLoadFromJson();

        #endregion

        /// <summary>
        /// Stores the actor and buff container first, so InitInternal can already use them.
        /// </summary>
        public void Init(ActorInstance actor, BuffContainer buffContainer)
        {
            m_Actor = actor;
            m_BuffContainer = buffContainer;

            InitInternal();
        }

        /// <summary>
        /// Nulls the references and clears the list before DestroyInternal runs, so the hook sees
        /// an empty container with no actor. No removal hooks fire for the cleared instances.
        /// </summary>
        public void Destroy()
        {
            m_Actor = null;
            m_BuffContainer = null;
            m_ActorContainerInstances.Clear();

            DestroyInternal();
        }

        /// <summary>
        /// A null predicate makes every current instance a candidate for removal.
        /// </summary>
        public bool RemoveAllInstances(SourceType sourceType, string sourceId, uint sourceActorGuid, bool sendEvent = true)
        {
            return RemoveAllInstances((Predicate<IActorContainerInstance>)null, sourceType, sourceId, sourceActorGuid, sendEvent);
        }

        /// <summary>
        /// Removes every instance except the protected ones. With keepLockedTeamPosition true,
        /// instances locked to a team position survive. Any instance whose definition has one of
        /// keepTags also survives. For example, with keepTags ["boss"] and keepLockedTeamPosition
        /// false, a locked instance without "boss" is removed and an unlocked one with "boss"
        /// stays.
        /// </summary>
        public bool RemoveAllInstances(IReadOnlyList<string> keepTags, bool keepLockedTeamPosition, SourceType sourceType, string sourceId, uint sourceActorGuid, bool sendEvent = true)
        {
            return RemoveAllInstances((IActorContainerInstance actorContainerInstance) =>
            {
                var shouldRemove = true;
                if(actorContainerInstance.IsLockedTeamPosition)
                {
                    shouldRemove = !keepLockedTeamPosition;
                }

                // A null keepTags list skips the tag check, leaving only the locked-position rule.
                if(keepTags != null)
                {
                    shouldRemove = shouldRemove && !actorContainerInstance.ActorContainerDefinition.Tags.ContainsAny(keepTags);
                }

                return shouldRemove;
            }, sourceType, sourceId, sourceActorGuid, sendEvent);
        }

        /// <summary>
        /// Counts down every instance whose definition uses the given duration type, then removes
        /// the instances that report they should go. The removal is recorded with source DURATION
        /// and no source id or guid.
        /// </summary>
        public void UpdateDuration(DurationType buffDurationType)
        {
            // Becomes true once any instance matches the duration type, whether or not that
            // instance was decremented. It gates both the before hook and the after hook.
            var didDecrement = false;
            // The count is read once up front. The hooks called inside the loop run against the
            // list as it stood when the pass started.
            var numberOfInstances = m_ActorContainerInstances.Count;
            // Definitions already decremented in this pass. Used to limit single-remove
            // definitions.
            var updatedDefinitions = new HashSet<ActorContainerDefinitionType>();
            for (var i = 0; i < numberOfInstances; i++)
            {
                var instance = m_ActorContainerInstances[i] as ActorContainerInstanceType;
                if (instance != null && instance.Definition.DurationType == buffDurationType)
                {
                    var shouldDecrement = true;
                    // For a single-remove definition, an instance on its last point is skipped
                    // when another instance of the same definition was already decremented this
                    // pass. For example, two instances of one definition, both at 1: the first is
                    // decremented and recorded, the second is left at 1, so only one expires per
                    // update.
                    if(instance.Definition.DurationIsSingleRemove && instance.GetDurationAmount() == 1)
                    {
                        shouldDecrement = !updatedDefinitions.Contains(instance.Definition);
                    }

                    if(shouldDecrement)
                    {
                        // The before hook fires just ahead of the first decrement, and only while
                        // no earlier instance has matched.
                        if (!didDecrement)
                        {
                            OnBeforeDecrementDurations();
                        }

                        instance.DecrementDuration();
                        OnDecrementDuration(instance);
                        updatedDefinitions.Add(instance.Definition);
                    }

                    didDecrement = true;
                }
            }

            // Removal runs after every decrement, so an instance that just reached its end is
            // removed in the same update. The predicate asks each instance itself, given the
            // owning actor.
            RemoveAllInstances((IActorContainerInstance combatContainerInstance) =>
            {
                return combatContainerInstance.GetShouldRemove(this.ActorInstance);
            }, SourceType.DURATION, null, 0, true);
            
            // Runs even when the removal pass removed nothing, as long as some instance matched
            // the duration type.
            if (didDecrement)
            {
                OnAfterDecrementDurations();
            }
        }

        public int GetNumberOfInstances()
        {
            return m_ActorContainerInstances.Count;
        }

        /// <summary>
        /// Untyped form of GetDefinitionAtIndex for interface callers. It returns null past the end
        /// of the list.
        /// </summary>
        public IActorContainerDefinition GetActorContainerDefinitionAtIndex(int index)
        {
            return GetDefinitionAtIndex(index);
        }

        public bool GetIsCombatSpecific()
        {
            return GetIsCombatSpecificInternal();
        }

        public Type GetActorContainerDefinitionType()
        {
            return typeof(ActorContainerDefinitionType);
        }

        /// <summary>
        /// Writes the instances as one JSON array under the concrete class name. A container of a
        /// different subclass writes under its own key, so several containers can share one
        /// JObject. Adding a key that already exists in data makes JObject throw.
        /// </summary>
        public void SaveToJson(JObject data)
        {
            var actorContainerInstancesJArray = new JArray();
            foreach(var actorContainerInstance in m_ActorContainerInstances)
            {
                actorContainerInstancesJArray.Add(actorContainerInstance.ToJson());
            }

            data.Add(GetType().Name, actorContainerInstancesJArray);
        }

        /// <summary>
        /// Replaces the current instances with those stored under the class name. The data is
        /// expected to hold an array under that key.
        /// </summary>
        public void LoadFromJson(JObject data)
        {
            m_ActorContainerInstances.Clear();
            var actorContainerInstancesJsonArray = data.GetValue(GetType().Name) as JArray;
            foreach(var actorContainerInstanceJson in actorContainerInstancesJsonArray)
            {
                var actorContainerInstance = JsonSerializationUtils.FromJson<ActorContainerInstanceType>((JObject)actorContainerInstanceJson);
                // Entries that fail to deserialize, or whose definition does not resolve, are
                // dropped without notice. PostCreate runs only on the entries that are kept.
                if(actorContainerInstance != null && actorContainerInstance.Definition != null)
                {
                    actorContainerInstance.PostCreate();
                    m_ActorContainerInstances.Add(actorContainerInstance);
                }
            }

            // The actor is not notified here and OnAddedInstance is not called for loaded
            // instances. Only the count hook and OnLoadFromJson run.
            OnChangeNumberOfInstances(false);
            OnLoadFromJson();
        }

        /// <summary>
        /// The instance must be of ActorContainerInstanceType. Otherwise the cast yields null, and
        /// the typed overload fails when it reads the definition.
        /// </summary>
        public void Add(IActorContainerInstance actorContainerInstance, bool isLockedTeamPosition, bool sendEvent = true)
        {
            Add(actorContainerInstance as ActorContainerInstanceType, isLockedTeamPosition, sendEvent);
        }

        public void Add(ActorContainerInstanceType actorContainerInstance, bool isLockedTeamPosition, bool sendEvent = true)
        {
            // When the actor reports this definition as blocked, the instance is not added and
            // nothing is signalled to the caller.
            if(!this.ActorInstance.GetIsSkillAttributeContainerBlocked(actorContainerInstance.Definition))
            {
                if(isLockedTeamPosition)
                {
                    // A locked instance records the actor's team position at the moment it is
                    // added. The keepLockedTeamPosition option of RemoveAllInstances reads that
                    // lock later.
                    actorContainerInstance.SetLockedTeamPosition(m_Actor.TeamPosition);
                }

                // The instance is stored before OnAddedInstance runs, so the hook sees it in the
                // list.
                m_ActorContainerInstances.Add(actorContainerInstance);
                OnAddedInstance(actorContainerInstance, sendEvent);
                OnChangeNumberOfInstances(true);
            }
        }

        /// <summary>
        /// OnRemovedInstance runs even when the instance was not in the list. Only the count change
        /// and the actor notification depend on an actual removal.
        /// </summary>
        public void Remove(ActorContainerInstanceType instanceToRemove, SourceType sourceType, string sourceId, uint sourceActorGuid, bool sendEvent = true)
        {
            var didRemove = m_ActorContainerInstances.Remove(instanceToRemove);
            OnRemovedInstance(instanceToRemove, sourceType, sourceId, sourceActorGuid, sendEvent);
            
            if (didRemove)
            {
                OnChangeNumberOfInstances(true);
            }
        }

        /// <summary>
        /// Removes the instances one at a time, so the count hook and the actor notification fire
        /// once per instance that was present.
        /// </summary>
        public void Remove(IReadOnlyList<ActorContainerInstanceType> instancesToRemove, SourceType sourceType, string sourceId, uint sourceActorGuid, bool sendEvent = true)
        {
            foreach (var instance in instancesToRemove)
            {
                Remove(instance, sourceType, sourceId, sourceActorGuid, sendEvent);
            }
        }

        /// <summary>
        /// Removes up to numberOfInstancesToRemove instances that pass removePredicate. With
        /// isSourceOnly set, an instance must also pass its own source check against
        /// sourceActorGuid.
        /// </summary>
        public bool RemoveInstances(Predicate<ActorContainerInstanceType> removePredicate, int numberOfInstancesToRemove, bool isRandom, bool isSourceOnly, SourceType sourceType, string sourceId, uint sourceActorGuid, bool sendEvent = true)
        {
            return RemoveAllInstances((IActorContainerInstance actorContainerInstance) =>
            {
                var shouldRemove = true;
                shouldRemove = shouldRemove && actorContainerInstance.GetIsSourceOnly(isSourceOnly, sourceActorGuid);

                var instance = actorContainerInstance as ActorContainerInstanceType;
                // Each instance is handed to the caller's predicate as ActorContainerInstanceType.
                return shouldRemove & removePredicate(instance);
            }, numberOfInstancesToRemove, isRandom, sourceType, sourceId, sourceActorGuid, sendEvent);
        }

        /// <summary>
        /// Builds the candidate list, either a copy of all instances or FindAll's new list. Either
        /// way it is separate from the stored list, so the removal loop does not change the list it
        /// walks.
        /// </summary>
        public bool RemoveAllInstances(Predicate<IActorContainerInstance> removePredicate, int numberOfInstancesToRemove, bool isRandom, SourceType sourceType, string sourceId, uint sourceActorGuid, bool sendEvent = true)
        {
            List<IActorContainerInstance> potentialInstancesToRemove = null;
            if (removePredicate == null)
            {
                potentialInstancesToRemove = new List<IActorContainerInstance>(m_ActorContainerInstances);
            }
            else
            {
                potentialInstancesToRemove = m_ActorContainerInstances.FindAll(removePredicate);
            }
            
            return RemoveInstancesInternal(potentialInstancesToRemove, numberOfInstancesToRemove, isRandom, sourceType, sourceId, sourceActorGuid, sendEvent);
        }

        public bool RemoveAllInstances(Predicate<ActorContainerInstanceType> removePredicate, SourceType sourceType, string sourceId, uint sourceActorGuid, bool sendEvent = true)
        {
            return RemoveAllInstances((IActorContainerInstance actorContainerInstance) =>
            {
                var instance = actorContainerInstance as ActorContainerInstanceType;
                return removePredicate(instance);
            }, sourceType, sourceId, sourceActorGuid, sendEvent);
        }

        /// <summary>
        /// Removes every candidate. The count passed on is the candidate count, and the order is
        /// left unshuffled.
        /// </summary>
        public bool RemoveAllInstances(Predicate<IActorContainerInstance> removePredicate, SourceType sourceType, string sourceId, uint sourceActorGuid, bool sendEvent = true)
        {
            List<IActorContainerInstance> potentialInstancesToRemove = null;
            if(removePredicate == null)
            {
                potentialInstancesToRemove = new List<IActorContainerInstance>(m_ActorContainerInstances);
            }
            else
            {
                potentialInstancesToRemove = m_ActorContainerInstances.FindAll(removePredicate);
            }
            

            return RemoveAllInstancesInternal(potentialInstancesToRemove, sourceType, sourceId, sourceActorGuid, sendEvent);
        }


        /// <summary>
        /// Passes the full candidate count so that no candidate is skipped.
        /// </summary>
        private bool RemoveAllInstancesInternal(IReadOnlyList<IActorContainerInstance> instancesToRemove, SourceType sourceType, string sourceId, uint sourceActorGuid, bool sendEvent)
        {
            return RemoveInstancesInternal(instancesToRemove, instancesToRemove.Count, false, sourceType, sourceId, sourceActorGuid, sendEvent);
        }


        /// <summary>
        /// Removes the first numberOfInstancesToRemove candidates, after shuffling them when
        /// isRandom is set. Counts above the number of candidates are clamped by the index check.
        /// For example, 5 candidates with a count of 2 removes the first two after the shuffle, and
        /// a count of 0 removes nothing.
        /// </summary>
        private bool RemoveInstancesInternal(IReadOnlyList<IActorContainerInstance> potentialInstancesToRemove, int numberOfInstancesToRemove, bool isRandom, SourceType sourceType, string sourceId, uint sourceActorGuid, bool sendEvent)
        {
            var didRemove = false;
            var initialNumberOfInstances = m_ActorContainerInstances.Count;

            if(isRandom)
            {
                // The shuffle works on a copy, so the caller's candidate list keeps its order. The
                // shuffle draws on the ACTOR_CONTAINER random identifier.
                var potentialInstancesList = new List<IActorContainerInstance>(potentialInstancesToRemove);
                ListUtils.Randomize(potentialInstancesList, RandomIdentifier.ACTOR_CONTAINER);
                potentialInstancesToRemove = potentialInstancesList.AsReadOnly();
            }

            for (var i = 0; i < numberOfInstancesToRemove; i++)
            {
                if(i < potentialInstancesToRemove.Count)
                {
                    var instance = potentialInstancesToRemove[i] as ActorContainerInstanceType;
                    m_ActorContainerInstances.Remove(instance);
                    OnRemovedInstance(instance, sourceType, sourceId, sourceActorGuid, sendEvent);
                }
            }

            // The count hook and the actor notification fire at most once per call, and only when
            // the stored list actually got shorter. The return value reports that same change.
            if(initialNumberOfInstances != m_ActorContainerInstances.Count)
            {
                OnChangeNumberOfInstances(true);
                didRemove = true;
            }
            
            return didRemove;
        }

        /// <summary>
        /// Only the upper bound is checked here. An index at or past the end returns null.
        /// </summary>
        public ActorContainerInstanceType GetInstanceAtIndex(int index)
        {
            ActorContainerInstanceType instance = default(ActorContainerInstanceType);
            if (index < m_ActorContainerInstances.Count)
            {
                instance = m_ActorContainerInstances[index] as ActorContainerInstanceType;
            }
            return instance;
        }

        /// <summary>
        /// Like GetInstanceAtIndex, but returns the instance's definition, cast to the container's
        /// definition type.
        /// </summary>
        public ActorContainerDefinitionType GetDefinitionAtIndex(int index)
        {
            ActorContainerDefinitionType definition = default(ActorContainerDefinitionType);
            if (index < m_ActorContainerInstances.Count)
            {
                definition = m_ActorContainerInstances[index].ActorContainerDefinition as ActorContainerDefinitionType;
            }
            return definition;
        }

        /// <summary>
        /// Used to change an element without adding a new item.  Useful for changing numbers.
        /// </summary>
        public void OnChangeNumberOfInstances(bool notifyActorOfContainerChange)
        {
            OnChangeNumberOfInstancesInternal();

            if(notifyActorOfContainerChange)
            {
                m_Actor.OnActorContainerChange();
            }
        }

        /// <summary>
        /// Builds a new list on each call, so callers may keep or change it without affecting the
        /// container.
        /// </summary>
        public IReadOnlyList<ActorContainerInstanceType> GetInstances()
        {
            var instances = new List<ActorContainerInstanceType>();
            foreach(var element in GetActorContainerInstances())
            {
                instances.Add(element as ActorContainerInstanceType);
            }

            return instances;
        }

        /// <summary>
        /// The filter receives each entry cast to the typed instance. Entries of any other type
        /// arrive as null.
        /// </summary>
        public IReadOnlyList<ActorContainerInstanceType> GetInstances(Predicate<ActorContainerInstanceType> instanceFilterPredicate)
        {
            var instances = new List<ActorContainerInstanceType>();
            foreach (var element in GetActorContainerInstances((IActorContainerInstance actorContainerInstance) =>
            {
                var instance = actorContainerInstance as ActorContainerInstanceType;
                return instanceFilterPredicate(instance);
            }))
            {
                instances.Add(element as ActorContainerInstanceType);
            }

            return instances;
        }

        /// <summary>
        /// This will return a list of instances that are actually visible in the actor container.  Use this in the UI.
        /// </summary>
        public IReadOnlyList<ActorContainerInstanceType> GetVisibleInstances()
        {
            return GetInstances((ActorContainerInstanceType instance) =>
            {
                return !instance.IsHidden;
            });
        }

        /// <summary>
        /// An instance qualifies when its definition has any of the given tags and it passes the
        /// source check.
        /// </summary>
        public IReadOnlyList<ActorContainerInstanceType> GetInstancesWithTags(IReadOnlyList<string> tags, bool isSourceOnly, uint sourceOnlyActorGuid)
        {
            return GetInstances((ActorContainerInstanceType instance) =>
            {
                return instance.ActorContainerDefinition.Tags.ContainsAny(tags) && instance.GetIsSourceOnly(isSourceOnly, sourceOnlyActorGuid);
            });
        }

        public IReadOnlyList<ActorContainerInstanceType> GetInstancesWithTag(string tag, bool isSourceOnly, uint sourceOnlyActorGuid)
        {
            return GetInstances((ActorContainerInstanceType instance) =>
            {
                return instance.ActorContainerDefinition.Tags.Contains(tag) && instance.GetIsSourceOnly(isSourceOnly, sourceOnlyActorGuid);
            });
        }

        /// <summary>
        /// Returns the stored list itself, not a copy. Holding it shows later adds and removals,
        /// and enumerating it while the container changes can fail.
        /// </summary>
        public IReadOnlyList<IActorContainerInstance> GetActorContainerInstances()
        {
            return m_ActorContainerInstances;
        }

        /// <summary>
        /// Unlike the overload without a filter, this one returns a snapshot.
        /// </summary>
        public IReadOnlyList<IActorContainerInstance> GetActorContainerInstances(Predicate<IActorContainerInstance> filterPredicate)
        {
            return m_ActorContainerInstances.Where(actorContainerInstance => filterPredicate(actorContainerInstance)).ToList();
        }

        /// <summary>
        /// One id per instance in list order, duplicates included. For example, instances A, A, B
        /// give [A, A, B].
        /// </summary>
        public IReadOnlyList<string> GetIds()
        {
            var ids = new List<string>();
            for (var i = 0; i < GetNumberOfInstances(); ++i)
            {
                ids.Add(GetInstanceAtIndex(i).ActorContainerDefinition.Id);
            }
            return ids;
        }

        /// <summary>
        /// Same ids as GetIds with duplicates dropped, so A, A, B gives A and B.
        /// </summary>
        public IReadOnlyList<string> GetDistinctIds()
        {
            var ids = new List<string>();
            for (var i = 0; i < GetNumberOfInstances(); ++i)
            {
                ids.Add(GetInstanceAtIndex(i).ActorContainerDefinition.Id);
            }
            return ids.Distinct().ToList();
        }

        public bool GetHasInstanceWithId(string instanceId, bool isSourceonly, uint sourceOnlyActorGuid)
        {
            return GetFirstInstanceWithId(instanceId, isSourceonly, sourceOnlyActorGuid) != null;
        }

        /// <summary>
        /// Every id must match an instance that passes the source check. An empty id list gives
        /// true.
        /// </summary>
        public bool GetHasInstancesWithAllIds(List<string> instanceIds, bool isSourceOnly, uint sourceOnlyActorGuid)
        {
            var hasAllIds = true;
            foreach(var id in instanceIds)
            {
                hasAllIds = hasAllIds && GetHasInstanceWithId(id, isSourceOnly, sourceOnlyActorGuid);
            }

            return hasAllIds;
        }

        /// <summary>
        /// Removes at most one instance whose definition id matches. With isRandom set, the one
        /// removed is picked at random among the matches. Otherwise it is the first in list order.
        /// </summary>
        public bool RemoveInstanceWithId(string elementId, bool isRandom, bool isSourceOnly, SourceType sourceType, string sourceId, uint sourceActorGuid, bool sendEvent = true)
        {
            return RemoveInstances((actorContainerInstance) =>
            {
                return actorContainerInstance.Definition.m_Id == elementId;

            }, 1, isRandom, isSourceOnly, sourceType, sourceId, sourceActorGuid, sendEvent);
        }

        /// <summary>
        /// Remove all instances that have the passed in container element reference.
        /// </summary>
        public bool RemoveAllInstancesWithId(string elementId, bool isSourceOnly, SourceType sourceType, string sourceId, uint sourceActorGuid, bool sendEvent = true)
        {
            // GetHasSourceOnlyId applies both the id match and the source check. The result is a
            // separate list, so removing from the stored list inside the loop is allowed.
            var elementsToRemove = m_ActorContainerInstances.FindAll((combatContainerElement) =>
            {
                return combatContainerElement.GetHasSourceOnlyId(elementId, isSourceOnly, sourceActorGuid);
            });

            foreach (var combatContainerElement in elementsToRemove)
            {
                // Here the hook runs while the instance is still in the list, and it is taken out
                // afterwards.
                OnRemovedInstance(combatContainerElement as ActorContainerInstanceType, sourceType, sourceId, sourceActorGuid, sendEvent);
                m_ActorContainerInstances.Remove(combatContainerElement);
            }

            if (elementsToRemove.Count > 0)
            {
                OnChangeNumberOfInstances(true);
            }

            return elementsToRemove.Count > 0;
        }

        /// <summary>
        /// Tallies how many instances share each definition id, through the Increment helper. For
        /// example, A, A, B gives A: 2 and B: 1.
        /// </summary>
        public IReadOnlyDictionary<string, int> GetIdAmountDictionary()
        {
            var elementAmounts = new Dictionary<string, int>();
            foreach (var actorContainerInstance in m_ActorContainerInstances)
            {
                var instance = (ActorContainerInstanceType)actorContainerInstance;
                elementAmounts.Increment(instance.Definition.m_Id, 1);
            }

            return elementAmounts;
        }

        /// <summary>
        /// Returns the first match in list order, or null. With the defaults, instances from any
        /// source count.
        /// </summary>
        public ActorContainerInstanceType GetFirstInstanceWithId(string elementId, bool isSourceOnly = false, uint sourceOnlyActorGuid = 0)
        {
            ActorContainerInstanceType foundInstance = default(ActorContainerInstanceType);
            foreach (var actorContainerInstance in m_ActorContainerInstances)
            {
                var combatContainerInstance = (ActorContainerInstanceType)actorContainerInstance;
                if (combatContainerInstance.GetHasSourceOnlyId(elementId, isSourceOnly, sourceOnlyActorGuid))
                {
                    foundInstance = combatContainerInstance;
                    break;
                }
            }
            return foundInstance;
        }

        /// <summary>
        /// Returns null instead of throwing when the index is at or past the end.
        /// </summary>
        public string GetInstanceIdAtIndex(int index)
        {
            string id = null;
            if (index < m_ActorContainerInstances.Count)
            {
                id = m_ActorContainerInstances[index].ActorContainerDefinition.Id;
            }
            return id;
        }

        public int GetNumberOfInstancesWithId(string id)
        {
            int numberOfInstancesFound = 0;
            foreach (var actorContainerInstance in m_ActorContainerInstances)
            {
                var instance = (ActorContainerInstanceType)actorContainerInstance;
                if (id == instance.Definition.m_Id)
                {
                    numberOfInstancesFound++;
                }
            }

            return numberOfInstancesFound;
        }

        #region Tag Methods
        /// <summary>
        /// Returns the first container element found with instance tag passed in.
        /// </summary>
        public ActorContainerInstanceType GetFirstInstanceWithTag(string instanceTag, bool isSourceOnly, uint sourceActorGuid)
        {
            ActorContainerInstanceType foundInstance = default(ActorContainerInstanceType);
            foreach (var actorContainerInstance in m_ActorContainerInstances)
            {
                var combatContainerInstance = (ActorContainerInstanceType)actorContainerInstance;
                if (combatContainerInstance.GetHasSourceOnlyTag(instanceTag, isSourceOnly, sourceActorGuid))
                {
                    foundInstance = combatContainerInstance;
                    break;
                }
            }
            return foundInstance;
        }

        public bool GetHasInstanceWithTag(string instanceTag, bool isSourceOnly, uint sourceACtorGuid)
        {
            return GetFirstInstanceWithTag(instanceTag, isSourceOnly, sourceACtorGuid) != null;
        }

        /// <summary>
        /// Removes all container element instances with the tag passed in.
        /// </summary>
        public void RemoveAllInstancesWithTag(string tag, bool isSourceOnly, SourceType sourceType, string sourceId, uint sourceActorGuid, bool sendEvent = true)
        {
            var elementsToRemove = m_ActorContainerInstances.FindAll((combatContainerElement) =>
            {
                return combatContainerElement.GetHasSourceOnlyTag(tag, isSourceOnly, sourceActorGuid);
            });

            foreach (var combatContainerElement in elementsToRemove)
            {
                OnRemovedInstance(combatContainerElement as ActorContainerInstanceType, sourceType, sourceId, sourceActorGuid, sendEvent);
                m_ActorContainerInstances.Remove(combatContainerElement);
            }

            if (elementsToRemove.Count > 0)
            {
                OnChangeNumberOfInstances(true);
            }
        }

        /// <summary>
        /// Removes a container element instance with the tag passed in.
        /// </summary>
        public bool RemoveInstanceWithTag(string instanceTag, bool isRandom, bool isSourceOnly, SourceType sourceType, string sourceId, uint sourceActorGuid, bool sendEvent = true)
        {
            return RemoveInstances((actorContainerInstance) =>
            {
                return actorContainerInstance.Definition.Tags.Contains(instanceTag);
            }, 1, isRandom, isSourceOnly, sourceType, sourceId, sourceActorGuid, sendEvent);
        }

        /// <summary>
        /// Removes instances with the tag in list order, with no source check. The ToList snapshot
        /// keeps the loop valid while entries are removed.
        /// </summary>
        public bool RemoveInstancesWithTag(string instanceTag, int numberOfInstancesToRemove, SourceType sourceType, string sourceId, uint sourceActorGuid, bool sendEvent = true)
        {
            var didRemove = false;
            var instancesWithTag = GetActorContainerInstancesWithTag(instanceTag).ToList();

            if(instancesWithTag.Count() > 0)
            {
                didRemove = true;
                foreach (var actorContainerInstance in instancesWithTag)
                {
                    var instance = (ActorContainerInstanceType)actorContainerInstance;

                    m_ActorContainerInstances.Remove(instance);
                    OnRemovedInstance(instance, sourceType, sourceId, sourceActorGuid, sendEvent);

                    // The loop stops once the count reaches zero. A count of zero or less never
                    // hits that exact value, so every tagged instance is removed. For example, 3
                    // tagged instances with a count of 2 removes the first two.
                    numberOfInstancesToRemove--;
                    if (numberOfInstancesToRemove == 0)
                    {
                        break;
                    }
                }

                // Reached whenever some instance had the tag. The return value is true in that
                // case too.
                OnChangeNumberOfInstances(true);
            }
            
            return didRemove;
        }

        public int GetNumberOfInstancesWithTag(string tag)
        {
            var numberOfInstancesWithTag = 0;
            foreach (var actorContainerInstance in m_ActorContainerInstances)
            {
                var combatContainerInstance = (ActorContainerInstanceType)actorContainerInstance;
                if (combatContainerInstance.ActorContainerDefinition.Tags.Contains(tag))
                {
                    numberOfInstancesWithTag++;
                }
            }

            return numberOfInstancesWithTag;
        }

        /// <summary>
        /// Lazy query over the stored list. It is evaluated when enumerated, so callers that change
        /// the list should copy the result first, as RemoveInstancesWithTag does.
        /// </summary>
        public IEnumerable<IActorContainerInstance> GetActorContainerInstancesWithTag(string tag)
        {
            return m_ActorContainerInstances.Where(combatContainerInstance => combatContainerInstance.ActorContainerDefinition.Tags.Contains(tag));
        }

        public bool GetHasInstancesWithTags(IReadOnlyList<string> tags, bool isSourceOnly, uint sourceOnlyActorGuid)
        {
            return GetInstancesWithTags(tags, isSourceOnly, sourceOnlyActorGuid).Count() > 0;
        }
        
        #endregion

        /// <summary>
        /// Some behaviors and decorators have the ability to block containers from executing behaviors.  This will tell you if a definition
        /// is currently being blocked by those containers.
        /// </summary>
        /// <param name="isBlockedPredicate"></param>
        public bool GetIsBlocked(Predicate<SkillBlockDefinition> isBlockedPredicate)
        {
            var isBlocked = false;
            for(var i = 0; i < GetNumberOfInstances(); ++i)
            {
                var definition = GetDefinitionAtIndex(i);
                if(definition != null)
                {
                    var skillBlockDefinition = definition.SkillBlockDefinition;
                    if(skillBlockDefinition != null && GetIsBlockingValid(definition) && isBlockedPredicate(skillBlockDefinition))
                    {
                        isBlocked = true;
                        break;
                    }
                }
            }

            return isBlocked;
        }

        /// <summary>
        /// An empty input leaves the list untouched. Duplicates are appended, not merged.
        /// </summary>
        protected void AddPersistentTokenIgnores(IReadOnlyList<TokenIgnoreDefinition> persistentTokenIgnoreDefinitions)
        {
            if(persistentTokenIgnoreDefinitions.Count > 0)
            {
                m_PersistentTokenIgnores.AddRange(persistentTokenIgnoreDefinitions);
            }
        }

        /// <summary>
        /// Removes the given definitions from the list through the RemoveMultiple helper. An empty
        /// input is skipped.
        /// </summary>
        protected void RemovePersistentTokenIgnores(IReadOnlyList<TokenIgnoreDefinition> persistentTokenIgnoreDefinitions)
        {
            if (persistentTokenIgnoreDefinitions.Count > 0)
            {
                m_PersistentTokenIgnores.RemoveMultiple(persistentTokenIgnoreDefinitions);
            }
        }

        /// <summary>
        /// Empties the list without regard to which instances contributed its entries.
        /// </summary>
        protected void ClearPersistentTokenIgnores()
        {
            m_PersistentTokenIgnores.Clear();
        }
    }
}

/*
 * Keeps the act-outs queued for one queue type, along with the cooldowns that gate them.
 * QueueActOut adds elements. The next SelectNextActOut processes the batch once, rolling chance
 * and priority, sorting, and filtering duplicates and source limits. It then pops elements from
 * the front until one can apply and is not cooling down. A selection adds select and delay
 * cooldowns, which UpdateActOutCooldowns counts down per duration type and drops when done. The
 * element list, the cooldown list and the processed flag persist between calls and are stored
 * through per-field JSON.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Condition;
using Assets.Code.Data;
using Assets.Code.Duration;
using Assets.Code.Effect;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Source;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using UnityEngine;
using RedExternal;

namespace Assets.Code.ActOut
{
    public class ActOutQueue : IJsonSerializable
    {
        /// <summary>
        /// Stays COUNT when the parameterless constructor is used. Only the typed constructor sets
        /// a real queue type, and every cooldown and definition filter here compares against it.
        /// </summary>
        public readonly ActOutQueueType m_Type = ActOutQueueType.COUNT;

        /// <summary>
        /// Pending elements. Once processed, they are in selection order, and SelectNextActOut
        /// takes them from the front.
        /// </summary>
        private List<ActOutQueueElement> m_Elements;
        /// <summary>
        /// True once the current batch has been rolled, sorted and filtered. It resets when the
        /// queue empties or an element is added, so later additions are processed too.
        /// </summary>
        private bool m_IsElementsProcessed;
        /// <summary>
        /// Active cooldowns for this queue. Each names a definition and a performer guid, and an
        /// entry is dropped once it stops cooling down.
        /// </summary>
        private List<ActOutCooldownInstance> m_ActOutCooldowns;

        /// <summary>
        /// Used directly and by per-field JSON loading. In both cases m_Type is left at COUNT.
        /// </summary>
        public ActOutQueue()
        {
            m_Elements = new List<ActOutQueueElement>();
            m_ActOutCooldowns = new List<ActOutCooldownInstance>();
        }

        public ActOutQueue(ActOutQueueType type)
            : this()
        {
            m_Type = type;
        }

        public JToken ToJson()
        {
            return JsonSerializationUtils.PerFieldToJson(this);
        }

        /// <summary>
        /// After per-field loading, an element is dropped when its definition no longer resolves or
        /// when its effect performer or target is missing from the actor library, so later
        /// processing never sees it. Elements with no source act-out are kept.
        /// </summary>
        public static ActOutQueue FromJson(JToken data)
        {
            var queue = JsonSerializationUtils.PerFieldFromJson<ActOutQueue>(data);

            bool ElementRemovePredicate(ActOutQueueElement actOutQueueElement)
            {
                var shouldRemove = false;
                if (actOutQueueElement.m_SourceActOut != null)
                {
                    if (actOutQueueElement.m_SourceActOut.Definition == null)
                    {
                        Debug.LogError("ActOut: Not loading invalid act out from json because of missing definition");
                        shouldRemove = true;
                    }

                    if (!SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetHasLibraryKey(actOutQueueElement.m_EffectActorGuids.m_PerformerActorGuid) || !SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetHasLibraryKey(actOutQueueElement.m_EffectActorGuids.m_TargetActorGuid))
                    {
                        Debug.LogError("ActOut: Not loading invalid act out from json because of missing actor");
                        shouldRemove = true;
                    }
                }
                return shouldRemove;
            }

            queue.m_Elements.RemoveAll(ElementRemovePredicate);
            return queue;
        }

        /// <summary>
        /// Every actor whose act-outs are valid is checked. Each of its act-outs for this queue
        /// type that has a random start cooldown and is not already cooling down gets a rolled
        /// cooldown. A roll of 0 adds nothing, so that act-out is free at once. A roll of 3 adds a
        /// cooldown of 3 in the definition's start duration type.
        /// </summary>
        public void SetRandomStartCooldowns()
        {
            foreach (var actorInstance in SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElements((ActorInstance actorInstance) => { return actorInstance.GetIsActOutValid(); }))
            {
                var sourceDefinitions = actorInstance.ActorData.GetDataContainerSum<ActorDataActOut>(null, null).SourceActOuts;
                foreach (SourceDefinition<ActOutDefinition> sourceActOut in sourceDefinitions)
                {
                    if (sourceActOut.Definition.m_Type.m_ActOutQueueType == m_Type)
                    {
                        if (sourceActOut.Definition.HasRandomStartCooldown)
                        {
                            if (GetIsActOutCooledDown(actorInstance.ActorGuid, sourceActOut.Definition))
                            {
                                int startCooldownAmount = 0;
                                {
                                    startCooldownAmount = RandomContainer.UpTo(RandomIdentifier.ACT_OUT, sourceActOut.Definition.m_RandomStartCooldownDurationAmount);
                                }
                                if (startCooldownAmount > 0)
                                {
                                    ActOutCooldownInstance actOutCooldownInstance = new ActOutCooldownInstance(actorInstance.ActorGuid, sourceActOut.Definition, sourceActOut.Definition.m_RandomStartCooldownDurationType, startCooldownAmount);
                                    m_ActOutCooldowns.Add(actOutCooldownInstance);
                                }
                                RedDebug.Log(TextBasedEditorPrefsBaseType.AFFINITY_TAG, string.Format("ActOut: Adding Random Start Cool Down: [Actor:{0}] {1} - {2}", actorInstance.ActorGuid, sourceActOut.Definition.m_Id, startCooldownAmount));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only cooldowns of the given duration type tick down. The cleanup afterwards still drops
        /// every cooldown, of any type, that is no longer cooling down.
        /// </summary>
        public void UpdateActOutCooldowns(DurationType durationType)
        {
            foreach (ActOutCooldownInstance actOutCooldown in m_ActOutCooldowns)
            {
                if (actOutCooldown.m_CooldownDurationType == durationType)
                {
                    actOutCooldown.DecrementCooldownDuration();
                }
            }
            m_ActOutCooldowns.RemoveAll((ActOutCooldownInstance actOutCooldown) => { return !actOutCooldown.GetIsCoolingDown(); });
        }

        /// <summary>
        /// Returns true when the act-out may be used, meaning no cooldown matches both this
        /// performer and the definition id. The no-cooldown editor pref forces true. Matching is by
        /// definition id, so two definition objects with the same id share a cooldown.
        /// </summary>
        private bool GetIsActOutCooledDown(uint performerActorGuid, ActOutDefinition actOutDefinition)
        {
            bool isCooledDown = true;
            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.AFFINITY_TEST_NO_COOLDOWN))
            {
                isCooledDown = true;
            }
            else
            {
                foreach (ActOutCooldownInstance actOutCooldown in m_ActOutCooldowns)
                {
                    if (actOutCooldown.GetIsPerformerCoolingDown(performerActorGuid) && actOutCooldown.m_ActOutDefinition.m_Id == actOutDefinition.m_Id)
                    {
                        isCooledDown = false;
                        RedDebug.Log(TextBasedEditorPrefsBaseType.AFFINITY_TAG, string.Format("ActOut: Cooling Down: [Actor:{0}] {1}", performerActorGuid, actOutDefinition.m_Id));
                        break;
                    }
                }
            }
            return isCooledDown;
        }

        private void AddDelayCooldowns(IReadOnlyList<string> delayTags)
        {
            foreach (string delayTag in delayTags)
            {
                AddDelayCooldown(delayTag);
            }
        }

        /// <summary>
        /// Starts a delay cooldown on every library act-out of this queue type that has the tag and
        /// a delay cooldown. The cooldown is recorded with performer guid 0 instead of an actor. If
        /// several tags match one definition, it gets one cooldown per tag.
        /// </summary>
        private void AddDelayCooldown(string delayTag)
        {
            foreach (ActOutDefinition actOut in SingletonMonoBehaviour<Library<string, ActOutDefinition>>.Instance.GetLibraryElements((ActOutDefinition actOut) => {
                return actOut.m_Tags.Contains(delayTag) && actOut.HasDelayCooldown && actOut.m_Type.m_ActOutQueueType == m_Type;
            }))
            {
                ActOutCooldownInstance actOutCooldownInstance = new ActOutCooldownInstance(0, actOut, actOut.m_DelayCooldownDurationType, actOut.m_DelayCooldownDurationAmount);
                m_ActOutCooldowns.Add(actOutCooldownInstance);
                RedDebug.Log(TextBasedEditorPrefsBaseType.AFFINITY_TAG, string.Format("ActOut: Adding Delay Cool Down: {0} - {1}", actOut.m_Id, actOut.m_DelayCooldownDurationAmount));
            }
        }

        public bool GetHasQueuedElements()
        {
            return m_Elements.Count > 0;
        }

        /// <summary>
        /// The element list and the processed flag are always reset. Cooldowns are kept unless
        /// clearCooldowns is true, so clearing a queue does not by itself free cooled-down
        /// act-outs.
        /// </summary>
        public void Clear(bool clearCooldowns)
        {
            m_Elements.Clear();
            m_IsElementsProcessed = false;
            if (clearCooldowns)
            {
                m_ActOutCooldowns.Clear();
            }
        }

        /// <summary>
        /// When the test act-out editor pref holds an id, only that act-out is queued and every
        /// other one is ignored without notice. Adding an element marks the batch unprocessed, so
        /// the next selection rolls and sorts everything again, including elements that were
        /// already processed.
        /// </summary>
        public void QueueActOut(uint performerActorGuid, uint targetActorGuid, SourceDefinition<ActOutDefinition> sourceActOut)
        {
            var queue = true;

            var testActOutId = TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.AFFINITY_TEST_ACT_OUT);
            if (testActOutId.Length > 0)
            {
                queue &= sourceActOut.Definition.m_Id == testActOutId;
            }

            if (queue)
            {
                m_Elements.Add(new ActOutQueueElement(performerActorGuid, targetActorGuid, sourceActOut));
                m_IsElementsProcessed = false;
                RedDebug.Log(TextBasedEditorPrefsBaseType.AFFINITY_TAG, "ActOut: Queued: " + m_Elements.Last().LogString);
            }
        }

        private void LogElements(string headerString)
        {
            foreach (var actOutQueueElement in m_Elements)
            {
                RedDebug.Log(TextBasedEditorPrefsBaseType.AFFINITY_TAG, "ActOut: " + headerString + ": - " + actOutQueueElement.LogString);
            }
        }

        private void ProcessElements()
        {
            // Set first so the flag is true even for an empty list. It is cleared again only by
            // new queueing, by Clear, or when SelectNextActOut empties the queue.
            m_IsElementsProcessed = true;

            if (m_Elements.Count > 0)
            {
                RedDebug.Log(TextBasedEditorPrefsBaseType.AFFINITY_TAG, "ActOut: Start Process");

                foreach (var actOutQueueElement in m_Elements)
                {
                    // An element is marked when it fails its chance roll or when its act-out is
                    // cooling down for its performer. All marked elements are removed together
                    // afterwards, so the list is not changed while it is being iterated.
                    actOutQueueElement.Process();
                    if (actOutQueueElement.ProcessIsValid == false)
                    {
                        actOutQueueElement.SetShouldRemove();
                    }
                    else
                    {
                        if (!GetIsActOutCooledDown(actOutQueueElement.m_PerformerActorGuid, actOutQueueElement.m_SourceActOut.Definition))
                        {
                            actOutQueueElement.SetShouldRemove();
                        }
                    }
                }
                // Rejected elements are removed before sorting, so they take no part in the
                // priority and duplicate passes.
                m_Elements.RemoveAll((ActOutQueueElement actOutQueueElement) => { return actOutQueueElement.ShouldRemove; });

                // Sorts ascending by ProcessPriority, so the lowest value lands at the front and
                // is tried first. For example, 1.2 comes before 2.7.
                int PriroritySortPredicate(ActOutQueueElement actOutQueueElementA, ActOutQueueElement actOutQueueElementB)
                {
                    return actOutQueueElementA.ProcessPriority.CompareTo(actOutQueueElementB.ProcessPriority);
                }
                m_Elements.Sort(PriroritySortPredicate);
                LogElements("After Priority");

                // Each element removes every later duplicate of itself, so among duplicates the
                // one sorted first survives.
                for (int i = 0; i < m_Elements.Count; i++)
                {
                    var actOutQueueElementA = m_Elements[i];
                    for (int j = i + 1; j < m_Elements.Count; j++)
                    {
                        var actOutQueueElementB = m_Elements[j];
                        if (actOutQueueElementA.GetIsDuplicate(actOutQueueElementB))
                        {
                            actOutQueueElementB.SetShouldRemove();
                        }
                    }
                }
                m_Elements.RemoveAll((ActOutQueueElement actOutQueueElement) => { return actOutQueueElement.ShouldRemove; });
                LogElements("After Duplicates");

                // Elements are only marked during the source-limit pass, not removed, so this
                // fixed count and the indices stay valid.
                var midwayPosition = m_Elements.Count;
                for (int i = 0; i < midwayPosition; i++)
                {
                    var actOutQueueElement = m_Elements[i];
                    if (!actOutQueueElement.ShouldRemove)
                    {
                        var sourceActOut = actOutQueueElement.m_SourceActOut;
                        var sourceTypeLimit = sourceActOut.Definition.m_SourceTypeLimit;
                        var sourceIdLimit = sourceActOut.Definition.m_SourceIdLimit;
                        // A limit of 0 turns that check off. The element at i counts as 1, and
                        // each later element with the same source type or source id raises the
                        // matching count. A later element is marked once either count reaches its
                        // limit. For example, with a source type limit of 3, the first later match
                        // leaves the count at 2 and is kept, and the second brings it to 3 and is
                        // marked.
                        if (sourceTypeLimit > 0 || sourceIdLimit > 0)
                        {
                            int sourceTypeCount = 1;
                            int sourceIdCount = 1;
                            for (int j = i + 1; j < midwayPosition; j++)
                            {
                                var laterElement = m_Elements[j];
                                var laterSourceActOut = laterElement.m_SourceActOut;
                                var applyLimit = false;
                                if (sourceTypeLimit > 0 && sourceActOut.SourceType == laterSourceActOut.SourceType)
                                {
                                    sourceTypeCount++;
                                    if (sourceTypeCount >= sourceTypeLimit)
                                    {
                                        applyLimit = true;
                                    }
                                }
                                if (sourceIdLimit > 0 && sourceActOut.SourceId == laterSourceActOut.SourceId)
                                {
                                    sourceIdCount++;
                                    if (sourceIdCount >= sourceIdLimit)
                                    {
                                        applyLimit = true;
                                    }
                                }
                                if (applyLimit)
                                {
                                    laterElement.SetShouldRemove();
                                }
                            }
                        }
                    }
                }
                m_Elements.RemoveAll((ActOutQueueElement actOutQueueElement) => { return actOutQueueElement.ShouldRemove; });
                LogElements("After Source Limits");
            }
        }

        /// <summary>
        /// Removes every element in which the actor is the effect performer or the effect target.
        /// </summary>
        public void RemoveActOutElements(uint actorGuid)
        {
            List<uint> actorGuids = new List<uint>();
            actorGuids.Add(actorGuid);
            RemoveActOutElements(actorGuids);
        }

        public void RemoveActOutElements(IReadOnlyList<uint> actorGuids)
        {
            RemoveActOutElements(actorGuids, actorGuids, null, null);
        }

        /// <summary>
        /// An element is removed when its effect performer is in performerActorGuids or its effect
        /// target is in targetActorGuids. A null list never matches. If sourceType is not null, the
        /// element's source type and source id must also equal the given ones; if it is null, any
        /// source matches. The log line is built only when something was removed.
        /// </summary>
        public void RemoveActOutElements(
            IReadOnlyList<uint> performerActorGuids,
            IReadOnlyList<uint> targetActorGuids,
            SourceType sourceType,
            string sourceId)
        {
            if (m_Elements.RemoveAll((actoutQueueElement) =>
            {
                var removeActOut = false;
                var performerCheck = false;
                if (performerActorGuids != null)
                {
                    performerCheck = performerActorGuids.Contains(actoutQueueElement.m_EffectActorGuids.m_PerformerActorGuid);
                }
                var targetCheck = false;
                if (targetActorGuids != null)
                {
                    targetCheck = targetActorGuids.Contains(actoutQueueElement.m_EffectActorGuids.m_TargetActorGuid);
                }
                if (performerCheck || targetCheck)
                {
                    if (sourceType != null)
                    {
                        if (actoutQueueElement.m_SourceActOut.SourceType == sourceType && actoutQueueElement.m_SourceActOut.SourceId == sourceId)
                        {
                            removeActOut = true;
                        }
                    }
                    else
                    {
                        removeActOut = true;
                    }
                }
                return removeActOut;
            }) > 0)
            {
                string performerGuidsString = "";
                if (performerActorGuids != null)
                {
                    foreach (var guid in performerActorGuids)
                    {
                        if (!StringUtils.IsNullOrEmpty(performerGuidsString))
                        {
                            performerGuidsString += ",";
                        }
                        performerGuidsString += guid.ToString();
                    }
                }
                string targetGuidsString = "";
                if (targetActorGuids != null)
                {
                    foreach (var guid in targetActorGuids)
                    {
                        if (!StringUtils.IsNullOrEmpty(targetGuidsString))
                        {
                            targetGuidsString += ",";
                        }
                        targetGuidsString += guid.ToString();
                    }
                }
                RedDebug.Log(TextBasedEditorPrefsBaseType.AFFINITY_TAG, "ActOut: removed act outs: performing - " + performerGuidsString + " target - " + targetGuidsString + " source - " + (sourceType != null ? sourceType.GetName() : "") + " " + sourceId);
            }
        }
        
        /// <summary>
        /// Processes the batch on the first call after queueing, then pops from the front until an
        /// element can apply and is cooled down. Every popped element leaves the queue whether or
        /// not it is selected, so an element that is cooling down is discarded rather than kept for
        /// later. While elements remain, the processed flag stays set, and the next call continues
        /// in the same rolled and sorted order.
        /// </summary>
        public void SelectNextActOut()
        {
            if (m_IsElementsProcessed == false)
            {
                ProcessElements();
            }

            bool TypeRemovePredicate(ActOutQueueElement actOutQueueElement)
            {
                return actOutQueueElement.m_SourceActOut.Definition.m_Type.m_IsClearedOnSelect;
            }

            var foundActOut = false;
            while (m_Elements.Count > 0)
            {
                var actOutQueueElement = m_Elements.PopFront();

                // Effects are computed before GetCanApply, because an element whose effects would
                // none apply cannot apply.
                actOutQueueElement.CalculateApplyEffects();
                if (actOutQueueElement.GetCanApply())
                {
                    // An element that can apply but is cooling down is dropped without a log line,
                    // and the loop moves on to the next.
                    if (GetIsActOutCooledDown(actOutQueueElement.m_PerformerActorGuid, actOutQueueElement.m_SourceActOut.Definition))
                    {
                        RedDebug.Log(TextBasedEditorPrefsBaseType.AFFINITY_TAG, "ActOut: Selected: " + actOutQueueElement.LogString);

                        // Listeners are notified before any cooldowns are added and before any
                        // immediate apply.
                        Events.EventActOutSelected.Trigger(actOutQueueElement);

                        // The select cooldown is tied to this performer and definition. The delay
                        // cooldowns added next come from the definition's select delay tags and
                        // are recorded with performer guid 0.
                        if (actOutQueueElement.m_SourceActOut.Definition.HasSelectCooldown)
                        {
                            ActOutCooldownInstance actOutCooldownInstance = new ActOutCooldownInstance(actOutQueueElement.m_PerformerActorGuid, actOutQueueElement.m_SourceActOut.Definition, actOutQueueElement.m_SourceActOut.Definition.m_SelectCooldownDurationType, actOutQueueElement.m_SourceActOut.Definition.m_SelectCooldownDurationAmount);
                            m_ActOutCooldowns.Add(actOutCooldownInstance);
                            RedDebug.Log(TextBasedEditorPrefsBaseType.AFFINITY_TAG, string.Format("ActOut: Adding Select Cool Down: [Actor:{0}] {1} - {2}", actOutQueueElement.m_PerformerActorGuid, actOutQueueElement.m_SourceActOut.Definition.m_Id, actOutQueueElement.m_SourceActOut.Definition.m_SelectCooldownDurationAmount));
                        }
                        AddDelayCooldowns(actOutQueueElement.m_SourceActOut.Definition.m_SelectDelayTags);

                        // Only immediate types have their effects applied here. For other types
                        // this method applies nothing.
                        if (actOutQueueElement.m_SourceActOut.Definition.m_Type.m_IsImmediate)
                        {
                            actOutQueueElement.AttemptApply();
                        }

                        foundActOut = true;
                    }
                }
                else
                {
                    RedDebug.Log(TextBasedEditorPrefsBaseType.AFFINITY_TAG, "ActOut: Not Selecting Can't Apply: " + actOutQueueElement.LogString);
                }

                if (foundActOut)
                {
                    break;
                }
            }

            // After a selection, the remaining elements whose type is cleared on select are
            // dropped. When nothing was selected, the loop has already emptied the list.
            if (foundActOut)
            {
                m_Elements.RemoveAll(TypeRemovePredicate);
            }

            // Resetting the flag makes elements queued later go through a fresh process pass.
            if (m_Elements.IsEmpty())
            {
                m_IsElementsProcessed = false;
            }
        }
    }
}

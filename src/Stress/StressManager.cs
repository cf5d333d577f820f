/*
 * Turns game events into queued stress changes for party members, applies them one at a time, and
 * picks an overstress outcome for actors that have become overstressed. Skill results with crits,
 * an actor entering death's door, and a roster member's death each look up every stress trigger
 * definition of the matching type. Each definition picks its recipients by role and rolls its
 * chance per recipient, pushing hits onto a first-in-first-out queue. Callers drain the queue
 * through AttemptProcessTrigger, then use GetFirstOverstressedActorGuid and
 * ProcessOverstressedActor. Listeners are added in InitPreLoad and removed in Destroy.
 */
using System.Collections.Generic;
using System.Text;
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Actor.Queries;
using Assets.Code.Campaign;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Math.Randomizer;
using Assets.Code.Skill.Events;
using static Assets.Code.Skill.SkillCalculation;
using Assets.Code.Utils;
using RedExternal;
using UnityEngine;

namespace Assets.Code.Stress
{
    public class StressManager
    {
        /// <summary>
        /// Pending stress changes in the order they were rolled; the QueueStressTrigger overloads
        /// add entries, AttemptProcessTrigger removes them from the front, and
        /// ClearStressTriggerQueue removes all of them.
        /// </summary>
        private List<StressTriggerQueueElement> m_StressTriggerQueue;

        public StressManager()
        {
            m_StressTriggerQueue = new List<StressTriggerQueueElement>();
        }

        public void InitPreLoad()
        {
            AddEventListeners();
        }

        public void InitPostLoad()
        {
            
        }

        public void Destroy()
        {
            RemoveEventListeners();
        }

        private void AddEventListeners()
        {
            EventManager.AddListener<EventSkillFinalizeResults>(HandleEventSkillFinalizeResults);
            EventManager.AddListener<EventActorStatusChanged>(HandleActorStatusChangedEvent);
            EventManager.AddListener<EventActorDeath>(HandleActorDeath);
        }

        private void RemoveEventListeners()
        {
            EventManager.RemoveListener<EventSkillFinalizeResults>(HandleEventSkillFinalizeResults);
            EventManager.RemoveListener<EventActorStatusChanged>(HandleActorStatusChangedEvent);
            EventManager.RemoveListener<EventActorDeath>(HandleActorDeath);
        }

        private void HandleEventSkillFinalizeResults(EventSkillFinalizeResults skillFinalizeResultsEvent)
        {
            // A skill id not found in the skill library is treated as unable to trigger stress.
            bool isStressTriggerValid = false;
            ActorDataSkill actorDataSkill =
                LibraryActorDataSkill.Instance.GetLibraryElement(
                    skillFinalizeResultsEvent.m_SkillId);
            if (actorDataSkill != null)
            {
                isStressTriggerValid = actorDataSkill.m_IsStressTriggerValid;
            }

            if (isStressTriggerValid)
            {
                // Copied so the removals below work on a separate list rather than on what the
                // roster returned.
                List<uint> partyActorGuids =
                    new List<uint>(SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(
                        RosterStatusType.PARTY));

                // Every performer and target from every result is removed first, so the observers
                // passed on are party members not involved in the skill at all. Example: party A,
                // B, C, D; A hits enemy E and C, so the observers are B and D for every crit.
                foreach (ActorResult actorResult in skillFinalizeResultsEvent.m_ActorResults)
                {
                    partyActorGuids.Remove(actorResult.m_PerformerActorGuid);
                    partyActorGuids.Remove(actorResult.m_TargetActorGuid);
                }

                foreach (ActorResult actorResult in skillFinalizeResultsEvent.m_ActorResults)
                {
                    // Needs both the per-result flag and a crit; each qualifying result queues its
                    // own CRIT triggers, and all of them share the same observer list.
                    if (actorResult.IsStressTriggerValid && actorResult.IsCrit)
                    {

                        QueueStressTrigger(actorResult.m_PerformerActorGuid, actorResult.m_TargetActorGuid, partyActorGuids, StressTriggerType.CRIT);
                    }
                }
            }
        }

        private void HandleActorStatusChangedEvent(EventActorStatusChanged actorStatusChangedEvent)
        {
            // Counts only the transition into death's door (active flag set), and only for an
            // actor currently in the party.
            if (actorStatusChangedEvent.m_IsActive
                && actorStatusChangedEvent.m_ActorStatusType == ActorStatusType.DEATHS_DOOR
                && ListUtils.Contains(SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(RosterStatusType.PARTY), actorStatusChangedEvent.m_ActorGuid))
            {
                QueueStressTrigger(actorStatusChangedEvent.m_ActorGuid, StressTriggerType.DEATHS_DOOR);
            }
        }

        private void HandleActorDeath(EventActorDeath actorDeathEvent)
        {
            // Any roster member counts here, not only party members; the role filtering below
            // still drops roles whose actor is outside the party.
            if (SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetIsActorInRoster(actorDeathEvent.m_DyingActorGuid))
            {
                QueueStressTrigger(actorDeathEvent.m_DyingActorGuid, StressTriggerType.DEATH);
            }
        }

        /// <summary>
        /// For events about a single actor: that actor is both performer and target, and every
        /// other party member observes.
        /// </summary>
        private void QueueStressTrigger(uint actorGuid, StressTriggerType stressTriggerType)
        {
            List<uint> partyActorGuids =
                new List<uint>(SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(
                    RosterStatusType.PARTY));
            partyActorGuids.Remove(actorGuid);
            QueueStressTrigger(actorGuid, actorGuid, partyActorGuids, stressTriggerType);
        }

        private void QueueStressTrigger(uint performerActorGuid, uint targetActorGuid, List<uint> observingActorGuids, StressTriggerType stressTiggerType)
        {
            // Each definition of the type is queued independently, so one event can produce
            // several stress entries for the same actor. The null check covers a type with no
            // definitions.
            IReadOnlyList<StressTriggerDefinition> stressTriggerDefinitions =
                LibraryStressTrigger.LibraryStressTriggerInstance.GetLibraryElementsByType(stressTiggerType);
            if (stressTriggerDefinitions != null)
            {
                foreach (StressTriggerDefinition stressTriggerDefinition in stressTriggerDefinitions)
                {
                    QueueStressTrigger(performerActorGuid, targetActorGuid, observingActorGuids, stressTriggerDefinition);
                }
            }
        }

        private void QueueStressTrigger(uint performerActorGuid, uint targetActorGuid, List<uint> observingActorGuids,
                                        StressTriggerDefinition stressTriggerDefinition)
        {
            // Recipients by role: PERFORMER or TARGET gives that one actor, and
            // OBSERVING_PERFORMER or OBSERVING_TARGET gives the observer list. Each applies only
            // if the actor in that role is in the party; otherwise, or for any other role value,
            // the list stays empty.
            List<uint> actorGuids = new List<uint>();

            var roster = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster;
            bool isPerformerInParty = roster.GetIsActorInParty(performerActorGuid);
            bool isTargetInParty = roster.GetIsActorInParty(targetActorGuid);
            switch (stressTriggerDefinition.m_RoleType)
            {
                case StressRoleType.PERFORMER:
                    if (isPerformerInParty)
                    {
                        actorGuids.Add(performerActorGuid);
                    }
                    break;
                case StressRoleType.TARGET:
                    if (isTargetInParty)
                    {
                        actorGuids.Add(targetActorGuid);
                    }
                    break;
                case StressRoleType.OBSERVING_PERFORMER:
                    if (isPerformerInParty)
                    {
                        // Uses the caller's list itself rather than a copy; it is only read below.
                        actorGuids = observingActorGuids;
                    }
                    break;
                case StressRoleType.OBSERVING_TARGET:
                    if (isTargetInParty)
                    {
                        actorGuids = observingActorGuids;
                    }
                    break;
            }
            
            // for each actor: check chance (use chance) and setup nodes
            foreach (uint actorGuid in actorGuids)
            {
                // Each recipient rolls independently against the definition's chance; when the
                // stress test pref is set, every roll passes.
                if (RandomContainer.CheckValue(RandomIdentifier.STRESS, stressTriggerDefinition.m_Chance)
                    || TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.HERO_TEST_STRESS_TRIGGER))
                {
                    StressTriggerQueueElement stressTriggerQueueElement = new StressTriggerQueueElement(actorGuid, stressTriggerDefinition.m_Stress, stressTriggerDefinition.m_Type.m_SourceType);
                    m_StressTriggerQueue.Add(stressTriggerQueueElement);
                }
            }
        }

        /// <summary>
        /// Handles at most one queued entry per call. Returns true whenever an entry was removed,
        /// even if its actor was not found or has stress disabled and nothing was applied; false
        /// means the queue was empty.
        /// </summary>
        public bool AttemptProcessTrigger()
        {
            bool triggered = false;
            if (m_StressTriggerQueue.Count > 0)
            {
                // pop 1 node
                StressTriggerQueueElement stressTriggerQueueElement = ListUtils.PopFront(m_StressTriggerQueue);

                // apply stress to an actor (uses stress and how we calculate stress)
                ActorInstance actorInstance =
                    LibraryActors.LibraryActorsInstance.GetLibraryElement(
                        stressTriggerQueueElement.m_ActorGuid);
                if (actorInstance != null && actorInstance.GetIsStressEnabled())
                {
                    // The sign sets the direction: +10 applies 10 stress damage, -10 becomes a
                    // heal of 10, and 0 goes to the heal branch with 0.
                    if (stressTriggerQueueElement.m_Stress > 0)
                    {
                        actorInstance.ApplyStressDamage(stressTriggerQueueElement.m_Stress, stressTriggerQueueElement.m_SourceType);
                    }
                    else
                    {
                        actorInstance.ApplyStressHeal(-stressTriggerQueueElement.m_Stress, stressTriggerQueueElement.m_SourceType);
                    }
                }
                triggered = true;
            }
            return triggered;
        }

        public void ClearStressTriggerQueue()
        {
            m_StressTriggerQueue.Clear();
        }

        public bool GetIsAnyActorOverstressed()
        {
            // Guid 0 serves as the no-actor result, so an overstressed actor is reported only
            // through a non-zero guid.
            return GetFirstOverstressedActorGuid() != 0;
        }

        public uint GetFirstOverstressedActorGuid()
        {
            uint result = 0;
            // gather all party members that are overstressed
            QueryOverstressedActors queryOverstressedActors = QueryOverstressedActors.Trigger();
            if (queryOverstressedActors.m_OverstressedActorGuids.Count > 0)
            {
                // take the first guid
                result = ListUtils.First(queryOverstressedActors.m_OverstressedActorGuids);
            }

            return result;
        }

        /// <summary>
        /// Does nothing and returns false unless the actor is overstressed. Otherwise it tries a
        /// non-empty test override id first, then a weighted draw over the overstresses of the
        /// actor's class. A chosen definition becomes the actor's pending overstress and the method
        /// returns true; with no candidate it logs an error and returns false.
        /// </summary>
        public bool ProcessOverstressedActor(uint actorGuid, out OverstressDefinition overstressDefinitionToApply)
        {
            bool result = false;
            overstressDefinitionToApply = null;
            ActorInstance actorInstance = LibraryActors.LibraryActorsInstance.GetLibraryElement(actorGuid);
            if (actorInstance.GetIsOverstressed())
            {
                // check overstress id override
                string idText = TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.HERO_TEST_OVERSTRESS);
                if (!StringUtils.IsNullOrEmpty(idText))
                {
                    overstressDefinitionToApply = LibraryOverstress.Instance.GetLibraryElement(idText);
                    if (overstressDefinitionToApply == null)
                    {
                        Debug.LogError($"Affinity Overstress: Invalid test overstress id: {idText}");
                    }
                }

                // Also reached when the override id was set but did not resolve, so an invalid
                // test id falls back to the normal draw.
                if (overstressDefinitionToApply == null)
                {
                    // get a random overstress based on the actor data weighted by chance
                    WeightedBag<OverstressDefinition> overstressDefinitionWeightedBag =
                        new WeightedBag<OverstressDefinition>(System.Array.Empty<ValueWeight<OverstressDefinition>>());
                    if (actorInstance.ActorDataClass != null)
                    {
                        foreach (OverstressDefinition overstressDefinition in actorInstance.ActorDataClass.Overstresses)
                        {
                            // The weight is the base chance plus the actor's clamped modifier stat
                            // for this overstress id, e.g. 0.5 + 0.25 = 0.75. An actor with no
                            // class data leaves the bag empty.
                            float chance = overstressDefinition.m_Chance;
                            chance += actorInstance.GetClampedStatValue(ActorStatType.OVERSTRESS_CHANCE_MODIFIER,
                                                                        overstressDefinition.m_Id);
                            overstressDefinitionWeightedBag.AddValueWeight(overstressDefinition, chance);
                        }
                    }

                    // When the bag cannot yield a value, for instance because it is empty, the
                    // selection stays null and the error branch below runs.
                    if (overstressDefinitionWeightedBag.CanGetRandomValue())
                    {
                        overstressDefinitionToApply =
                            overstressDefinitionWeightedBag.GetRandomValue(RandomIdentifier.STRESS);
                    }
                }

                if (overstressDefinitionToApply != null)
                {
                    actorInstance.SetPendingOverstress(overstressDefinitionToApply);
                    result = true;
                    RedDebug.Log(TextBasedEditorPrefsBaseType.STRESS_TAG, 
                                 $"Affinity Overstress: Selected overstress: {overstressDefinitionToApply.m_Id} for {actorInstance.ActorDataId}-{actorGuid}");
                }
                else
                {
                    Debug.LogError($"Affinity Overstress: No valid overstress for actor {actorInstance.ActorDataId}-{actorGuid}");
                }
            }

            return result;
        }
    }
}

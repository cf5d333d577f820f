/*
 * Listens for combat, torch, status, skill, inn, road and overstress events and turns them into
 * queued bark requests for party actors, then plays at most one queued bark per
 * AttemptProcessTrigger call. Most event handlers pick a trigger type and pass through a chain of
 * QueueBarkTrigger overloads. These choose a performer, a target and the observing party members,
 * filter trigger definitions by tags, resolve each definition's role to the actors allowed to
 * speak, roll its chance and append living speakers to m_BarkTriggerQueue. AttemptProcessTrigger
 * sorts the queue by priority, pops the front entry, fires EventBark and trims further entries of
 * the same trigger type to that entry's limit. Route road events skip the queue and spawn a bark
 * directly, and InitPreLoad must run before any event is handled while Destory detaches the
 * listeners.
 */
namespace Assets.Code.Bark
{
    using Assets.Code.Actor;
    using Assets.Code.Actor.Events;
    using Assets.Code.Campaign;
    using Assets.Code.Combat.Events;
    using Assets.Code.Bark.Events;
    using Assets.Code.Dot.Events;
    using Assets.Code.Events;
    using Assets.Code.Game;
    using Assets.Code.Inn.Events;
    using Assets.Code.Item;
    using Assets.Code.Library;
    using Assets.Code.Locale;
    using Assets.Code.Map;
    using Assets.Code.Map.Events;
    using Assets.Code.Map.Generation.Biome;
    using Assets.Code.Map.Generation.Route;
    using Assets.Code.Map.RoadEvents;
    using Assets.Code.Math;
    using Assets.Code.Run;
    using Assets.Code.Skill.Events;
    using Assets.Code.Source;
    using Assets.Code.Torch.Events;
    using Assets.Code.Utils;
    using FMODUnity;
    using RedExternal;
    using System.Collections.Generic;
    using UnityEngine;

    public class BarkManager
    {
        /// <summary>
        /// Leading segment of the cascading localization lookup built in AttemptProcessTrigger,
        /// where it is combined with the queue element's key and the speaker's actor data id.
        /// </summary>
        private const string BARK_TRIGGER_PREFIX_ID = "bark";

        /// <summary>
        /// Pending bark requests, appended by the public QueueBarkTrigger and consumed one at a
        /// time by AttemptProcessTrigger, which also trims it. Entries stay in insertion order
        /// until a process call sorts them by priority.
        /// </summary>
        private List<BarkTriggerQueueElement> m_BarkTriggerQueue;

        public BarkManager()
        {
            // The queue starts empty, and no listeners are attached until InitPreLoad runs.
            m_BarkTriggerQueue = new List<BarkTriggerQueueElement>();
        }

        //=============
        // Init & Destory
        //=============

        //------------
        // Init

        public void InitPreLoad()
        {
            // Subscribing here is what makes every handler below run; without it only elements
            // queued from outside through the public QueueBarkTrigger are ever processed.
            AddEventListeners();
        }

        /// <summary>
        /// Nothing is needed after load, because the listeners are already attached in InitPreLoad.
        /// </summary>
        public void InitPostLoad()
        {

        }

        //------------
        // Destory

        public void Destory()
        {
            // Detaches every listener added in AddEventListeners so the manager stops queueing
            // barks; the queue itself is left as it is.
            RemoveEventListeners();
        }

        //=============
        // Event handling
        //=============

        //------------
        // Event subscribing

        private void AddEventListeners()
        {
            // Each handler added here needs a matching RemoveListener in RemoveEventListeners,
            // otherwise the delegate stays registered after Destory.
            EventManager.AddListener<EventBattleStall>(HandleBattleStallEvent);
            EventManager.AddListener<EventDotApplied>(HandleDotAppliedEvent);
            EventManager.AddListener<EventStressDamage>(HandleEventStressDamage);
            EventManager.AddListener<EventTorchLevelChanged>(HandleEventTorchLevelChanged);
            EventManager.AddListener<EventActorStatusChanged>(HandleEventActorStatusChanged);
            EventManager.AddListener<EventActorSurviveDeathsDoor>(HandleEventActorSurviveDeathsDoor);
            EventManager.AddListener<EventSkillFinalizeResults>(HandleEventSkillFinalizeResults);
            EventManager.AddListener<EventRestItemApplied>(HandleEventRestItemApplied);
            EventManager.AddListener<EventTeamPositionChange>(HandleEventTeamPositionChange);
            EventManager.AddListener<EventArenaModifierChanged>(HandleEventArenaModifierChanged);
            // The inn and road event handlers are registered with extra arguments that the other
            // listeners do not pass; RemoveEventListeners removes them by type and handler only.
            EventManager.AddListener<EventInnStateChanged>(HandleEventInnStateChanged, false, -1000);
            EventManager.AddListener<EventExecuteRoadEventStarted>(HandleEventExecuteRoadEventStarted, false, -1000);
            EventManager.AddListener<EventActorOverstress>(HandleEventActorOverstress);
        }

        //------------
        // Event unsubscribing

        private void RemoveEventListeners()
        {
            EventManager.RemoveListener<EventBattleStall>(HandleBattleStallEvent);
            EventManager.RemoveListener<EventDotApplied>(HandleDotAppliedEvent);
            EventManager.RemoveListener<EventStressDamage>(HandleEventStressDamage);
            EventManager.RemoveListener<EventTorchLevelChanged>(HandleEventTorchLevelChanged);
            EventManager.RemoveListener<EventActorStatusChanged>(HandleEventActorStatusChanged);
            EventManager.RemoveListener<EventActorSurviveDeathsDoor>(HandleEventActorSurviveDeathsDoor);
            EventManager.RemoveListener<EventSkillFinalizeResults>(HandleEventSkillFinalizeResults);
            EventManager.RemoveListener<EventRestItemApplied>(HandleEventRestItemApplied);
            EventManager.RemoveListener<EventTeamPositionChange>(HandleEventTeamPositionChange);
            EventManager.RemoveListener<EventArenaModifierChanged>(HandleEventArenaModifierChanged);
            EventManager.RemoveListener<EventInnStateChanged>(HandleEventInnStateChanged);
            EventManager.RemoveListener<EventExecuteRoadEventStarted>(HandleEventExecuteRoadEventStarted);
            EventManager.RemoveListener<EventActorOverstress>(HandleEventActorOverstress);
        }

        //------------
        // Event handling

        public void HandleBattleStallEvent(EventBattleStall battleStallEvent)
        {
            // Stall barks have no actor of their own, so the party-wide overload picks a random
            // party member as the speaker.
            if (GetIsActive(isCombatGameModeValid: true))
            {
                QueueBarkTrigger(BarkTriggerType.STALL);
            }
        }

        public void HandleDotAppliedEvent(EventDotApplied dotAppliedEvent)
        {
            if (GetIsActive(isCombatGameModeValid: true))
            {
                // The dot type is passed as the tag, so only trigger definitions with no tags, or
                // with a tag matching this dot type, are considered.
                QueueBarkTrigger(dotAppliedEvent.m_actorGuid, BarkTriggerType.DOT_APPLIED, dotAppliedEvent.m_dotType, null);
            }
        }

        public void HandleEventStressDamage(EventStressDamage stressDamageEvent)
        {
            if (GetIsActive(isCombatGameModeValid: true))
            {
                // The stress source type's name becomes the filtering tag, and the affected actor
                // is both performer and target.
                QueueBarkTrigger(stressDamageEvent.m_ActorGuid, BarkTriggerType.STRESS_DAMAGE, stressDamageEvent.m_SourceType.GetName(), null);
            }
        }

        public void HandleEventTorchLevelChanged(EventTorchLevelChanged torchLevelChangedEvent)
        {
            // Changes within epsilon of zero are ignored so that no-op torch updates produce no
            // barks; the sign picks the trigger, e.g. a change of -5 gives TORCH_DECREASE.
            if (GetIsActive(isCombatGameModeValid: true) &&
                !MathUtils.IsEpsilonZero(torchLevelChangedEvent.TorchValueChange))
            {
                BarkTriggerType barkTriggerType = (MathUtils.IsAboveZero(torchLevelChangedEvent.TorchValueChange)) ? BarkTriggerType.TORCH_INCREASE : BarkTriggerType.TORCH_DECREASE;
                // The added torch level ids serve as tags for definition filtering, and the
                // speaker is a random party member.
                QueueBarkTrigger(barkTriggerType, torchLevelChangedEvent.m_AddedTorchLevelIds);
            }
        }

        public void HandleEventActorStatusChanged(EventActorStatusChanged actorStatusChangedEvent)
        {
            if (GetIsActive(isCombatGameModeValid: true))
            {
                // m_IsActive true means the status was gained (STATUS_ENTER) and false that it
                // ended (STATUS_EXIT); the status type name is the tag.
                BarkTriggerType barkTriggerType = (actorStatusChangedEvent.m_IsActive) ? BarkTriggerType.STATUS_ENTER : BarkTriggerType.STATUS_EXIT;
                QueueBarkTrigger(actorStatusChangedEvent.m_ActorGuid, barkTriggerType, actorStatusChangedEvent.m_ActorStatusType.GetName(), null);
            }
        }

        public void HandleEventActorSurviveDeathsDoor(EventActorSurviveDeathsDoor actorSurviveDeathsDoorEvent)
        {
            if (GetIsActive(isCombatGameModeValid: true))
            {
                // The surviving actor is both performer and target, so only its own or the
                // observing roles can speak.
                QueueBarkTrigger(actorSurviveDeathsDoorEvent.m_ActorGuid, BarkTriggerType.DEATHS_DOOR_SURVIVE);
            }
        }

        public void HandleEventSkillFinalizeResults(EventSkillFinalizeResults skillFinalizeResultsEvent)
        {
            if (GetIsActive(isCombatGameModeValid: true))
            {
                // Each crit against a non-friendly target queues its own trigger, so a
                // multi-target skill with two crits queues twice before the limit trimming in
                // AttemptProcessTrigger applies.
                foreach (Skill.SkillCalculation.ActorResult actorResult in skillFinalizeResultsEvent.m_ActorResults)
                {
                    if (!actorResult.IsFriendly &&
                        actorResult.IsCrit)
                    {
                        QueueBarkTrigger(actorResult.m_PerformerActorGuid, actorResult.m_TargetActorGuid, BarkTriggerType.SKILL_CRIT);
                    }
                }
            }
        }

        public void HandleEventRestItemApplied(EventRestItemApplied restItemAppliedEvent)
        {
            if (GetIsActive(isCombatGameModeValid: true))
            {
                // An unknown rest item id yields no definition and no bark; the item's override id
                // becomes the key suffix of the queued element.
                ItemDefinition restItemDefinition = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(restItemAppliedEvent.m_RestItemId);
                if (restItemDefinition != null)
                {
                    QueueBarkTrigger(restItemAppliedEvent.m_ActorGuid, BarkTriggerType.ITEM_APPLIED, null, restItemDefinition.m_BarkItemAppliedOverrideId);
                }
            }
        }

        public void HandleEventTeamPositionChange(EventTeamPositionChange teamPositionChangeEvent)
        {
            // Only repositions caused by a skill count, and only when the skill user's team index
            // differs from the moved actor's. Unlike the combat handlers above, no GetIsActive
            // check is made here, although queued entries still play only when
            // AttemptProcessTrigger finds the manager active.
            if (teamPositionChangeEvent.m_SourceType == SourceType.SKILL)
            {
                ActorInstance sourceActorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(teamPositionChangeEvent.m_SourceActorGuid);
                if (sourceActorInstance != null &&
                    sourceActorInstance.TeamIndex != teamPositionChangeEvent.m_TeamIndex)
                {
                    // A positive difference counts as forward: previous position 1 and new
                    // position 3 give +2 and SKILL_MOVE_FORWARD, while a zero difference queues
                    // nothing. The skill user becomes the performer and the moved actor the
                    // target.
                    int repositionAmount = teamPositionChangeEvent.m_NewTeamPosition - teamPositionChangeEvent.m_PreviousTeamPosition;
                    if (repositionAmount != 0)
                    {
                        BarkTriggerType barkTriggerType = (repositionAmount > 0) ? BarkTriggerType.SKILL_MOVE_FORWARD : BarkTriggerType.SKILL_MOVE_BACK;
                        QueueBarkTrigger(teamPositionChangeEvent.m_SourceActorGuid, teamPositionChangeEvent.m_ActorGuid, barkTriggerType);
                    }
                }
            }
        }

        private void HandleEventArenaModifierChanged(EventArenaModifierChanged arenaModifierChangedEvent)
        {
            if (arenaModifierChangedEvent.m_IsLoad)
            {
                // Don't play any barks if an arena modifier was loaded.
                return;
            }

            // When both ids are set, the start of the new modifier wins, so a swap from one
            // modifier to another queues only ARENA_MODIFIER_START; the id is used as the key
            // suffix, not as a tag.
            if (arenaModifierChangedEvent.m_ArenaModifierToId != null)
            {
                QueueBarkTrigger(BarkTriggerType.ARENA_MODIFIER_START, arenaModifierChangedEvent.m_ArenaModifierToId);
            }
            else if (arenaModifierChangedEvent.m_ArenaModifierFromId != null)
            {
                QueueBarkTrigger(BarkTriggerType.ARENA_MODIFIER_STOP, arenaModifierChangedEvent.m_ArenaModifierFromId);
            }
        }

        private void HandleEventInnStateChanged(EventInnStateChanged evt)
        {
            // Only leaving the LOOT_INN_COMBINED state starts an inn bark.
            if (evt.m_FromInnState == Inn.InnState.LOOT_INN_COMBINED)
            {
                IReadOnlyList<uint> partyActorGuids = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(RosterStatusType.PARTY);
                List<uint> validActorGuids = new List<uint>();
                foreach (uint actorGuid in partyActorGuids)
                {
                    ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
                    // A party member qualifies only if its actor data id is listed on the inn
                    // definition, so only the characters the inn names can speak.
                    if (ListUtils.Contains(evt.m_InnDefinition.m_InnStartBarkActorDataIds, actorInstance.ActorDataId))
                    {
                        validActorGuids.Add(actorGuid);
                    }
                }

                if (validActorGuids.Count > 0)
                {
                    // One qualifying actor is picked with the BARK random stream; when none
                    // qualify nothing is queued. The inn id becomes the key suffix.
                    uint barkingActorGuid = ListUtils.GetRandomValue(validActorGuids, RandomIdentifier.BARK);
                    QueueBarkTrigger(barkingActorGuid, BarkTriggerType.INN_STARTED, null, evt.m_InnDefinition.m_Id);
                }
            }
        }

        private void HandleEventExecuteRoadEventStarted(EventExecuteRoadEventStarted evt)
        {
            // Route events take a separate path: they roll their own chance and spawn a bark
            // immediately instead of queueing, and no GetIsActive check is made.
            if (evt.m_RoadEventCategory == RoadEventCategory.ROUTE)
            {
                string routeId = evt.m_RoadEventId;
                RouteDefinition routeDefinition = SingletonMonoBehaviour<Library<string, RouteDefinition>>.Instance.GetLibraryElement(routeId);
                // Each of the following early returns logs its reason under the bark tag and
                // leaves no bark spawned.
                if (!routeDefinition.m_AllowsBark)
                {
                    RedDebug.Log(TextBasedEditorPrefsBaseType.BARK_TAG, $"Ignoring route bark for \"{routeId}\" road event.");
                    return;
                }

                // The route type's name is used both in log messages and as the second segment of
                // the bark key.
                string sourceName = routeDefinition.m_RouteType.GetName();
                BiomeType activeBiome = RunBhv.ActiveBiome;
                // An invalid biome is logged as an error and stops the bark.
                if (!activeBiome.IsValid())
                {
                    Debug.LogError($"Can't execute \"{sourceName}\" route bark with invalid biome.");
                    return;
                }

                string biomeName = activeBiome.GetName().ToLowerInvariant();
                // Start and end biome subtypes suppress route barks; biomeName is computed before
                // this check but is only used in the key further down.
                if (activeBiome.m_SubType == BiomeSubType.START ||
                    activeBiome.m_SubType == BiomeSubType.END)
                {
                    RedDebug.Log(TextBasedEditorPrefsBaseType.BARK_TAG, $"Ignoring route bark for \"{routeId}\" because {activeBiome} biome doesn't allow it.");
                    return;
                }

                // The chance comes from the first ROUTE_TRIGGERED trigger definition, and a roll
                // above it skips the bark: with chance 0.3 a roll of 0.45 gives no bark, while a
                // roll of 0.3 or less goes on.
                float routeBarkChance = LibraryBarkTrigger.LibraryBarkTriggerInstance.GetFirstLibraryElementByType(BarkTriggerType.ROUTE_TRIGGERED).m_Chance;
                float randomValue = RandomContainer.Range(RandomIdentifier.BARK, 0f, 1f);
                if (randomValue > routeBarkChance)
                {
                    RedDebug.Log(TextBasedEditorPrefsBaseType.BARK_TAG, $"Not triggering \"{routeId}\" bark due to chance (was {randomValue}, need <={routeBarkChance}).");
                    return;
                }

                IReadOnlyList<uint> partyActorGuids = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(RosterStatusType.PARTY);
                // An empty party stops here, before any random member is drawn.
                if (ListUtils.IsNullOrEmpty(partyActorGuids))
                {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.BARK_TAG, $"No party actors available for \"{routeId}\" route bark.");
                    return;
                }

                // Any party member may speak here, without the living check used on the queued
                // path.
                uint barkingActorGuid = ListUtils.GetRandomValue(partyActorGuids, RandomIdentifier.BARK);
                ActorInstance barkingActorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(barkingActorGuid);
                string actorDataId = barkingActorInstance.ActorDataId;
                // Cascading key built from the route prefix, the route type name, the actor data
                // id and the lowercased biome name.
                string routeBarkKey = LocalizationCascadingLookup.GetLocKey("bark_route", sourceName, actorDataId, biomeName);

                // Safe routes bark as neutral, and every other route type as negative.
                BarkDisplayType barkDisplayType = BarkDisplayType.NEGATIVE;
                if (routeDefinition.m_RouteType == RouteType.SAFE)
                {
                    barkDisplayType = BarkDisplayType.NEUTRAL;
                }

                // The bark is spawned with a DRIVING source, the route id as source id and a
                // default sound event reference.
                SingletonMonoBehaviour<BarkSpawnerSingleton>.Instance.SpawnBark(barkingActorGuid, routeBarkKey, barkDisplayType, SourceType.DRIVING, routeId, new EventReference());
            }
        }

        private void HandleEventActorOverstress(EventActorOverstress actorOverstressEvent)
        {
            // Positive overstress definitions bark as positive and all others as negative. The
            // definition id is the key suffix and the display type is passed as an override, with
            // no GetIsActive check before queueing.
            BarkDisplayType barkDisplayType = (actorOverstressEvent.m_OverstressDefinition.IsPositive) ? BarkDisplayType.POSITIVE : BarkDisplayType.NEGATIVE;
            QueueBarkTrigger(actorOverstressEvent.m_ActorGuid, BarkTriggerType.OVERSTRESS, null, actorOverstressEvent.m_OverstressDefinition.m_Id, barkDisplayType);
        }

        //------------
        // Queue Barks

        private void QueueBarkTrigger(BarkTriggerType barkTriggerType)
        {
            // Party-wide trigger with neither tags nor a key suffix.
            QueueBarkTrigger(barkTriggerType, null, null);
        }

        private void QueueBarkTrigger(BarkTriggerType barkTriggerType, string keySuffix)
        {
            QueueBarkTrigger(barkTriggerType, null, keySuffix);
        }

        private void QueueBarkTrigger(BarkTriggerType barkTriggerType, IReadOnlyList<string> tags, string keySuffix)
        {
            // Copy the party actor guids so we can safely modify the list (which we would not be able to do otherwise because the list we would get is read-only; we could cast it, which would make this line shorter, but it would not be nice to do this).
            List<uint> partyActorGuids = new List<uint>(SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(RosterStatusType.PARTY));
            // An empty party queues nothing. Otherwise one random member is removed from the copy
            // to act as both performer and target, and the rest observe: party [A, B, C, D]
            // popping B gives performer and target B with observers [A, C, D].
            if (partyActorGuids.Count > 0)
            {
                uint queuedActorGuid = ListUtils.PopRandomValue(partyActorGuids, RandomIdentifier.BARK);
                QueueBarkTrigger(queuedActorGuid, queuedActorGuid, partyActorGuids, barkTriggerType, tags, keySuffix, null);
            }
        }

        private void QueueBarkTrigger(BarkTriggerType barkTriggerType, IReadOnlyList<string> tags)
        {
            QueueBarkTrigger(barkTriggerType, tags, null);
        }

        private void QueueBarkTrigger(uint actorGuid, BarkTriggerType barkTriggerType)
        {
            QueueBarkTrigger(actorGuid, barkTriggerType, null, null);
        }

        private void QueueBarkTrigger(uint performerActorGuid, uint targetActorGuid, BarkTriggerType barkTriggerType)
        {
            QueueBarkTrigger(performerActorGuid, targetActorGuid, barkTriggerType, null, null, null);
        }

        private void QueueBarkTrigger(uint actorGuid, BarkTriggerType barkTriggerType, string tag, string keySuffix)
        {
            // Self-directed trigger: the actor is both performer and target, with at most one tag.
            QueueBarkTrigger(actorGuid, actorGuid, barkTriggerType, tag, keySuffix, null);
        }

        private void QueueBarkTrigger(uint actorGuid, BarkTriggerType barkTriggerType, string tag, string keySuffix, BarkDisplayType displayTypeOverride)
        {
            QueueBarkTrigger(actorGuid, actorGuid, barkTriggerType, tag, keySuffix, displayTypeOverride);
        }

        private void QueueBarkTrigger(uint performerActorGuid, uint targetActorGuid, BarkTriggerType barkTriggerType, string tag, string keySuffix, BarkDisplayType displayTypeOverride)
        {
            // Copy the party actor guids so we can safely modify the list (which we would not be able to do otherwise because the list we would get is read-only; we could cast it, which would make this line shorter, but it would not be nice to do this).
            List<uint> partyActorGuids = new List<uint>(SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(RosterStatusType.PARTY));
            // Triggers involving no party member are dropped, such as one enemy critting another.
            // Performer and target are removed from the copy so the remaining members become
            // observers: party [A, B, C] with performer A and enemy target E leaves observers [B,
            // C].
            if (partyActorGuids.Contains(performerActorGuid) || partyActorGuids.Contains(targetActorGuid))
            {
                partyActorGuids.Remove(performerActorGuid);
                partyActorGuids.Remove(targetActorGuid);

                // A single tag is wrapped into a list, and a null tag passes the tags on as null.
                List<string> queuedTags = null;
                if (tag != null)
                {
                    queuedTags = new List<string>();
                    queuedTags.Add(tag);
                }
                QueueBarkTrigger(performerActorGuid, targetActorGuid, partyActorGuids, barkTriggerType, queuedTags, keySuffix, displayTypeOverride);
            }
        }

        private void QueueBarkTrigger(uint performerActorGuid, uint targetActorGuid, List<uint> observingActorGuids, BarkTriggerType barkTiggerType, IReadOnlyList<string> tags, string keySuffix, BarkDisplayType displayTypeOverride)
        {
            // Every definition for the trigger type is considered, and each one that passes the
            // tag filter queues separately, so one event can yield several entries.
            IReadOnlyList<BarkTriggerDefinition> barkTriggerDefinitions = LibraryBarkTrigger.LibraryBarkTriggerInstance.GetLibraryElementsByType(barkTiggerType);
            if (barkTriggerDefinitions != null)
            {
                foreach (BarkTriggerDefinition barkTriggerDefinition in barkTriggerDefinitions)
                {
                    bool allTagsMatch = true;
                    // Definitions without tags always pass; tagged ones pass only when
                    // ListUtils.ContainsAny returns true for their tags and the supplied tags.
                    if (barkTriggerDefinition.m_Tags.Count > 0)
                    {
                        allTagsMatch &= ListUtils.ContainsAny(barkTriggerDefinition.m_Tags, tags);
                    }
                    if (allTagsMatch)
                    {
                        QueueBarkTrigger(performerActorGuid, targetActorGuid, observingActorGuids, barkTriggerDefinition, keySuffix, displayTypeOverride);
                    }
                }
            }
        }

        private void QueueBarkTrigger(uint performerActorGuid, uint targetActorGuid, List<uint> observingActorGuids, BarkTriggerDefinition barkTriggerDefinition, string keySuffix, BarkDisplayType displayTypeOverride)
        {
            List<uint> partyActorGuids = new List<uint>();
            // The COUNT role is handled as no role at all, in which case only the performer can
            // speak, and only if it is in the roster.
            if (barkTriggerDefinition.m_RoleType != BarkRoleType.COUNT)
            {
                // Roster membership here is checked with GetIsActorInRoster, while the earlier
                // overloads filtered against the party guid list.
                bool isPerformerInParty = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetIsActorInRoster(performerActorGuid);
                bool isTargetInParty = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetIsActorInRoster(targetActorGuid);
                switch (barkTriggerDefinition.m_RoleType)
                {
                    case BarkRoleType.PERFORMER:
                        if (isPerformerInParty)
                        {
                            partyActorGuids.Add(performerActorGuid);
                        }
                        break;
                    case BarkRoleType.TARGET:
                        if (isTargetInParty)
                        {
                            partyActorGuids.Add(targetActorGuid);
                        }
                        break;
                    // Observing roles take the whole observer list, so every observer gets its own
                    // chance roll below; that list comes from the caller and is shared by all
                    // definitions of this trigger.
                    case BarkRoleType.OBSERVING_PERFORMER:
                        if (isPerformerInParty)
                        {
                            partyActorGuids = observingActorGuids;
                        }
                        break;
                    case BarkRoleType.OBSERVING_TARGET:
                        if (isTargetInParty)
                        {
                            partyActorGuids = observingActorGuids;
                        }
                        break;
                    default:
                        break;
                }
            }
            else if (SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetIsActorInRoster(performerActorGuid))
            {
                partyActorGuids.Add(performerActorGuid);
            }

            foreach (uint partyActorGuid in partyActorGuids)
            {
                // Each candidate rolls the definition's chance independently, and either test pref
                // forces the roll to pass. With chance 0.5 and three observers, anywhere from zero
                // to three entries can be queued.
                if (RandomContainer.CheckValue(RandomIdentifier.BARK, barkTriggerDefinition.m_Chance) || TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.HERO_TEST_BARK_TRIGGER_CHANCE) || TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.HERO_TEST_BARK_TRIGGER_MULTIPLE))
                {
                    ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(partyActorGuid);
                    // Dead actors are never queued.
                    if (actorInstance.IsLiving)
                    {
                        BarkTriggerQueueElement barkTriggerQueueElement = new BarkTriggerQueueElement(partyActorGuid, barkTriggerDefinition, keySuffix, displayTypeOverride);
                        QueueBarkTrigger(barkTriggerQueueElement);
                    }
                }
            }
        }

        /// <summary>
        /// Public entry point for prebuilt elements; no activity or living check happens here, and
        /// AttemptProcessTrigger repeats the living check when the entry is played.
        /// </summary>
        public void QueueBarkTrigger(BarkTriggerQueueElement barkTriggerQueueElement)
        {
            m_BarkTriggerQueue.Add(barkTriggerQueueElement);
            RedDebug.Log(TextBasedEditorPrefsBaseType.BARK_TAG, "Bark Trigger: Queing bark: [" + barkTriggerQueueElement.m_Key + "] on actor : [" + barkTriggerQueueElement.m_ActorGuid + "] with priority: [" + barkTriggerQueueElement.m_ProcessPriority + "]");
        }

        //------------
        // Bark Triggering

        /// <returns>True if a bark was played from the queue, false if not</returns>
        public bool AttemptProcessTrigger()
        {
            // Comparing B against A sorts by descending priority, so priorities 1, 5, 3 become 5,
            // 3, 1 and the highest one is popped first.
            int PriroritySortPredicate(BarkTriggerQueueElement barkTriggerQueueElementA, BarkTriggerQueueElement barkTriggerQueueElementB)
            {
                return barkTriggerQueueElementB.m_ProcessPriority.CompareTo(barkTriggerQueueElementA.m_ProcessPriority);
            }

            bool isBarkPlayed = false;
            // Only one bark shows at a time: nothing is processed while the spawner reports a
            // spawned bark, and queued entries wait for a later call.
            if (GetIsActive(isCombatGameModeValid: true) &&
                m_BarkTriggerQueue.Count > 0 &&
                !SingletonMonoBehaviour<BarkSpawnerSingleton>.Instance.GetIsBarkSpawned())
            {
                m_BarkTriggerQueue.Sort(PriroritySortPredicate);
                // The popped entry is consumed even if its actor has died since it was queued; in
                // that case the method returns false.
                BarkTriggerQueueElement processBarkTriggerQueueElement = ListUtils.PopFront(m_BarkTriggerQueue);
                ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(processBarkTriggerQueueElement.m_ActorGuid);
                if (actorInstance.IsLiving)
                {
                    // The key cascades from the bark prefix, the entry's key and the speaker's
                    // actor data id, and the bark is triggered as instant with the entry's display
                    // type and source.
                    string locKey = LocalizationCascadingLookup.GetLocKey(BARK_TRIGGER_PREFIX_ID, processBarkTriggerQueueElement.m_Key, actorInstance.ActorDataId);
                    EventBark.Trigger(processBarkTriggerQueueElement.m_ActorGuid, locKey, processBarkTriggerQueueElement.m_DisplayType, isInstant: true, processBarkTriggerQueueElement.m_SourceType, processBarkTriggerQueueElement.m_SourceId);
                    RedDebug.Log(TextBasedEditorPrefsBaseType.BARK_TAG, "Bark Trigger: Processing bark: [" + processBarkTriggerQueueElement.m_Key + "] on actor : [" + processBarkTriggerQueueElement.m_ActorGuid + "]");
                    // After playing, only limit - 1 further entries of the same trigger type
                    // survive. Because the queue was just sorted, the kept ones have the highest
                    // priority: limit 2 with three more queued STALL entries keeps the first and
                    // removes two, and limit 1 removes them all. The multiple test pref disables
                    // trimming.
                    if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.HERO_TEST_BARK_TRIGGER_MULTIPLE) && processBarkTriggerQueueElement.m_Limit > 0)
                    {
                        int numberToKeep = processBarkTriggerQueueElement.m_Limit - 1;
                        m_BarkTriggerQueue.RemoveAll((BarkTriggerQueueElement barkTickTriggerQueueElement) =>
                        {
                            bool isRemove = false;
                            if (barkTickTriggerQueueElement.m_TriggerType == processBarkTriggerQueueElement.m_TriggerType)
                            {
                                // We have a limit and we have made it through the required elements.
                                if (numberToKeep > 0)
                                {
                                    numberToKeep--;
                                }
                                else
                                {
                                    isRemove = true;
                                }
                            }
                            return isRemove;
                        });
                    }

                    // True only when an entry was actually triggered.
                    isBarkPlayed = true;
                }
            }

            return isBarkPlayed;
        }

        public void ClearBarkTriggerQueue()
        {
            // Drops all pending entries without playing them.
            m_BarkTriggerQueue.Clear();
        }

        /// <summary>
        /// Decides whether barks may be queued or played in the current game mode. Driving requires
        /// the map to be in its DRIVING state, combat returns the argument (every caller here
        /// passes true), the inn is always active, and any other mode is inactive.
        /// </summary>
        bool GetIsActive(bool isCombatGameModeValid)
        {
            bool isActive = false;
            if (GameModeMgr.CurrentMode == GameModeType.DRIVING)
            {
                isActive = (SingletonMonoBehaviour<MapMgrBhv>.Instance.CurrentState == MapMgrBhv.MapState.DRIVING);
            }
            else if (GameModeMgr.CurrentMode == GameModeType.COMBAT)
            {
                isActive = isCombatGameModeValid;
            }
            else if (GameModeMgr.CurrentMode == GameModeType.INN)
            {
                isActive = true;
            }

            return isActive;
        }
    }
}

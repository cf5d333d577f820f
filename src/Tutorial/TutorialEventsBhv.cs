/*
 * Turns gameplay events into tutorial prompts by raising EventTutorialTypeTriggered with a
 * TutorialType when a condition is met. Start subscribes one handler per event type and OnDestroy
 * removes them all. Most handlers read the event together with run, profile, actor library and
 * rules singletons, compare the values with TutorialRules limits, and fire at once. A few handlers
 * share state: the visited-node counter feeds node completion, the cached battle result and the
 * queued tutorials wait for the next game mode entry, and the cached story type is read by a
 * delayed callback. A profile change resets the counters and drops anything still queued.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Affinity;
using Assets.Code.Affinity.Events;
using Assets.Code.Audio;
using Assets.Code.Boss.Events;
using Assets.Code.Campaign;
using Assets.Code.Combat;
using Assets.Code.Combat.Events;
using Assets.Code.Dot;
using Assets.Code.Dot.Events;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Inn;
using Assets.Code.Inn.Events;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Library;
using Assets.Code.Loot;
using Assets.Code.Map.Events;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Generation.Route;
using Assets.Code.Map.RoadEvents;
using Assets.Code.Math;
using Assets.Code.Profile;
using Assets.Code.Profile.Events;
using Assets.Code.Rules;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.Skill.Events;
using Assets.Code.Story;
using Assets.Code.Story.Events;
using Assets.Code.Token.Events;
using Assets.Code.Tutorial.Events;
using Assets.Code.Utils;
using RedExternal;
using UnityEngine;

namespace Assets.Code.Tutorial
{
    /// <summary>
    /// Besides its event handlers, this component gets the two game-mode entry callbacks from its
    /// interfaces, so some tutorials are decided at mode transitions rather than inside event
    /// handlers.
    /// </summary>
    public class TutorialEventsBhv : MonoBehaviour,
        IGameModeEnterStart,
        IGameModeEnterComplete
    {
        /// <summary>
        /// Counts nodes reached outside START sub-type biomes whose exit bark type is not None and
        /// that are not GATE nodes. It is reset to zero when a biome title stops displaying and
        /// when the profile changes, and node completion compares it with m_drivingInfoViewLimit.
        /// </summary>
        private int m_typicalBiomeVisitedNodeCount;

        /// <summary>
        /// Typical-biome count from the last EventRunEnded. The inn handler reads it for the
        /// RADIANT_FLAME check, and only a profile change resets it, so it carries over into the
        /// following run.
        /// </summary>
        private int m_prevRunCompletedTypicalBiomeCount;

        /// <summary>
        /// Last battle result, kept until the next entry into DRIVING straight from RESULTS, which
        /// reads its loot and then sets it back to null.
        /// </summary>
        private BattleResult m_battleResult;

        /// <summary>
        /// Inventory tutorials held back while the current mode is RESULTS. They are fired and
        /// cleared at the start of the next game mode entry, or dropped on a profile change.
        /// </summary>
        private List<TutorialType> m_queuedGameModeChangeTutorials;

        /// <summary>
        /// Story type from the most recent EventStoryTriggered seen while the active biome was
        /// valid. It is read one second after a story reaches CHOOSE and is never cleared, so it
        /// holds its value until the next such trigger.
        /// </summary>
        private StoryType m_cachedStoryType;

        /// <summary>
        /// The queue is created in Awake so it already exists before Start subscribes handlers that
        /// may add to or clear it.
        /// </summary>
        private void Awake()
        {
            m_queuedGameModeChangeTutorials = new List<TutorialType>();
        }

        private void Start()
        {
            // Subscribing here and unsubscribing in OnDestroy keeps the listener set tied to this
            // object's lifetime.
            AddListeners();
        }

        private void OnDestroy()
        {
            RemoveListeners();
        }

        private void AddListeners()
        {
            // Actor death is registered with priority 100, unlike the -1000 used for every other
            // event below.
            EventManager.AddListener<EventActorDeath>(HandleEventActorDeath, false, 100);

            //# Later subscribers so all other game logic occurs before we use that result to trigger tutorials
            EventManager.AddListener<EventActorHealthDamage>(HandleEventActorHealthDamage, false, -1000);
            EventManager.AddListener<EventActorStatusChanged>(HandleEventActorStatusChanged, false, -1000);
            EventManager.AddListener<EventAffinityConnectionLeaningChange>(HandleEventAffinityConnectionLeaningChange, false, -1000);
            EventManager.AddListener<EventBattleResult>(HandleEventBattleResult, false, -1000);
            EventManager.AddListener<EventBattleStartRound>(HandleEventBattleStartRound, false, -1000);
            EventManager.AddListener<EventBattleStateChanged>(HandleEventBattleStateChanged, false, -1000);
            EventManager.AddListener<EventBiomeTitleStateChanged>(HandleEventBiomeTitleStateChanged, false, -1000);
            EventManager.AddListener<EventCurrentProfileChanged>(HandleEventCurrentProfileChanged, false, -1000);
            EventManager.AddListener<EventDotAdded>(HandleEventDotAdded, false, -1000);
            EventManager.AddListener<EventExecuteNodeCompleted>(HandleEventExecuteNodeCompleted, false, -1000);
            EventManager.AddListener<EventExecuteRoadEventStarted>(HandleEventExecuteRoadEventStarted, false, -1000);
            EventManager.AddListener<EventInnStateChanged>(HandleEventInnStateChanged, false, -1000);
            EventManager.AddListener<EventIntersectionCalculatedChoices>(HandleEventIntersectionCalculatedChoices, false, -1000);
            EventManager.AddListener<EventInventoryItemQtyChange>(HandleEventInventoryItemQtyChange, false, -1000);
            EventManager.AddListener<EventProfileUnlock>(HandleEventProfileUnlock, false, -1000);
            EventManager.AddListener<EventRunEnded>(HandleEventRunEnded, false, -1000);
            EventManager.AddListener<EventRunValueChanged>(HandleEventRunValueChanged, false, -1000);
            EventManager.AddListener<EventReachedNode>(HandleEventReachedNode, false, -1000);
            EventManager.AddListener<EventSelectBoss>(HandleEventSelectBoss, false, -1000);
            EventManager.AddListener<EventSkillFinalizeResults>(HandleEventSkillFinalizeResults, false, -1000);
            EventManager.AddListener<EventStoryStateChanged>(HandleEventStoryStateChanged, false, -1000);
            EventManager.AddListener<EventStoryTriggered>(HandleEventStoryTriggered, false, -1000);
            EventManager.AddListener<EventStressDamage>(HandleEventStressDamage, false, -1000);
            EventManager.AddListener<EventTokenAdded>(HandleEventTokenAdded, false, -1000);
        }

        /// <summary>
        /// Must list the same event types and handlers as AddListeners so that every subscription
        /// made in Start is removed when the object is destroyed.
        /// </summary>
        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventActorDeath>(HandleEventActorDeath);
            EventManager.RemoveListener<EventActorHealthDamage>(HandleEventActorHealthDamage);
            EventManager.RemoveListener<EventActorStatusChanged>(HandleEventActorStatusChanged);
            EventManager.RemoveListener<EventAffinityConnectionLeaningChange>(HandleEventAffinityConnectionLeaningChange);
            EventManager.RemoveListener<EventBattleResult>(HandleEventBattleResult);
            EventManager.RemoveListener<EventBattleStartRound>(HandleEventBattleStartRound);
            EventManager.RemoveListener<EventBattleStateChanged>(HandleEventBattleStateChanged);
            EventManager.RemoveListener<EventBiomeTitleStateChanged>(HandleEventBiomeTitleStateChanged);
            EventManager.RemoveListener<EventCurrentProfileChanged>(HandleEventCurrentProfileChanged);
            EventManager.RemoveListener<EventDotAdded>(HandleEventDotAdded);
            EventManager.RemoveListener<EventExecuteNodeCompleted>(HandleEventExecuteNodeCompleted);
            EventManager.RemoveListener<EventExecuteRoadEventStarted>(HandleEventExecuteRoadEventStarted);
            EventManager.RemoveListener<EventInnStateChanged>(HandleEventInnStateChanged);
            EventManager.RemoveListener<EventIntersectionCalculatedChoices>(HandleEventIntersectionCalculatedChoices);
            EventManager.RemoveListener<EventInventoryItemQtyChange>(HandleEventInventoryItemQtyChange);
            EventManager.RemoveListener<EventProfileUnlock>(HandleEventProfileUnlock);
            EventManager.RemoveListener<EventRunEnded>(HandleEventRunEnded);
            EventManager.RemoveListener<EventRunValueChanged>(HandleEventRunValueChanged);
            EventManager.RemoveListener<EventReachedNode>(HandleEventReachedNode);
            EventManager.RemoveListener<EventSelectBoss>(HandleEventSelectBoss);
            EventManager.RemoveListener<EventSkillFinalizeResults>(HandleEventSkillFinalizeResults);
            EventManager.RemoveListener<EventStoryStateChanged>(HandleEventStoryStateChanged);
            EventManager.RemoveListener<EventStoryTriggered>(HandleEventStoryTriggered);
            EventManager.RemoveListener<EventStressDamage>(HandleEventStressDamage);
            EventManager.RemoveListener<EventTokenAdded>(HandleEventTokenAdded);
        }

        //# Would be better to listen to the events themselves, but needed  ordering is complicated and can split both logic apart into different places.
        //# Other tutorial triggers may rely on checking the state of settings in prior game mode states.
        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            // Queued inventory tutorials fire first, so they come before any tutorial this mode
            // change adds below.
            foreach (TutorialType tutorialType in m_queuedGameModeChangeTutorials)
            {
                EventTutorialTypeTriggered.Trigger(tutorialType);
            }
            // Clearing after the loop makes each queued tutorial fire exactly once.
            m_queuedGameModeChangeTutorials.Clear();

            // The previous mode lets the DRIVING branch tell a return from battle results apart
            // from other entries.
            GameModeType previousGameModeType = Singleton<GameModeMgr>.Instance.GetPreviousMode();

            if (enteringGameMode == GameModeType.DRIVING)
            {
                // The cached result is used only when DRIVING is entered straight from RESULTS. It
                // is cleared even when the loot list is empty, so a later entry cannot reuse an
                // old battle.
                if (previousGameModeType == GameModeType.RESULTS
                    && m_battleResult != null)
                {
                    // For example, a result with two loot rewards fires INVENTORY_INTRO, while a
                    // result with an empty loot list fires nothing.
                    if (!ListUtils.IsEmpty(m_battleResult.m_LootRewards))
                    {
                        EventTutorialTypeTriggered.Trigger(TutorialType.INVENTORY_INTRO);
                    }
                    m_battleResult = null;
                }
            }
            else if (enteringGameMode == GameModeType.HERO_SELECT)
            {
                EventTutorialTypeTriggered.Trigger(TutorialType.PARTY_INTRO);
            }
            else if (enteringGameMode == GameModeType.ALTAR_OF_HOPE)
            {
                EventTutorialTypeTriggered.Trigger(TutorialType.ALTAR);
            }
        }

        //# Would be better to listen to the events themselves, but needed  ordering is complicated and can split both logic apart into different places.
        //# Other tutorial triggers may rely on checking the state of settings in prior game mode states.
        public void OnGameModeEnterComplete(GameModeType enteringGameMode, bool isLoad)
        {
            // This check runs on entry completion rather than entry start, so run state set up
            // during the EMBARK transition is already available.
            if (enteringGameMode == GameModeType.EMBARK)
            {
                // Without a RunBhv instance there is no affinity manager to inspect, so the method
                // returns before touching RunBhv.Instance.
                if (!SingletonMonoBehaviour<RunBhv>.HasInstance(false))
                {
                    return;
                }

                //# Check for any relationship
                AffinityManager affinityManager = SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager;
                int connectionCount = affinityManager.GetNumberOfConnections();
                bool hasConnectionWithRelationship = false;
                // Connections are scanned by index and the loop stops at the first one that is
                // non-null, active and has either a calculated or a current relationship. Null and
                // inactive connections are skipped.
                for (int connectionIndex = 0; connectionIndex < connectionCount; connectionIndex++)
                {
                    AffinityConnection connection = affinityManager.GetConnectionAtIndex(connectionIndex);
                    if (connection != null
                        && connection.IsActive
                        && (connection.GetHasCalculatedRelationship() || connection.GetHasCurrentRelationship()))
                    {
                        hasConnectionWithRelationship = true;
                        break;
                    }
                }

                // The tutorial fires once no matter how many connections qualify.
                if (hasConnectionWithRelationship)
                {
                    EventTutorialTypeTriggered.Trigger(TutorialType.RELATIONSHIP_FORMATION);
                }
            }
        }


        private void HandleEventActorDeath(EventActorDeath evt)
        {
            // The dying actor is looked up by guid in the actor library. A missing entry logs a
            // warning and ends the handler.
            ActorInstance hero = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(evt.m_DyingActorGuid);
            if (hero == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.GAME_TAG,
                    $"Couldn't get {nameof(ActorInstance)} {evt.m_DyingActorGuid} for hero death tutorial.", gameObject);
                return;
            }
            // Deaths of non-hero actors are ignored and logged at normal level, and so are hero
            // deaths during hero story combat.
            if (!AudioConditionUtils.IsHero(hero))
            {
                RedDebug.Log(TextBasedEditorPrefsBaseType.GAME_TAG,
                    $"Ignoring actor death tutorial trigger since \"{hero.ActorDataId}\" is not a hero.", gameObject);
                return;
            }
            if (AudioConditionUtils.IsHeroStoryCombat)
            {
                RedDebug.Log(TextBasedEditorPrefsBaseType.GAME_TAG,
                    $"Ignoring actor death tutorial trigger for \"{hero.ActorDataId}\" in hero story combat.", gameObject);
                return;
            }

            // Fires only for a hero that was found in the library and died outside hero story
            // combat.
            EventTutorialTypeTriggered.Trigger(TutorialType.HERO_DEATH);
        }

        private void HandleEventActorHealthDamage(EventActorHealthDamage evt)
        {
            // The tutorial applies only when the damage calculation exists and its deaths door
            // result is TOKEN. Every other result returns early.
            ActorHealthDamageCalculation healthDamageCalculation = evt.m_HealthDamageCalculation;
            if (healthDamageCalculation == null
                || healthDamageCalculation.m_DeathsDoorCalculationResult != DeathsDoorCalculationResult.TOKEN)
            {
                return;
            }

            ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(evt.m_ActorGuid);
            // Only enemy actors count here, so the same deaths door result on a hero fires nothing
            // from this handler.
            if (!AudioConditionUtils.IsEnemy(actor))
            {
                return;
            }

            EventTutorialTypeTriggered.Trigger(TutorialType.MONSTER_DEATHS_DOOR);
        }

        private void HandleEventActorStatusChanged(EventActorStatusChanged evt)
        {
            // Requires all three conditions: the status is DEATHS_DOOR, it has just become active,
            // and the library actor for the guid is a hero. Both tutorials then fire, DEATHS_DOOR
            // first.
            if (evt.m_ActorStatusType == ActorStatusType.DEATHS_DOOR
                && evt.m_IsActive
                && AudioConditionUtils.IsHero(SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(evt.m_ActorGuid)))
            {
                EventTutorialTypeTriggered.Trigger(TutorialType.DEATHS_DOOR);
                EventTutorialTypeTriggered.Trigger(TutorialType.PASSING_HEAL);
            }
        }

        private void HandleEventAffinityConnectionLeaningChange(EventAffinityConnectionLeaningChange evt)
        {
            // The check uses the distance from the rules' starting leaning in either direction.
            // For example, with a start of 50 and a limit of 20, a leaning of 30 or of 70 gives 20
            // and fires, while 60 gives 10 and does not.
            AffinityRules affinityRules = Assets.Code.Rules.RulesManager.GetRules<AffinityRules>();
            TutorialRules tutorialRules = RulesManager.GetRules<TutorialRules>();
            int startingLeaning = affinityRules.m_LeaningStart;

            if (Mathf.Abs(evt.m_Connection.GetLeaning() - startingLeaning) >= tutorialRules.m_affinityTutorialLimit)
            {
                EventTutorialTypeTriggered.Trigger(TutorialType.AFFINITY_INTRO);
            }
        }

        private void HandleEventBattleResult(EventBattleResult evt)
        {
            // Only stored here. OnGameModeEnterStart reads it when the game moves on to DRIVING.
            m_battleResult = evt.m_BattleResult;
        }

        private void HandleEventBattleStartRound(EventBattleStartRound evt)
        {
            // TOKEN_VIEW is limited to START sub-type biomes and needs both limits met. With a
            // combat limit of 2 and a round limit of 3, the third round of the second combat
            // fires, but the third round of the first combat does not.
            if (RunBhv.ActiveBiome.m_SubType == BiomeSubType.START)
            {
                RunManager runManager = SingletonMonoBehaviour<RunBhv>.Instance.RunManager;
                TutorialRules tutorialRules = RulesManager.GetRules<TutorialRules>();
                bool isPassLimit = runManager.CombatCount >= tutorialRules.m_academicViewCombatLimit;
                bool isRoundLimit = evt.m_Round >= tutorialRules.m_academicViewRoundLimit;
                if (isPassLimit && isRoundLimit)
                {
                    EventTutorialTypeTriggered.Trigger(TutorialType.TOKEN_VIEW);
                }
            }

            //# Boss Ordainment
            bool hasBossModifier = false;
            // Every ActorInstance in the library is scanned, and the scan stops at the first actor
            // on team index 1 that has a boss modifier.
            int actorCount = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetNumberOfLibraryElements();
            for (int actorIndex = 0; actorIndex < actorCount; actorIndex++)
            {
                ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElementAtIndex(actorIndex);
                if (actor.TeamIndex == 1
                    && actor.BossModifier != null)
                {
                    hasBossModifier = true;
                    break;
                }
            }
            // This check runs at the start of every round, so ORDAINMENT is requested again on
            // each round while such an actor exists.
            if (hasBossModifier)
            {
                EventTutorialTypeTriggered.Trigger(TutorialType.ORDAINMENT);
            }
        }

        private void HandleEventBattleStateChanged(EventBattleStateChanged evt)
        {
            // Only the move into BEFORE_TURN is acted on. The two checks are independent, so one
            // state change can fire both tutorials.
            if (evt.m_ToBattleState == BattleState.BEFORE_TURN)
            {
                if (RunBhv.ActiveBiome.m_SubType == BiomeSubType.START)
                {
                    EventTutorialTypeTriggered.Trigger(TutorialType.COMBAT_INTRO);
                }

                // A non-null current battle modifier on the combat singleton is what fires
                // BATTLE_ADVANTAGES.
                if (SingletonMonoBehaviour<CombatBhv>.Instance.CurrentBattleModifier != null)
                {
                    EventTutorialTypeTriggered.Trigger(TutorialType.BATTLE_ADVANTAGES);
                }
            }
        }

        private void HandleEventBiomeTitleStateChanged(EventBiomeTitleStateChanged evt)
        {
            // Acts when the biome title stops displaying. The message chosen depends on whether
            // the active biome is the START sub-type.
            if (!evt.m_isDisplaying)
            {
                if (RunBhv.ActiveBiome.m_SubType == BiomeSubType.START)
                {
                    EventTutorialTypeTriggered.Trigger(TutorialType.ROSTER_ARRANGEMENT);
                }
                else
                {
                    EventTutorialTypeTriggered.Trigger(TutorialType.HOW_TO_OPEN_MINIMAP);
                }
                // The node counter restarts here, so DRIVING_INFO_VIEW counts nodes from the
                // moment the current biome's title closes.
                m_typicalBiomeVisitedNodeCount = 0;
            }
        }

        private void HandleEventCurrentProfileChanged(EventCurrentProfileChanged evt)
        {
            // Per-profile state is reset and pending queued tutorials are dropped, so nothing
            // earned under the old profile fires for the new one.
            m_prevRunCompletedTypicalBiomeCount = 0;
            m_typicalBiomeVisitedNodeCount = 0;
            m_queuedGameModeChangeTutorials.Clear();
        }

        private void HandleEventDotAdded(EventDotAdded evt)
        {
            // Fires only when a damage-over-time effect, one that is not a heal-over-time, lands
            // on an enemy.
            ActorInstance actor = evt.m_Actor;
            DotDefinition dotDefinition = evt.m_DotDefinition;
            if (AudioConditionUtils.IsEnemy(actor) && !dotDefinition.IsHoT)
            {
                EventTutorialTypeTriggered.Trigger(TutorialType.DOTS);
            }
        }

        private void HandleEventExecuteNodeCompleted(EventExecuteNodeCompleted evt)
        {
            // The loop stops at the first party actor whose HpPercent is strictly below the rules
            // limit. An actor exactly at the limit does not count.
            bool hasPartyTakingDamage = false;
            TutorialRules tutorialRules = RulesManager.GetRules<TutorialRules>();
            foreach (ActorInstance partyActor in SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetPartyActors())
            {
                if (partyActor.HpPercent < tutorialRules.m_drivingHealingPercentLimit)
                {
                    hasPartyTakingDamage = true;
                    break;
                }
            }
            if (hasPartyTakingDamage)
            {
                EventTutorialTypeTriggered.Trigger(TutorialType.DRIVING_HEALING);
            }
            // Compares the count of nodes visited in this typical biome, kept by
            // HandleEventReachedNode, with the info-view limit. Once it is reached, every later
            // completed node fires again.
            if (m_typicalBiomeVisitedNodeCount >= tutorialRules.m_drivingInfoViewLimit)
            {
                EventTutorialTypeTriggered.Trigger(TutorialType.DRIVING_INFO_VIEW);
            }
        }

        private void HandleEventExecuteRoadEventStarted(EventExecuteRoadEventStarted evt)
        {
            // Only ROUTE road events are handled. Their id is looked up as a RouteDefinition to
            // get the route type.
            if (evt.m_RoadEventCategory == RoadEventCategory.ROUTE)
            {
                RouteType routeType = SingletonMonoBehaviour<Library<string, RouteDefinition>>.Instance.GetLibraryElement(evt.m_RoadEventId).m_RouteType;
                // Route types other than the three mapped below leave this null, so nothing fires
                // for them.
                TutorialType routeTutorialType = null;
                if (routeType == RouteType.ROUGH_PATCH)
                {
                    routeTutorialType = TutorialType.ROUTE_ROUGH;
                }
                else if (routeType == RouteType.HAZARD)
                {
                    routeTutorialType = TutorialType.ROUTE_HAZARDS;
                }
                else if (routeType == RouteType.OBLIVION_TEAR)
                {
                    routeTutorialType = TutorialType.ROUTE_DOOM;
                }
                    
                if (routeTutorialType != null)
                {
                    EventTutorialTypeTriggered.Trigger(routeTutorialType);
                }
            }
        }

        private void HandleEventInnStateChanged(EventInnStateChanged evt)
        {
            //# At the very beginning, so intro triggers adjacent to the event will occur
            if (evt.m_ToInnState == InnState.WAIT_ON_PLAYER)
            {
                RunManager runManager = SingletonMonoBehaviour<RunBhv>.Instance.RunManager;
                TutorialRules tutorialRules = RulesManager.GetRules<TutorialRules>();

                // InnCount is compared with the intro limit using >=, so every inn visit at or
                // past the limit fires INN_INTRO again.
                if (runManager.InnCount >= tutorialRules.m_innIntroLimit)
                {
                    EventTutorialTypeTriggered.Trigger(TutorialType.INN_INTRO);
                }

                // Which biome-specific tutorial fires depends on the active biome. Biomes other
                // than VALLEY_INTRO and VALLEY add nothing.
                BiomeType biomeType = RunBhv.ActiveBiome;
                if (biomeType == BiomeType.VALLEY_INTRO)
                {
                    EventTutorialTypeTriggered.Trigger(TutorialType.DEATH_AND_RUN_END_INTRO);
                }
                else if (biomeType == BiomeType.VALLEY)
                {
                    // RADIANT_FLAME needs both a positive run end streak on the current profile
                    // and at least one typical biome completed in the previous run, as recorded by
                    // HandleEventRunEnded.
                    bool hasRunEndStreak = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().GetRunEndStreak(false) > 0;
                    bool hasCompletedTypicalBiome = m_prevRunCompletedTypicalBiomeCount > 0;
                    if (hasRunEndStreak && hasCompletedTypicalBiome)
                    {
                        EventTutorialTypeTriggered.Trigger(TutorialType.RADIANT_FLAME);
                    }
                }
            }
        }

        private void HandleEventIntersectionCalculatedChoices(EventIntersectionCalculatedChoices evt)
        {
            // An intersection with one path fires nothing. Two or more paths fire ROUTE_CHOICE.
            if (evt.m_pathCount > 1)
            {
                EventTutorialTypeTriggered.Trigger(TutorialType.ROUTE_CHOICE);
            }
        }

        private void HandleEventInventoryItemQtyChange(EventInventoryItemQtyChange evt)
        {
            //# Cannot filter on this in the Tutorial DB because these are dynamically created as needed, so they data is not preset, see other places as well
            if (!SingletonMonoBehaviour<RunBhv>.HasInstance(false) || !RunBhv.Instance.IsRunStarted)
            {
                return;
            }

            // Only quantity increases are considered. Removals fall through without effect.
            if (evt.IsAdd)
            {
                // The mode is read once per event. While on the RESULTS screen, tutorials go into
                // the queue to be fired at the next mode entry; otherwise they fire at once.
                bool shouldQueueTrigger = GameModeMgr.CurrentMode == GameModeType.RESULTS;
                void maybeQueueTutorial(TutorialType tutorialType)
                {
                    if (shouldQueueTrigger)
                    {
                        m_queuedGameModeChangeTutorials.Add(tutorialType);
                    }
                    else
                    {
                        EventTutorialTypeTriggered.Trigger(tutorialType);
                    }
                }

                ItemInventory playerInventory = SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory;

                // Changes to any inventory other than the run's player inventory are ignored.
                if (evt.m_inventory == playerInventory)
                {
                    TutorialRules tutorialRules = RulesManager.GetRules<TutorialRules>();

                    // The float cast avoids integer division. For example, 9 filled slots out of
                    // 12 gives 0.75, which fires INVENTORY_FULL if the limit is 0.75 or lower, and
                    // Clamp01 keeps the ratio at most 1.
                    if (Mathf.Clamp01((float)playerInventory.GetNumberOfFilledSlots() / playerInventory.GetNumberOfTotalSlots()) >= tutorialRules.m_inventoryFullPercentLimit)
                    {
                        maybeQueueTutorial(TutorialType.INVENTORY_FULL);
                    }

                    ItemDefinition itemDef = evt.m_itemDef;
                    // Which tutorial fires is decided by item type. Only CURRENCY, COMBAT, TRINKET
                    // and STAGE_COACH_UPGRADE items map to one.
                    if (itemDef.m_type == ItemType.CURRENCY)
                    {
                        InventoryRules inventoryRules = RulesManager.GetRules<InventoryRules>();
                        // Gold is found by comparing the definition with the rules' GOLD entry,
                        // and renown by a subtype key of "faction". Gold is checked first, so an
                        // item matching both fires only RELICS.
                        bool isGold = itemDef == inventoryRules.GOLD;
                        bool isRenown = itemDef.SubType != null && itemDef.SubType.IsKeyEqual("faction");

                        if (isGold)
                        {
                            maybeQueueTutorial(TutorialType.RELICS);
                        }
                        else if (isRenown)
                        {
                            maybeQueueTutorial(TutorialType.BAUBLES);
                        }
                    }
                    else if (itemDef.m_type == ItemType.COMBAT)
                    {
                        maybeQueueTutorial(TutorialType.COMBAT_ITEMS);
                    }
                    else if (itemDef.m_type == ItemType.TRINKET)
                    {
                        // A trinket queues or fires two tutorials, part one before part two.
                        maybeQueueTutorial(TutorialType.TRINKETS_P1);
                        maybeQueueTutorial(TutorialType.TRINKETS_P2);
                    }
                    else if (itemDef.m_type == ItemType.STAGE_COACH_UPGRADE)
                    {
                        maybeQueueTutorial(TutorialType.STAGECOACH_ITEMS);
                    }
                }
            }
        }

        private void HandleEventProfileUnlock(EventProfileUnlock evt)
        {
            string unlockContainerId = evt.m_UnlockContainerId;
            // A null or empty container id returns early, before the substring test.
            if (string.IsNullOrEmpty(unlockContainerId))
            {
                return;
            }
            // This is a substring match, so any container id that contains "infernal_flame" fires
            // INFERNAL_FLAMES.
            if (unlockContainerId.Contains("infernal_flame"))
            {
                EventTutorialTypeTriggered.Trigger(TutorialType.INFERNAL_FLAMES);
            }
        }

        private void HandleEventRunEnded(EventRunEnded evt)
        {
            // Saved for the inn check in a later run. This is the only place that writes a
            // non-zero value.
            m_prevRunCompletedTypicalBiomeCount = evt.m_BiomeTypicalCount;
        }

        private void HandleEventRunValueChanged(EventRunValueChanged evt)
        {
            // True only on the change that first reaches the threshold from below. With a
            // threshold of 5, a move from 4 to 5 or from 3 to 8 returns true, but 5 to 6 returns
            // false.
            static bool didCrossAboveThreshold(int current, int previous, int threshold)
            {
                return current >= threshold && previous < threshold;
            }
            // The mirror test for falling. With a threshold of 0, a move from 1 to 0 or from 3 to
            // -2 returns true, but 0 to -1 returns false.
            static bool didCrossBelowThreshold(int current, int previous, int threshold)
            {
                return current <= threshold && previous > threshold;
            }

            RunValueType runValueType = evt.m_RunValueType;
            // Both values are rounded to integers before any comparison, so fractional changes
            // that round to the same integer count as no change.
            int currentValue = MathUtils.RoundToInt(evt.m_CurrentValue);
            int previousValue = MathUtils.RoundToInt(evt.m_PreviousValue);
            TutorialRules tutorialRules = RulesManager.GetRules<TutorialRules>();
            if (runValueType == RunValueType.HERO_UPGRADE_POINTS)
            {
                // Any increase in hero upgrade points fires MASTERY_POINTS. Decreases and
                // unchanged values do not.
                if (currentValue > previousValue)
                {
                    EventTutorialTypeTriggered.Trigger(TutorialType.MASTERY_POINTS);
                }
            }
            else if (runValueType == RunValueType.DOOM)
            {
                bool isDoomIntro = didCrossAboveThreshold(currentValue, previousValue, tutorialRules.m_doomTutorialLimit);
                // MAX_DOOM needs a reset event that lands on 0 from exactly one below the max
                // limit. With a max limit of 10, a reset from 9 to 0 fires, but a reset from 8
                // does not.
                bool isResetToZero = evt.m_IsReset && currentValue == 0 && previousValue == tutorialRules.m_doomMaxTutorialLimit - 1;

                if (isDoomIntro)
                {
                    EventTutorialTypeTriggered.Trigger(TutorialType.DOOM_INTRO);
                }
                if (isResetToZero)
                {
                    EventTutorialTypeTriggered.Trigger(TutorialType.MAX_DOOM);
                }
            }
            else if (runValueType == RunValueType.STAGE_COACH_ARMOR || runValueType == RunValueType.STAGE_COACH_WHEELS)
            {
                // Fires when armor or wheels drop from a positive value to zero or below, for
                // example from 2 to 0.
                if (didCrossBelowThreshold(currentValue, previousValue, 0))
                {
                    EventTutorialTypeTriggered.Trigger(TutorialType.URGENT_REPAIRS);
                }
            }
            else if (runValueType == RunValueType.TORCH)
            {
                // The three thresholds are tested separately, so one large drop can cross several
                // at once. With limits of 50, 25 and 0, a drop from 60 to 20 fires TORCH_INTRO and
                // then LOW_TORCH.
                bool didCrossBasicsLimit = didCrossBelowThreshold(currentValue, previousValue, tutorialRules.m_torchBasicsTutorialLimit);
                bool didCrossLowLimit = didCrossBelowThreshold(currentValue, previousValue, tutorialRules.m_lowTorchTutorialLimit);
                bool didCrossZeroLimit = didCrossBelowThreshold(currentValue, previousValue, tutorialRules.m_noTorchTutorialLimit);

                if (didCrossBasicsLimit)
                {
                    EventTutorialTypeTriggered.Trigger(TutorialType.TORCH_INTRO);
                }
                if (didCrossLowLimit)
                {
                    EventTutorialTypeTriggered.Trigger(TutorialType.LOW_TORCH);
                }
                if (didCrossZeroLimit)
                {
                    EventTutorialTypeTriggered.Trigger(TutorialType.TORCH_DROP_TO_0);
                }
            }
        }

        private void HandleEventReachedNode(EventReachedNode evt)
        {
            NodeType nodeType = evt.m_NodeType;
            // In START sub-type biomes only BRIDGE and BOSS_SELECT nodes add a tutorial here, and
            // these nodes do not advance the visited-node counter.
            if (RunBhv.ActiveBiome.m_SubType == BiomeSubType.START)
            {
                if (nodeType == NodeType.BRIDGE)
                {
                    EventTutorialTypeTriggered.Trigger(TutorialType.HEROES_INTRO);
                }
                else if (nodeType == NodeType.BOSS_SELECT)
                {
                    // BOSSES fires only for a profile with at least one recorded boss victory.
                    bool hasMinimumBossVictories = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().GetBossVictoryTotalCount() > 0;
                    if (hasMinimumBossVictories)
                    {
                        EventTutorialTypeTriggered.Trigger(TutorialType.BOSSES);
                    }
                }
            }
            else if (nodeType.m_nodeExitBarkType != NodeExitBarkType.None
                     && nodeType != NodeType.GATE)
            {
                EventTutorialTypeTriggered.Trigger(TutorialType.LOCATIONS_INTRO);
                m_typicalBiomeVisitedNodeCount++;
            }

            // These node-specific tutorials are checked in every biome, in addition to the
            // biome-based checks above.
            if (nodeType == NodeType.GUARDIAN)
            {
                // CULTIST_ENCOUNTER can also be fired from the story handler when a CULTIST story
                // reaches CHOOSE.
                EventTutorialTypeTriggered.Trigger(TutorialType.CULTIST_ENCOUNTER);
            }
            else if (nodeType == NodeType.HOSPITAL)
            {
                EventTutorialTypeTriggered.Trigger(TutorialType.FIELD_HOSPITAL_LOCATION);
            }
            else if (nodeType == NodeType.STORE)
            {
                EventTutorialTypeTriggered.Trigger(TutorialType.HOARDER_LOCATION);
            }
            else if (nodeType == NodeType.WATCH_TOWER)
            {
                EventTutorialTypeTriggered.Trigger(TutorialType.WATCHTOWER_LOCATION);
            }
            else if (nodeType == NodeType.DUNGEON)
            {
                EventTutorialTypeTriggered.Trigger(TutorialType.DUNGEON_LOCATION);
            }
        }

        private void HandleEventSelectBoss(EventSelectBoss evt)
        {
            //# Only once selected
            BiomeType endBiomeType = evt.m_BossDefinition.m_EndBiomeType;
            // A boss with no end biome is skipped. Otherwise the end biome's definition is looked
            // up by name, and TROPHIES fires only when that biome requires a TROPHY stage coach
            // item slot.
            if (endBiomeType != null
                && SingletonMonoBehaviour<Library<string, BiomeDefinition>>.Instance.GetLibraryElement(endBiomeType.GetName()).m_RequiredStageCoachItemSlotType == ItemSlotType.TROPHY)
            {
                EventTutorialTypeTriggered.Trigger(TutorialType.TROPHIES);
            }
        }

        private void HandleEventSkillFinalizeResults(EventSkillFinalizeResults evt)
        {
            // Every actor result is examined without an early exit, and the flag is set if any one
            // of them matches.
            bool isHeroCrittingEnemy = false;
            foreach (Assets.Code.Skill.SkillCalculation.ActorResult actorResult in evt.m_ActorResults)
            {
                ActorInstance performerActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorResult.m_PerformerActorGuid);
                ActorInstance targetActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorResult.m_TargetActorGuid);

                // The performer counts as a hero when its team index is 0, while the target is
                // tested with IsEnemy.
                bool performerIsHero = performerActor.TeamIndex == 0;
                bool targetIsEnemy = AudioConditionUtils.IsEnemy(targetActor);

                // Only damaging critical hits from a hero on an enemy count. A crit heal or an
                // enemy crit does not.
                if (actorResult.IsDamaging
                    && actorResult.IsCrit
                    && performerIsHero
                    && targetIsEnemy)
                {
                    isHeroCrittingEnemy = true;
                }
            }

            //# Crits
            if (isHeroCrittingEnemy)
            {
                EventTutorialTypeTriggered.Trigger(TutorialType.CRITS);
            }
        }

        private void HandleEventStoryStateChanged(EventStoryStateChanged evt)
        {
            // Only the move into CHOOSE schedules a tutorial. Every other story state returns.
            if (evt.m_ToStoryState != StoryState.CHOOSE)
            {
                return;
            }

            // After a one-second delay the callback reads m_cachedStoryType as it is then, not as
            // it was when the state changed.
            const float DELAY_SECS = 1.0f;
            // The coroutine runs on this MonoBehaviour, so Unity stops it if this object is
            // destroyed or disabled before the delay ends.
            StartCoroutine(CoroutineUtil.WaitForSeconds(DELAY_SECS,
                () =>
                {
                    // Each mapped story type fires its own tutorial. Any other type fires nothing.
                    if (m_cachedStoryType == StoryType.ASSISTANCE)
                    {
                        EventTutorialTypeTriggered.Trigger(TutorialType.ENCOUNTER_BASICS);
                    }
                    else if (m_cachedStoryType == StoryType.RESISTANCE)
                    {
                        EventTutorialTypeTriggered.Trigger(TutorialType.RESIST_ENCOUNTER);
                    }
                    else if (m_cachedStoryType == StoryType.COSMIC)
                    {
                        EventTutorialTypeTriggered.Trigger(TutorialType.CURIOS_ENCOUNTER);
                    }
                    else if (m_cachedStoryType == StoryType.CULTIST)
                    {
                        EventTutorialTypeTriggered.Trigger(TutorialType.CULTIST_ENCOUNTER);
                    }
                    else if (m_cachedStoryType == StoryType.CREATURE_DEN)
                    {
                        EventTutorialTypeTriggered.Trigger(TutorialType.CREATURE_DEN_ENCOUNTER);
                    }
                    else if (m_cachedStoryType == StoryType.HERO)
                    {
                        EventTutorialTypeTriggered.Trigger(TutorialType.HERO_STORIES);
                    }
                    else if (m_cachedStoryType == StoryType.OASIS)
                    {
                        EventTutorialTypeTriggered.Trigger(TutorialType.OASIS_LOCATION);
                    }
                }));
        }

        private void HandleEventStoryTriggered(EventStoryTriggered evt)
        {
            // Story triggers are recorded only while the active biome is valid. Otherwise the
            // previously cached type stays in place.
            if (!RunBhv.ActiveBiome.IsValid())
            {
                return;
            }
            m_cachedStoryType = evt.m_StoryType;
        }

        private void HandleEventStressDamage(EventStressDamage evt)
        {
            // Only stress on team index 0 is considered.
            if (evt.m_TeamIndex != 0)
            {
                return;
            }

            // A missing library entry logs a warning and stops the handler before the stress value
            // is read.
            ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(evt.m_ActorGuid);
            if (actor == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.GAME_TAG,
                    $"Couldn't get actor instance \"{evt.m_ActorGuid}\" for stress tutorial.", gameObject);
                return;
            }

            TutorialRules tutorialRules = RulesManager.GetRules<TutorialRules>();
            // Missing tutorial rules are logged as an error and stop the handler instead of being
            // used.
            if (tutorialRules == null)
            {
                Debug.LogError("Couldn't get TutorialRules for stress tutorial.", gameObject);
                return;
            }

            // Stress is rounded before the comparison. With a limit of 50, a stress of 49.6 rounds
            // to 50 and fires STRESS_INTRO.
            if (MathUtils.RoundToInt(actor.Stress) >= tutorialRules.m_stressTutorialLimit)
            {
                EventTutorialTypeTriggered.Trigger(TutorialType.STRESS_INTRO);
            }
        }

        private void HandleEventTokenAdded(EventTokenAdded evt)
        {
            ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(evt.m_ActorGuid);
            // Fires only when a token with the exact id "combo" is added to an enemy.
            if (AudioConditionUtils.IsEnemy(actor)
                && evt.m_TokenId == "combo")
            {
                EventTutorialTypeTriggered.Trigger(TutorialType.COMBO_TOKEN);
            }
        }
    }
}

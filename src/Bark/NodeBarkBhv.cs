/*
 * Shows node-exit barks while driving. Listeners cache the latest battle result, the selected
 * story choice and the actor who chose it. Reaching a node clears all three. When a node
 * completes, or when driving is entered again right after the results mode, ExecuteBark runs with
 * that cached state. It picks an actor, a localization key and a show chance from the node's
 * exit-bark type. It then rolls the chance and, after the rules' delay, spawns the bark through
 * BarkSpawnerSingleton and highlights the actor's hero ribbon.
 */
using Assets.Code.Actor;
using Assets.Code.Audio;
using Assets.Code.Campaign;
using Assets.Code.Combat;
using Assets.Code.Combat.Events;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Locale;
using Assets.Code.Map;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Generation.Node;
using Assets.Code.Math;
using Assets.Code.Rules;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Story;
using Assets.Code.Story.Events;
using Assets.Code.UI;
using Assets.Code.UI.Banter;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using RedExternal;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Code.Bark
{
    public class NodeBarkBhv : MonoBehaviour, IGameModeEnterComplete
    {
        private BattleResult m_battleResult;
        private StoryChoiceDefinition m_storyChoiceDefinition;
        private uint m_storyChoiceActorGuid;

        private void Start()
        {
            AddDrivingListeners();
            AddCombatListeners();
        }

        private void OnDestroy()
        {
            RemoveDrivingListeners();
            RemoveCombatListeners();
        }

        private void AddDrivingListeners()
        {
            // All four listeners are added with the same -1000 argument.
            EventManager.AddListener<EventExecuteNodeCompleted>(HandleEventExecuteNodeCompleted, false, -1000);
            EventManager.AddListener<EventReachedNode>(HandleEventReachedNode, false, -1000);
            EventManager.AddListener<EventSelectStoryChoice>(HandleEventSelectStoryChoice, false, -1000);
        }

        private void AddCombatListeners()
        {
            EventManager.AddListener<EventBattleResult>(HandleEventBattleResult, false, -1000);
        }

        private void RemoveDrivingListeners()
        {
            EventManager.RemoveListener<EventExecuteNodeCompleted>(HandleEventExecuteNodeCompleted);
            EventManager.RemoveListener<EventReachedNode>(HandleEventReachedNode);
            EventManager.RemoveListener<EventSelectStoryChoice>(HandleEventSelectStoryChoice);
        }

        private void RemoveCombatListeners()
        {
            EventManager.RemoveListener<EventBattleResult>(HandleEventBattleResult);
        }

        public void OnGameModeEnterComplete(GameModeType enteringGameMode, bool isLoad)
        {
            // This path only runs when driving is entered straight from the results mode and a
            // battle result is still cached.
            if (enteringGameMode == GameModeType.DRIVING && Singleton<GameModeMgr>.Instance.GetPreviousMode() == GameModeType.RESULTS && m_battleResult != null)
            {
                CombatSource combatSource = m_battleResult.m_CombatSource;
                if (combatSource != null)
                {
                    NodeType nodeType = combatSource.m_NodeType;
                    if (nodeType != null)
                    {
                        if (nodeType.m_nodeExitBarkType == NodeExitBarkType.SuccessFailure)
                        {
                            ExecuteBark(nodeType, m_battleResult.IsBattleSequenceComplete);
                        }
                        else if (nodeType.m_nodeExitBarkType == NodeExitBarkType.HeroSpecificMaybeSuccessFailure)
                        {
                            // When no story-choice actor was recorded, the party actor matching
                            // the battle's story actor data id is used. If none matches, the guid
                            // stays 0 and ExecuteBark picks a random party actor.
                            if (m_storyChoiceActorGuid == 0)
                            {
                                foreach (IReadOnlyActorInstance actor in CampaignBhv.Instance.Roster.GetPartyActors())
                                {
                                    if (actor.ActorDataId == m_battleResult.m_StoryActorDataId)
                                    {
                                        m_storyChoiceActorGuid = actor.ActorGuid;
                                        break;
                                    }
                                }
                            }

                            ExecuteBark(nodeType, m_battleResult.IsBattleSequenceComplete, m_storyChoiceActorGuid);
                            m_storyChoiceDefinition = null;
                            m_storyChoiceActorGuid = 0;
                        }

                        // The cached result is cleared only when the combat source and the node
                        // type are both present, so other results stay cached until a node is
                        // reached or completed.
                        m_battleResult = null;
                    }
                }
            }
        }

        private void HandleEventBattleResult(EventBattleResult evt)
        {
            m_battleResult = evt.m_BattleResult;
        }

        private void HandleEventExecuteNodeCompleted(EventExecuteNodeCompleted evt)
        {
            NodeType nodeType = evt.m_NodeType;
            NodeExitBarkType barkType = nodeType.m_nodeExitBarkType;

            // A cached battle result takes precedence over the bark-type branches below. The
            // result is cleared even when it has no combat source.
            if (m_battleResult != null)
            {
                if (m_battleResult.m_CombatSource != null)
                {
                    if (nodeType.m_nodeExitBarkType == NodeExitBarkType.HeroSpecificMaybeSuccessFailure)
                    {
                        ExecuteBark(nodeType, m_battleResult.IsBattleSequenceComplete, m_storyChoiceActorGuid);
                    }
                    else
                    {
                        ExecuteBark(nodeType, m_battleResult.IsBattleSequenceComplete);
                    }
                }

                m_battleResult = null;
            }
            else if (barkType == NodeExitBarkType.Basic)
            {
                ExecuteBark(nodeType);
            }
            else if (barkType == NodeExitBarkType.SuccessFailure)
            {
                // Without a battle, a SuccessFailure node barks only when the selected choice is a
                // retreat, and that bark always counts as a failure.
                if (m_storyChoiceDefinition != null && StoryUtils.IsRetreatChoice(m_storyChoiceDefinition))
                {
                    ExecuteBark(nodeType, isSuccess: false);
                }
            }
            else if (barkType == NodeExitBarkType.HeroSpecificMaybeSuccessFailure)
            {
                if (m_storyChoiceDefinition != null)
                {
                    // Without a battle, a hero-specific node with a selected choice always barks
                    // as a success.
                    ExecuteBark(nodeType, true, m_storyChoiceActorGuid);
                }
            }
            else if (barkType == NodeExitBarkType.None)
            {
                RedDebug.Log(TextBasedEditorPrefsBaseType.BARK_TAG, $"Ignoring {nameof(EventExecuteNodeCompleted)} handler for {barkType} bark type.", gameObject);
            }
            else
            {
                Debug.LogError($"Unhandled {nameof(NodeExitBarkType)} {barkType}.", gameObject);
            }

            // The selected choice is cleared after every node completion, whichever branch ran.
            m_storyChoiceDefinition = null;
            m_storyChoiceActorGuid = 0;
        }

        private void HandleEventReachedNode(EventReachedNode evt)
        {
            m_battleResult = null;
            m_storyChoiceDefinition = null;
            m_storyChoiceActorGuid = 0;
        }

        private void HandleEventSelectStoryChoice(EventSelectStoryChoice evt)
        {
            m_storyChoiceDefinition = StoryBhv.Instance.GetStoryChoiceFromActorGuid(evt.m_ActorGuid);
            m_storyChoiceActorGuid = evt.m_ActorGuid;
        }

        /// <summary>
        /// The overloads all route to the nullable version. A null result means the node has no
        /// success or failure outcome.
        /// </summary>
        private void ExecuteBark(NodeType nodeType)
        {
            ExecuteBark(nodeType, null);
        }

        private void ExecuteBark(NodeType nodeType, bool isSuccess)
        {
            ExecuteBark(nodeType, (bool?)isSuccess);
        }

        private void ExecuteBark(NodeType nodeType, bool isSuccess, uint barkingActorGuid)
        {
            ExecuteBark(nodeType, (bool?)isSuccess, barkingActorGuid);
        }

        private void ExecuteBark(NodeType nodeType, bool? nodeResultIsSuccess, uint barkingActorGuid = 0)
        {
            if (nodeType.m_nodeExitBarkType == NodeExitBarkType.None)
            {
                RedDebug.Log(TextBasedEditorPrefsBaseType.BARK_TAG, $"\"{nodeType}\" node has exit barks disabled.", gameObject);
                return;
            }

            DrivingRules drivingRules = RulesManager.GetRules<DrivingRules>();
            if (drivingRules == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.BARK_TAG, "Missing DrivingRules for node exit bark.", gameObject);
                return;
            }

            // The rules' chance is the default. Biome replacements and hero-specific barks raise
            // it to 1 below.
            float chanceToShowBark = drivingRules.m_nodeExitBarkChance;
            Roster roster = CampaignBhv.Instance.Roster;
            if (roster == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.BARK_TAG, "Expected non-null Roster for node exit bark.", gameObject);
                return;
            }

            IReadOnlyList<ActorInstance> partyActors = roster.GetPartyActors();
            if (partyActors.Count == 0)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.BARK_TAG, "No party actors available for node exit bark.", gameObject);
                return;
            }

            int chosenActorIndex = -1;
            // A given guid selects that party actor. A guid of 0 selects a random party actor from
            // the BARK stream.
            if (barkingActorGuid != 0)
            {
                for (int i = 0; i < partyActors.Count; i++)
                {
                    if (partyActors[i].ActorGuid == barkingActorGuid)
                    {
                        chosenActorIndex = i;
                        break;
                    }
                }
            }
            else
            {
                chosenActorIndex = RandomContainer.Range(RandomIdentifier.BARK, 0, partyActors.Count);
            }


            ActorInstance chosenActor = partyActors[chosenActorIndex];

            string nodeNameOrOverride = nodeType.GetNameOrOverride().ToLowerInvariant();
            NodeExitBarkType barkType = nodeType.m_nodeExitBarkType;
            string barkKey = null;
            BarkDisplayType barkDisplayType = BarkDisplayType.NEUTRAL;

            // For basic barks, the first biome node replacement whose override list contains this
            // node wins. It changes the key, may pick a preferred actor, forces the bark to show
            // and marks it as quest-positive.
            if (barkType == NodeExitBarkType.Basic)
            {
                if (nodeResultIsSuccess != null)
                {
                    Debug.LogWarning($"Expected {nameof(nodeResultIsSuccess)} to not be given for a {nodeType} node exit bark. Did we exit the node correctly?", gameObject);
                }


                string idOverride = null;

                BiomeScaffold scaffold = MapMgrBhv.Instance.GetMap().GetCurrentBiomeScaffold();
                DataNodeReplacements replacements = scaffold.GetDataNodeReplacements();
                if (replacements != null)
                {
                    IReadOnlyList<NodeReplacementDefinition> replacementDefinitions = replacements.NodeReplacements;
                    if (!ListUtils.IsNullOrEmpty(replacementDefinitions))
                    {
                        foreach (NodeReplacementDefinition replacementDefinition in replacementDefinitions)
                        {
                            IReadOnlyList<NodeType> overrideNodeTypes = replacementDefinition.m_NodeExitBarkOverrideNodeTypes;
                            if (!ListUtils.IsNullOrEmpty(overrideNodeTypes) && ListUtils.Contains(overrideNodeTypes, nodeType))
                            {
                                idOverride = replacementDefinition.m_Id;

                                IReadOnlyList<string> nodeExitBarkPreferredActorDataIds = replacementDefinition.m_NodeExitBarkPreferredActorDataIds;
                                if (!ListUtils.IsNullOrEmpty(nodeExitBarkPreferredActorDataIds))
                                {
                                    // Only party actors whose data id is in the preferred list are
                                    // candidates. If none match, the actor chosen earlier is kept.
                                    IReadOnlyList<ActorInstance> matchingActors = partyActors.Where(partyActor => ListUtils.Contains(nodeExitBarkPreferredActorDataIds, partyActor.ActorDataId)).ToList();
                                    if (matchingActors.Count > 0)
                                    {
                                        int index = RandomContainer.Range(RandomIdentifier.BARK, 0, matchingActors.Count);
                                        chosenActor = matchingActors[index];
                                    }
                                }

                                chanceToShowBark = 1f;
                                // QUEST_POSITIVE also selects the quest-positive spawn sound when
                                // the bark is spawned.
                                barkDisplayType = BarkDisplayType.QUEST_POSITIVE;

                                break;
                            }
                        }
                    }
                }

                if (!string.IsNullOrEmpty(idOverride))
                {
                    // The node name is lowercased first. For example, a node named "Camp" gives
                    // the key base "bark_node_exit_camp_replace", looked up with the replacement
                    // id and the actor data id.
                    barkKey = LocalizationCascadingLookup.GetLocKey($"bark_node_exit_{nodeNameOrOverride}_replace", idOverride, chosenActor.ActorDataId);
                }
                else
                {
                    barkKey = LocalizationCascadingLookup.GetLocKey("bark_node_exit", nodeNameOrOverride, chosenActor.ActorDataId);
                }
            }
            else if (barkType == NodeExitBarkType.SuccessFailure)
            {
                // SuccessFailure barks need an outcome. Without one, nothing is shown.
                if (nodeResultIsSuccess == null)
                {
                    Debug.LogWarning($"Expected {nameof(nodeResultIsSuccess)} to be given for a {nodeType} node exit bark. Did we exit the node correctly?", gameObject);
                    return;
                }

                string nameKeyPostfix;
                if (nodeResultIsSuccess.Value)
                {
                    nameKeyPostfix = "bark_node_exit_success";
                }
                else
                {
                    nameKeyPostfix = "bark_node_exit_failure";
                }

                BiomeType biomeType = RunBhv.ActiveBiome;
                // The active biome is passed in lowercase as the last lookup part.
                barkKey = LocalizationCascadingLookup.GetLocKey(nameKeyPostfix, nodeNameOrOverride, chosenActor.ActorDataId, biomeType.ToString().ToLowerInvariant());
            }
            else if (barkType == NodeExitBarkType.HeroSpecificMaybeSuccessFailure)
            {
                // given at combat bark
                StoryChoiceDefinition choiceDefinition = m_storyChoiceDefinition ?? m_battleResult?.m_StoryChoiceDefinition;
                if (choiceDefinition == null)
                {
                    Debug.LogError($"Missing {nameof(StoryChoiceDefinition)} for {nameof(NodeExitBarkType.HeroSpecificMaybeSuccessFailure)} node exit bark at {nodeType} node.", gameObject);
                    return;
                }

                string nameKeyPrefix;
                // A missing outcome counts as success for hero-specific barks.
                if (nodeResultIsSuccess == null || nodeResultIsSuccess.Value)
                {
                    nameKeyPrefix = "bark_node_exit_success";
                }
                else
                {
                    nameKeyPrefix = "bark_node_exit_failure";
                }

                string storyChoiceId = choiceDefinition.m_Id;
                string idOverride = null;

                // The key base joins the prefix, the lowercased node name and the choice id. For
                // example, with choice "c1" at node "camp" and a success, it gives
                // "bark_node_exit_success_camp+c1".
                barkKey = LocalizationCascadingLookup.GetLocKey($"{nameKeyPrefix}_{nodeNameOrOverride}+{storyChoiceId}", idOverride);
                chanceToShowBark = 1f;
            }
            else
            {
                Debug.LogError($"Unhandled {nameof(NodeExitBarkType)} \"{barkType}\".", gameObject);
                return;
            }

            // The bark is skipped when the roll exceeds the chance. For example, a chance of 0.3
            // and a roll of 0.5 skip it. A chance of 1 shows it for any roll up to 1.
            if (RandomContainer.Range(RandomIdentifier.BARK, 0f, 1f) > chanceToShowBark)
            {
                RedDebug.Log(TextBasedEditorPrefsBaseType.BARK_TAG, $"Not triggering \"{nodeType}\" node exit bark due to random chance.", gameObject);
                return;
            }

            float barkDelay = drivingRules.m_nodeExitBarkDelaySeconds;
            RedDebug.Log(TextBasedEditorPrefsBaseType.GAME_TAG, $"Scheduling \"{nodeType}\" node exit bark in {barkDelay} seconds.", gameObject);

            // The lambda captures the chosen actor, key and display type, so a change to cached
            // state during the delay does not affect the bark.
            StartCoroutine(CoroutineUtil.WaitForSeconds(barkDelay, () =>
            {
                // The mode and map state are checked again after the delay, because either can
                // change while waiting.
                if (GameModeMgr.CurrentMode != GameModeType.DRIVING)
                {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.BARK_TAG, $"Tried to trigger \"{nodeType}\" node exit bark outside of driving game mode.", gameObject);
                    return;
                }

                if (!MapMgrBhv.HasInstance(false) || !MapUtils.IsMapStateInDriving(MapMgrBhv.Instance.CurrentState))
                {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.BARK_TAG, $"Tried to trigger \"{nodeType}\" node exit bark outside of driving map state.", gameObject);
                    return;
                }

                // A default reference is null, so the spawner falls back to the standard text-open
                // sound.
                FMODUnity.EventReference overrideSpawnEventReference = new FMODUnity.EventReference();
                if (barkDisplayType == BarkDisplayType.QUEST_POSITIVE)
                {
                    overrideSpawnEventReference = AudioPathsBhv.TextOpenQuestPositive;
                }

                BarkInstanceBhv barkInstance = BarkSpawnerSingleton.Instance.SpawnBark(chosenActor.ActorGuid, barkKey, barkDisplayType, SourceType.NODE, nodeType.GetNameOrOverride(), overrideSpawnEventReference);

                // The actor's ribbon is hovered and coloured while the bark is live, and it is
                // handed the bark's OnFinished event when the ribbon exists.
                HeroRibbonBhv hero = DrivingUiBhv.Instance.GetHeroRibbonBhv(chosenActor.ActorGuid);
                if (hero != null)
                {
                    hero.SetHover();
                    hero.ColourPortrait();
                    barkInstance.OnFinished += hero.Handle_OnBarkFinished;
                }
            }));
        }
    }
}

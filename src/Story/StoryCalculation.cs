/*
 * Runs one story encounter for the current party: it gives each party actor at most one story
 * choice drawn from the choice library, queues those choices as act-outs, records which actor's
 * choice was selected, and then applies that choice's alignment, effects, result and cost. The
 * constructor registers two event handlers, and Destroy must be called to remove them.
 * GenerateStoryChoices fills m_StoryChoices, which is keyed by actor guid. The selection handler
 * sets m_SelectionActorGuid, and the act-out handler prunes every other entry. The Apply methods
 * all read SelectedStoryChoiceDefinition, so they should only run after a selection has been
 * recorded.
 */
using System.Collections.Generic;
using Assets.Code.ActOut;
using Assets.Code.ActOut.Events;
using Assets.Code.Actor;
using Assets.Code.Affinity;
using Assets.Code.Audio;
using Assets.Code.Campaign;
using Assets.Code.Combat;
using Assets.Code.Combat.Presentation;
using Assets.Code.Condition;
using Assets.Code.Cost;
using Assets.Code.Effect;
using static Assets.Code.Effect.AppliedEffects;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Item;
using Assets.Code.Loading;
using Assets.Code.Loot;
using Assets.Code.Map;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Minimap;
using Assets.Code.Math.Randomizer;
using Assets.Code.Profile;
using Assets.Code.Rules;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Story.Events;
using Assets.Code.Utils;
using FMODUnity;
using RedExternal;
using UnityEngine.SceneManagement;

namespace Assets.Code.Story
{
    public class StoryCalculation
    {
        /// <summary>
        /// Name of the additively loaded hero-story results scene; it is used both to load the
        /// scene and to recognise it in the scenes-loaded event.
        /// </summary>
        private const string SCENE_HERO_STORY_COMBAT_RESULTS = "combat_results_hero_story";

        /// <summary>
        /// Decides which selection and engage sounds play, and its flags decide whether
        /// engage-state events and alignment outcome sounds fire.
        /// </summary>
        private StoryType m_StoryType;
        /// <summary>
        /// Draw tags supplied by the encounter source; generation falls back to these when
        /// replacement tags yield nothing.
        /// </summary>
        private IReadOnlyList<string> m_SourceDrawTags;
        /// <summary>
        /// Stays null until a generation pass produces at least one choice, and is then the tag
        /// list that pass used; cosmic engage audio reads its first entry.
        /// </summary>
        private IReadOnlyList<string> m_UsedDrawTags;
        /// <summary>
        /// Filter handed to every validity check; a library choice must share at least one of these
        /// tags, unless this list is empty.
        /// </summary>
        private IReadOnlyList<string> m_AnyTags;
        /// <summary>
        /// At most one choice per actor guid, because generation only draws actors that have no
        /// entry yet.
        /// </summary>
        private Dictionary<uint, StoryChoiceDefinition> m_StoryChoices;
        /// <summary>
        /// Unset until the first accepted selection event; after IsValid() holds, later selection
        /// events are ignored.
        /// </summary>
        private uint m_SelectionActorGuid;
        /// <summary>
        /// Fallback battle configuration table for combat results that name no configuration of
        /// their own; when empty, the biome default table is used.
        /// </summary>
        private string m_BattleConfigurationTableId;
        /// <summary>
        /// Combat background used unless the selected choice names its own background scene.
        /// </summary>
        private string m_BackgroundScene;

        /// <summary>
        /// Listeners are added here, so selection and act-out events are handled from construction
        /// onwards; pair every instance with a Destroy call.
        /// </summary>
        public StoryCalculation
        (
            StoryType storyType,
            IReadOnlyList<string> sourceDrawTags,
            IReadOnlyList<string> anyTags,
            string backgroundScene,
            string battleConfigurationTableId
        )
        {
            m_StoryType = storyType;
            m_SourceDrawTags = sourceDrawTags;
            m_AnyTags = anyTags;
            m_BackgroundScene = backgroundScene;
            m_BattleConfigurationTableId = battleConfigurationTableId;
            m_StoryChoices = new Dictionary<uint, StoryChoiceDefinition>();

            AddEventListeners();
        }

        /// <summary>
        /// Unregisters both handlers; without this, EventManager keeps calling into this instance
        /// after the encounter ends.
        /// </summary>
        public void Destroy()
        {
            RemoveEventListeners();
        }

        private void AddEventListeners()
        {
            EventManager.AddListener<EventSelectStoryChoice>(HandleEventSelectStoryChoice);
            EventManager.AddListener<EventActOutSelected>(HandleEventActOutSelected);
        }

        private void RemoveEventListeners()
        {
            EventManager.RemoveListener<EventSelectStoryChoice>(HandleEventSelectStoryChoice);
            EventManager.RemoveListener<EventActOutSelected>(HandleEventActOutSelected);
        }

        /// <summary>
        /// Accepts only the first selection for an actor that already has a generated choice; it
        /// stores that actor's guid, plays selection audio chosen by story type, and, for types
        /// with combat preview music, announces whether the encounter heads to combat or back to
        /// driving.
        /// </summary>
        private void HandleEventSelectStoryChoice(EventSelectStoryChoice selectStoryChoiceEvent)
        {
            if (!m_SelectionActorGuid.IsValid())
            {
                StoryChoiceDefinition definition;
                if (m_StoryChoices.TryGetValue(selectStoryChoiceEvent.m_ActorGuid, out definition))
                {
                    m_SelectionActorGuid = selectStoryChoiceEvent.m_ActorGuid;
                    ActorInstance actorInstance = SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_SelectionActorGuid);

                    // Audio
                    EventReference audioEvent = new EventReference();
                    // Assistance and resistance use the generic selection sound, cosmic depends on
                    // retreat and draw tags, and hero builds its sound from the actor's data id;
                    // other types only log a warning.
                    if (m_StoryType == StoryType.ASSISTANCE ||
                        m_StoryType == StoryType.RESISTANCE)
                    {
                        audioEvent = AudioPathsBhv.StoryChoiceSelect;
                    }
                    else if (m_StoryType == StoryType.COSMIC)
                    {
                        // A non-retreat cosmic choice gets a curio-specific engage sound built
                        // from the first used draw tag; with no used tags it warns and stays
                        // silent.
                        if (!StoryUtils.IsRetreatChoice(definition))
                        {
                            if (!m_UsedDrawTags.IsNullOrEmpty())
                            {
                                audioEvent = AudioPathUtils.MakeCurioStoryEngageEvent(m_UsedDrawTags.First());
                            }
                            else
                            {
                                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, "Missing tag for specific curio story engage audio.");
                            }
                        }
                        else
                        {
                            audioEvent = AudioPathsBhv.StoryChoiceSelect;
                        }
                    }
                    else if (m_StoryType == StoryType.HERO)
                    {
                        audioEvent = AudioPathUtils.MakeHeroStoryEngageEvent(actorInstance.ActorDataId);
                    }
                    else
                    {
                        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.STORY_TAG, $"No selection audio event for {nameof(StoryType)} \"{m_StoryType}\".");
                    }
                    // A default EventReference counts as null here, so types without a mapped
                    // sound play nothing.
                    if (!audioEvent.IsNull)
                    {
                        AudioMgr.Instance.Play(audioEvent, 8);
                    }

                    // Only a COMBAT result is reported as ToCombat; DRIVING and UI results are
                    // both reported as ToDriving.
                    if (m_StoryType.m_HasCombatPreviewMusic)
                    {
                        EventStoryEngageStateChanged.EngageType engageType;
                        if (definition.m_ResultType == StoryResultType.COMBAT)
                        {
                            engageType = EventStoryEngageStateChanged.EngageType.ToCombat;
                        }
                        else
                        {
                            engageType = EventStoryEngageStateChanged.EngageType.ToDriving;
                        }
                        EventStoryEngageStateChanged.Trigger(m_StoryType, engageType);
                    }

                    // SelectedStoryChoiceDefinition resolves here because the selection guid was
                    // stored just above.
                    RedDebug.Log(
                        TextBasedEditorPrefsBaseType.STORY_TAG,
                        $"Actor {actorInstance.LogString} chose {SelectedStoryChoiceDefinition.m_Id}.");

                    return;
                }

                // Reached when the actor has no generated choice; the selection guid stays unset,
                // so a later valid selection can still be accepted.
                UnityEngine.Debug.LogError($"Attempted selection of actor {selectStoryChoiceEvent.m_ActorGuid} without generated story choice.");
            }
        }

        /// <summary>
        /// When a story-choice act-out is selected, every stored choice except the one for the
        /// event's actor is dropped. For example, with choices for guids 3, 5 and 9 and event actor
        /// 5, only 5 remains. Later lookups for the other actors, including reactions in
        /// ApplyAlignment, then find nothing.
        /// </summary>
        private void HandleEventActOutSelected(EventActOutSelected ActOutSelectedEvent)
        {
            if (ActOutSelectedEvent.m_ActOutQueueElement.m_SourceActOut.Definition.m_Type == ActOutType.STORY_CHOICE)
            {
                // Remove stored story choice if not selected
                List<uint> StoryChoiceActorGuids = new List<uint>();
                // Keys are copied first because removing entries from the dictionary while
                // enumerating its own key collection would throw.
                StoryChoiceActorGuids.AddRange(m_StoryChoices.Keys);

                foreach (var actorGuid in StoryChoiceActorGuids)
                {
                    if (actorGuid != ActOutSelectedEvent.m_ActorGuid)
                    {
                        m_StoryChoices.Remove(actorGuid);
                    }
                }
            }
        }

        /// <summary>
        /// Tries the run's choice replacements first; if their override tags produce any choice,
        /// those choices are kept and the source tags are not used. Every choice with a valid
        /// act-out is then queued as a potential story act-out, and the act-out manager is asked to
        /// pick the next story act-out.
        /// </summary>
        public void GenerateStoryChoices()
        {
            DataStoryChoiceReplacements dataStoryChoiceReplacement = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.RunData.GetDataContainerSum<DataStoryChoiceReplacements>();

            if (dataStoryChoiceReplacement.StoryChoiceReplacements.Count > 0)
            {
                // The override tags are derived from the source tags by the run's accumulated
                // replacement data.
                IReadOnlyList<string> overrideDrawTags = dataStoryChoiceReplacement.GetOverrideDrawTags(m_SourceDrawTags);

                if (overrideDrawTags.Count > 0)
                {
                    GenerateStoryChoices(overrideDrawTags);

                    // Logs only when the override tags actually produced a choice, not merely when
                    // override tags existed.
                    if (m_StoryChoices.Count > 0)
                    {
                        RedDebug.Log(TextBasedEditorPrefsBaseType.STORY_TAG, "Overriding m_DrawTags with overrideDrawTags");
                    }
                }
            }

            // Fallback covers three cases: no replacements, empty override tags, or override tags
            // that matched nothing. If overrides gave some actors choices, the remaining actors
            // are not retried with the source tags.
            if (m_StoryChoices.IsEmpty())
            {
                GenerateStoryChoices(m_SourceDrawTags);
            }


            // Choices without a valid act-out stay stored and still count for HasStoryChoices and
            // alignment, but they are never queued.
            foreach (var StoryChoice in m_StoryChoices)
            {
                if (StoryChoice.Value.IsActOutValid)
                {
                    ActOutStoryParameters StoryParameters = new ActOutStoryParameters(StoryChoice.Value.m_ActOutTags);
                    SingletonMonoBehaviour<RunBhv>.Instance.ActOutManager.QueuePotentialActOuts(ActOutType.STORY_CHOICE, StoryChoice.Key, StoryParameters);
                }
            }

            SingletonMonoBehaviour<RunBhv>.Instance.ActOutManager.SelectNextActOut(ActOutQueueType.STORY);
        }

        /// <summary>
        /// Walks the draw tags in order. For each tag it draws every still-unassigned party actor
        /// in random order and gives them a test choice or a random valid choice. Actors left
        /// without a choice under one tag are tried again under the next. For example, with tags
        /// [A, B] and four actors, if three get choices under A, only the fourth is drawn under B.
        /// Draw order matters because duplicate and exclusive-tag checks see the choices already
        /// given out.
        /// </summary>
        public void GenerateStoryChoices(IReadOnlyList<string> potentialDrawTags)
        {
            IReadOnlyList<ActorInstance> actors = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetPartyActors();
            // Test choices from editor prefs are used in order, one per drawn actor across all
            // tags. They skip the validity checks entirely.
            string[] cheatChoices = TextBasedEditorPrefs.GetStrings(TextBasedEditorPrefsBaseType.STORY_TEST_CHOICES);
            int cheatChoiceIndex = 0;

            foreach (string drawTag in potentialDrawTags)
            {
                Bag<ActorInstance> actorBag = new Bag<ActorInstance>();
                foreach (ActorInstance actorInstance in actors)
                {
                    if (!m_StoryChoices.ContainsKey(actorInstance.ActorGuid))
                    {
                        actorBag.AddValue(actorInstance);
                    }
                }

                while (actorBag.CanGetRandomValue())
                {
                    ActorInstance actorInstance = actorBag.GetRandomValue(RandomIdentifier.STORY);

                    StoryChoiceDefinition storyChoice = null;
                    if (cheatChoices != null && cheatChoiceIndex < cheatChoices.Length)
                    {
                        string cheatId = cheatChoices[cheatChoiceIndex];
                        storyChoice = SingletonMonoBehaviour<Library.Library<string, StoryChoiceDefinition>>.Instance.GetLibraryElement(cheatId);

                        if (storyChoice == null)
                        {
                            UnityEngine.Debug.LogErrorFormat("Story: Invalid story choice test id {0}", cheatId);
                        }

                        // The index advances even for an unknown id, so that actor falls back to a
                        // random choice and the next actor gets the next test id.
                        cheatChoiceIndex++;
                    }

                    if (storyChoice == null)
                    {
                        // Returns null when no library choice is valid for this actor and tag; the
                        // actor then stays unassigned and eligible for later tags.
                        storyChoice = GetRandomStoryChoiceDefinition(actorInstance, drawTag, m_AnyTags);
                    }

                    if (storyChoice != null)
                    {
                        m_StoryChoices.Add(actorInstance.ActorGuid, storyChoice);
                        RedDebug.Log(
                            TextBasedEditorPrefsBaseType.STORY_TAG,
                            $"Actor {actorInstance.LogString} generated story choice {storyChoice.m_Id}");
                    }
                }
            }

            // Records this call's tag list whenever any choice exists after the pass.
            if (m_StoryChoices.Count > 0)
            {
                m_UsedDrawTags = potentialDrawTags;
            }
        }

        /// <summary>
        /// A choice is valid only if every check passes, in this order: both arguments are
        /// non-null, tags match, conditions are met for the actor, no conflict with choices already
        /// handed out, not already unlocked if it carries an unlock, and its cost is affordable.
        /// Cheaper tag checks run before conditions are evaluated.
        /// </summary>
        private bool GetIsStoryChoiceValid(StoryChoiceDefinition storyChoice, ActorInstance actorInstance, string drawTag, IReadOnlyList<string> anyTags)
        {
            bool returnValue = false;

            if (storyChoice != null && actorInstance != null)
            {
                returnValue = true;

                // An empty any-tag list from the caller disables this filter; otherwise a choice
                // whose any-tags share nothing with it, for example ["y"] against ["x"], is
                // rejected.
                if (anyTags.Count > 0)
                {
                    returnValue &= storyChoice.m_AnyTags.ContainsAny(anyTags);
                }

                // A choice with no draw tags of its own passes for every draw tag.
                if (storyChoice.m_DrawTags.Count > 0)
                {
                    returnValue &= storyChoice.m_DrawTags.Contains(drawTag);
                }

                if (returnValue)
                {
                    var input = new ConditionCalculation.Input(actorInstance);
                    if (storyChoice.AnyConditions.Count > 0)
                    {
                        returnValue &= ConditionCalculation.IsAnyConditionsMet(storyChoice.AnyConditions, input);
                    }
                    if (storyChoice.AllConditions.Count > 0)
                    {
                        returnValue &= ConditionCalculation.IsAllConditionsMet(storyChoice.AllConditions, input);
                    }
                }

                // Exclusive defines are checked last, because they must not already be taken
                if (returnValue)
                {
                    // Rejects the same definition already given to another actor, and any choice
                    // sharing an exclusive tag with an assigned one, so each exclusive group
                    // appears at most once per encounter.
                    foreach (var existingStoryChoice in m_StoryChoices)
                    {
                        if (storyChoice == existingStoryChoice.Value ||
                            storyChoice.m_ExclusiveTags.ContainsAny(existingStoryChoice.Value.m_ExclusiveTags))
                        {
                            returnValue = false;
                            break;
                        }
                    }
                }

                // Choices carrying an unlock are offered only until that unlock is recorded; UI
                // results record it in ApplyStoryChoiceResult.
                if (returnValue && storyChoice.GetHasUnlock())
                {
                    returnValue = !storyChoice.GetIsUnlocked();
                }

                if (returnValue && storyChoice.Cost != null)
                {
                    // Affordability is only checked here; the cost itself is spent later by
                    // ApplyStoryChoiceCost.
                    returnValue = CostCalculation.CanAffordCost(storyChoice.Cost);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Scans the whole choice library and weights each valid choice by its chance times the
        /// run's STORY_CHANCE_MULTIPLIER stat for each of its draw and any tags. For example,
        /// chance 10 with one draw-tag multiplier of 1.5 and one any-tag multiplier of 2 gives a
        /// weight of 30. It returns null when the bag cannot yield a value.
        /// </summary>
        private StoryChoiceDefinition GetRandomStoryChoiceDefinition(ActorInstance actorInstance, string drawTag, IReadOnlyList<string> anyTags)
        {
            StoryChoiceDefinition result = null;

            WeightedBag<StoryChoiceDefinition> storyBag = new WeightedBag<StoryChoiceDefinition>();
            for (int i=0; i < SingletonMonoBehaviour<Library.Library<string, StoryChoiceDefinition>>.Instance.GetNumberOfLibraryElements(); ++i)
            {
                StoryChoiceDefinition storyChoice = SingletonMonoBehaviour<Library.Library<string, StoryChoiceDefinition>>.Instance.GetLibraryElementAtIndex(i);

                if (GetIsStoryChoiceValid(storyChoice, actorInstance, drawTag, anyTags))
                {
                    float baseWeight = storyChoice.m_Chance;

                    float statMultiplier = 1f;
                    foreach(string statTag in storyChoice.m_DrawTags)
                    {
                        statMultiplier *= SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue(RunStatType.STORY_CHANCE_MULTIPLIER, statTag);
                    }
                    foreach (string statTag in storyChoice.m_AnyTags)
                    {
                        statMultiplier *= SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue(RunStatType.STORY_CHANCE_MULTIPLIER, statTag);
                    }

                    storyBag.AddValueWeight(storyChoice, baseWeight * statMultiplier);
                }
            }

            if (storyBag.CanGetRandomValue())
            {
                result = storyBag.GetRandomValue(RandomIdentifier.STORY);
            }

            return result;
        }

        /// <summary>
        /// Reads an actor's stored choice through the single-argument TryGetValue helper;
        /// GetAlignmentType accepts a null result from this lookup.
        /// </summary>
        public StoryChoiceDefinition GetStoryChoiceFromActorGuid(uint actorGuid)
        {
            return m_StoryChoices.TryGetValue(actorGuid);
        }

        /// <summary>
        /// Requires a recorded selection, because the selected choice is dereferenced straight
        /// away. For each other party actor that has an affinity connection with the selecting
        /// actor, it compares the two choices' alignments and applies the harmonious or
        /// disharmonious effect list. The relationship variant is used when the connection has a
        /// relationship.
        /// </summary>
        public void ApplyAlignment()
        {
            StoryChoiceDefinition selectedStoryChoice = SelectedStoryChoiceDefinition;

            if (selectedStoryChoice.Alignment != null)
            {
                ActorInstance selectionActor = SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_SelectionActorGuid);

                // A net tally rather than an average: +1 per harmonious pair and -1 per
                // disharmonious pair. Two harmonious and one disharmonious give 1, which selects
                // the positive outcome sound.
                int avgNumHarmonious = 0;
                IReadOnlyList<ActorInstance> actors = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetPartyActors();
                foreach (ActorInstance actorInstance in actors)
                {
                    if (m_SelectionActorGuid != actorInstance.ActorGuid)
                    {
                        AffinityConnection affintyConnection = SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager.GetConnection(m_SelectionActorGuid, actorInstance.ActorGuid);
                        if (affintyConnection != null)
                        {
                            // Finds a reaction only while that actor's entry is still stored; once
                            // the act-out handler has pruned it, the alignment result comes back
                            // NEUTURAL.
                            StoryChoiceDefinition reactionStoryChoice = m_StoryChoices.TryGetValue(actorInstance.ActorGuid);

                            StoryAlignmentType resultType = GetAlignmentType(selectedStoryChoice, reactionStoryChoice);

                            RedDebug.Log(TextBasedEditorPrefsBaseType.STORY_TAG, $"Actor {selectionActor.LogString} {resultType.ToString()} with {actorInstance.LogString}");

                            bool hasRelationship = affintyConnection.GetHasRelationship();
                            IReadOnlyList<EffectDefinition> alignmentEffects = null;
                            switch (resultType)
                            {
                                case StoryAlignmentType.HARMONIOUS:
                                    alignmentEffects = hasRelationship ? RulesManager.GetRules<StoryRules>().HarmoniousRelationshipEffects : RulesManager.GetRules<StoryRules>().HarmoniousEffects;
                                    avgNumHarmonious++;
                                    break;
                                case StoryAlignmentType.DISHARMONIOUS:
                                    alignmentEffects = hasRelationship ? RulesManager.GetRules<StoryRules>().DisharmoniousRelationshipEffects : RulesManager.GetRules<StoryRules>().DisharmoniousEffects;
                                    avgNumHarmonious--;
                                    break;
                            }

                            EffectApply.Apply(
                                new Input<EffectDefinition>(alignmentEffects, selectionActor, actorInstance),
                                SourceType.STORY);
                        }
                    }
                }

                RedDebug.Log(TextBasedEditorPrefsBaseType.STORY_TAG, $"Average story alignment result: {avgNumHarmonious}");

                // The outcome sound plays only for retreat choices or for story types flagged to
                // play it on engage; a tally of zero picks the neutral sound.
                if (StoryUtils.IsRetreatChoice(selectedStoryChoice) || m_StoryType.m_HasAlignmentOutcomeSfxOnEngage)
                {
                    EventReference audioEvent = avgNumHarmonious > 0 ? AudioPathsBhv.StoryPositiveOutcome :
                        avgNumHarmonious < 0 ? AudioPathsBhv.StoryNegativeOutcome : AudioPathsBhv.StoryNeutralOutcome;
                    AudioMgr.Instance.Play(audioEvent, 8);
                }
            }
        }

        /// <summary>
        /// Returns NEUTURAL unless both choices and both alignments exist; only then does it
        /// compare the alignments.
        /// </summary>
        public static StoryAlignmentType GetAlignmentType(StoryChoiceDefinition selectedStoryChoice, StoryChoiceDefinition reactionStoryChoice)
        {
            StoryAlignmentType returnValue = StoryAlignmentType.NEUTURAL;
            if (selectedStoryChoice != null && selectedStoryChoice.Alignment != null &&
                reactionStoryChoice != null && reactionStoryChoice.Alignment != null)
            {
                returnValue = selectedStoryChoice.Alignment.GetAlignmentType(reactionStoryChoice.Alignment);
            }
            return returnValue;
        }

        /// <summary>
        /// Applies the selected choice's story-data effects in two passes: first the
        /// SELECTION_ACTOR entries with the selecting actor as input, then the PARTY_ACTOR entries
        /// once per party actor, which includes the selecting actor again.
        /// </summary>
        public void ApplyStoryChoiceEffects()
        {
            if (SelectedStoryChoiceDefinition.StoryDataEffects != null)
            {
                ActorInstance selectionActor = SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_SelectionActorGuid);
                EffectApply.Apply(new Input<SourceDefinition<EffectDefinition>>(selectionActor), SelectedStoryChoiceDefinition.StoryDataEffects, StoryDataEffectType.SELECTION_ACTOR);

                IReadOnlyList<ActorInstance> actorList = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetPartyActors();
                foreach (ActorInstance actorInstance in actorList)
                {
                    EffectApply.Apply(new Input<SourceDefinition<EffectDefinition>>(actorInstance), SelectedStoryChoiceDefinition.StoryDataEffects, StoryDataEffectType.PARTY_ACTOR);
                }
            }
        }

        /// <summary>
        /// Carries out the selected choice by its result type: DRIVING grants loot and starts a
        /// scouting pulse, COMBAT switches to combat with a resolved battle configuration, and UI
        /// may open the hero results scene. Only UI results record the choice's unlock on the
        /// current profile.
        /// </summary>
        public void ApplyStoryChoiceResult()
        {
            bool applyUnlock = false;
            ActorInstance selectionActor = SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_SelectionActorGuid);

            switch (SelectedStoryChoiceDefinition.m_ResultType)
            {
                case StoryResultType.DRIVING:
                    {
                        // applies loot to player inventory.
                        if (SelectedStoryChoiceDefinition.m_ResultLootIds.Count > 0)
                        {
                            SingletonMonoBehaviour<RunBhv>.Instance.LootManager.AddAndShowLoot(
                                SelectedStoryChoiceDefinition.m_ResultLootIds,
                                SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory,
                                LootReason.STORY,
                                SelectedStoryChoiceDefinition.m_Id,
                                SourceType.STORY);
                        }

                        // scout amount.
                        if (SelectedStoryChoiceDefinition.m_ScoutPercent > 0.0f)
                        {
                            MinimapRevealFilter revealFilter = new MinimapRevealFilter(
                                SelectedStoryChoiceDefinition.m_ScoutPercent,
                                SelectedStoryChoiceDefinition.m_ScoutRevealedNodes,
                                SelectedStoryChoiceDefinition.m_ScoutRevealedRoutes);
                            SingletonMonoBehaviour<MapMgrBhv>.Instance.GetMinimapMgr().StartScoutPulse(
                                SelectedStoryChoiceDefinition.m_ScoutDist,
                                revealFilter);
                        }
                    }
                    break;
                case StoryResultType.COMBAT:
                    // Skipped entirely while the game mode is mid-transition, so no scenario is
                    // set and no sound plays in that case.
                    if (!Singleton<GameModeMgr>.Instance.IsChangingState())
                    {
                        Singleton<GameModeMgr>.Instance.SetMode(GameModeType.COMBAT);

                        // Combat
                        string battleConfigurationTableId = null;
                        if (StringUtils.IsNullOrEmpty(battleConfigurationTableId))
                        {
                            battleConfigurationTableId = SelectedStoryChoiceDefinition.m_ResultBattleConfigurationId;
                        }


                        // When the choice names no configuration, the table comes from the
                        // constructor argument, or else from the active biome's default story
                        // table. One configuration is rolled from it and the first rolled id is
                        // taken. If no table is found or the roll fails, the id stays empty.
                        if (StringUtils.IsNullOrEmpty(battleConfigurationTableId))
                        {
                            string tableId = null;
                            if (StringUtils.IsNullOrEmpty(m_BattleConfigurationTableId))
                            {
                                BiomeType biomeType = RunBhv.ActiveBiome;
                                BiomeDefinition libraryElement = SingletonMonoBehaviour<Library.Library<string, BiomeDefinition>>.Instance.GetLibraryElement(biomeType.GetName());
                                if (libraryElement != null && !StringUtils.IsNullOrEmpty(libraryElement.m_StoryDefaultBattleConfigurationTable))
                                {
                                    tableId = libraryElement.m_StoryDefaultBattleConfigurationTable;
                                }
                            }
                            else
                            {
                                tableId = m_BattleConfigurationTableId;
                            }

                            if (!StringUtils.IsNullOrEmpty(tableId))
                            {
                                List<string> battleConfigurationIds = new List<string>();
                                if (Combat.BattleConfiguration.LibraryBattleConfigurationTables.RollBattleConfiguration(tableId, RandomIdentifier.COMBAT, battleConfigurationIds))
                                {
                                    battleConfigurationTableId = battleConfigurationIds[0];
                                }
                            }
                        }

                        // Combat Background
                        string backgroundScene = m_BackgroundScene;
                        // The choice's own background scene, when set, overrides the one given at
                        // construction.
                        string crisisBackgroundScene = SelectedStoryChoiceDefinition.m_ResultBackgroundScene;
                        if (!StringUtils.IsNullOrEmpty(crisisBackgroundScene))
                        {
                            backgroundScene = crisisBackgroundScene;
                        }

                        // Initialize Scenario
                        CombatScenarioData combatScenarioData = new CombatScenarioData(
                            battleConfigurationTableId,
                            backgroundScene,
                            selectionActor,
                            SelectedStoryChoiceDefinition,
                            m_StoryType);
                        SingletonMonoBehaviour<RunBhv>.Instance.SetCombatScenario(combatScenarioData, true);

                        EventReference sfx = new EventReference();
                        // Resistance and cosmic share one engage sound; types without a mapping
                        // only log a warning and play nothing.
                        if (m_StoryType == StoryType.RESISTANCE || m_StoryType == StoryType.COSMIC)
                        {
                            sfx = AudioPathsBhv.ResistNodeEngage;
                        }
                        else if (m_StoryType == StoryType.CULTIST)
                        {
                            sfx = AudioPathsBhv.CultistNodeEngage;
                        }
                        else if (m_StoryType == StoryType.CREATURE_DEN)
                        {
                            sfx = AudioPathsBhv.CreatureDenNodeEngage;
                        }
                        else if (m_StoryType == StoryType.GAUNT_CHIRURGEON)
                        {
                            sfx = AudioPathsBhv.GauntChirurgeonNodeEngage;
                        }
                        else
                        {
                            RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"No combat engage SFX for {nameof(StoryType)} \"{m_StoryType}\".");
                        }
                        if (!sfx.IsNull)
                        {
                            AudioMgr.Instance.Play(sfx, 8);
                        }
                    }
                    break;
                case StoryResultType.UI:
                    {
                        // Only hero stories open the results scene, but every UI result applies
                        // the unlock below.
                        if (m_StoryType == StoryType.HERO)
                        {
                            LoadHeroResultsScene();
                        }

                        applyUnlock = true;
                    }
                    break;
            }

            if (applyUnlock &&
                SelectedStoryChoiceDefinition.GetHasUnlock())
            {
                SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().AddUnlock(
                    SelectedStoryChoiceDefinition.GetUnlockId(),
                    SelectedStoryChoiceDefinition.m_Id
                );
            }

            RedDebug.Log(TextBasedEditorPrefsBaseType.STORY_TAG, $"Result:{SelectedStoryChoiceDefinition.m_ResultType}");
        }

        /// <summary>
        /// Registers a one-shot handler before loading so it is in place when the scenes-loaded
        /// event arrives. The handler hands the selected choice and the actor guid to the results
        /// presentation in the hero results scene, then removes itself so later scene loads do not
        /// rebind. The game mode is then set to RESULTS.
        /// </summary>
        private void LoadHeroResultsScene()
        {
            void HandleScenesLoaded(EventScenesLoaded evt)
            {
                foreach (Scene scene in evt.m_LoadedScenes)
                {
                    if (scene.name == SCENE_HERO_STORY_COMBAT_RESULTS)
                    {
                        var bhv = SceneUtils.GetComponentFromSceneRoots<CombatResultsPresentationBhv>(scene, true);
                        // Read when the scene finishes loading, not when the load starts, so this
                        // uses whatever selection is stored at that moment.
                        bhv.SetStoryChoice(SelectedStoryChoiceDefinition, m_SelectionActorGuid);
                        EventManager.RemoveListener<EventScenesLoaded>(HandleScenesLoaded);
                    }
                }
            }
            EventManager.AddListener<EventScenesLoaded>(HandleScenesLoaded, false, 1000);
            string sceneName = SCENE_HERO_STORY_COMBAT_RESULTS;

            // Load Story Results scene.
            TalbeVikSceneManagerBhv.LoadSceneAdditively(
                sceneName
            );

            // Set Results game mode.
            Singleton<GameModeMgr>.Instance.SetMode(GameModeType.RESULTS, true);
        }


        /// <summary>
        /// Spends the selected choice's cost, if it has one, tagged with the story source;
        /// affordability was only checked when choices were generated.
        /// </summary>
        public void ApplyStoryChoiceCost()
        {
            if (SelectedStoryChoiceDefinition.Cost != null)
            {
                CostCalculation.AttemptSpendCost(SelectedStoryChoiceDefinition.Cost, SourceType.STORY);
            }
        }

        /// <summary>
        /// Builds a debug line from the used draw tags and the any tags, each joined with commas.
        /// For used tags [a, b] and any tags [x], the result is "Used Draw Tags: a,bAny Tags: x";
        /// the used-tags part is omitted when none are recorded.
        /// </summary>
        public string GetDebugTagsString()
        {
            string result = "";

            if (!m_UsedDrawTags.IsNullOrEmpty())
            {
                result += "Used Draw Tags: ";

                string usedDrawTags = "";
                foreach (string drawTag in m_UsedDrawTags)
                {
                    if (usedDrawTags.Length > 0)
                    {
                        usedDrawTags += ",";
                    }

                    usedDrawTags += drawTag;
                }

                result += usedDrawTags;
            }

            result += "Any Tags: ";

            string anyTags = "";
            foreach (string anyTag in m_AnyTags)
            {
                if (anyTags.Length > 0)
                {
                    anyTags += ",";
                }

                anyTags += anyTag;
            }

            result += anyTags;

            return result;
        }

        /// <summary>
        /// Resolves only once a selection is recorded and while that actor's entry remains in
        /// m_StoryChoices.
        /// </summary>
        public StoryChoiceDefinition SelectedStoryChoiceDefinition
        {
            get => m_StoryChoices.TryGetValue(m_SelectionActorGuid);
        }

        public uint SelectionActorGuid
        {
            get => m_SelectionActorGuid;
        }

        /// <summary>
        /// True once generation has stored at least one choice, whether or not it was queued as an
        /// act-out.
        /// </summary>
        public bool HasStoryChoices
        {
            get => !m_StoryChoices.IsEmpty();
        }
    }
}

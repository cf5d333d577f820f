/*
 * Story node trigger that runs a story encounter in stages. Execute hides the minimap and the
 * driving UI, clears the screen stack and shows the enter-node screen with a label chosen by story
 * type. The postDialog callback it passes along picks a texture, plays the engage sound and raises
 * EventStoryTriggered. For HERO stories, the result delegate can load an additive intro scene,
 * play the intro, report completion through IsStoryIntroFinished and unload the scene once the
 * game mode allows it. OnLeave fires the end event and records the story with EventStoryExecuted.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Code.Audio;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Locale;
using Assets.Code.Loading;
using Assets.Code.Map.Generation;
using Assets.Code.Story;
using Assets.Code.Story.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using Assets.Code.Utils.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using Assets.Code.Run;
using Assets.Code.Map.Behaviors;
using FMOD.Studio;
using FMODUnity;
using Assets.Code.Math;

namespace Assets.Code.Map.Triggers
{
    [System.Serializable]
    public class TriggerStoryBhv : TriggerBhv
    {
        /// <summary>
        /// Story type picked in the inspector. GetSelection resolves it to the StoryType used
        /// everywhere below.
        /// </summary>
        [SerializeField] private SelectionStoryType m_StoryType;
        [SerializeField] private UnityEvent m_OnStoryEnd;

        /// <summary>
        /// Candidate images for the story. One is picked at random each time postDialog runs, and
        /// an empty list sends a null texture.
        /// </summary>
        [SerializeField] private List<Sprite> m_PossibleStoryTextures = new();
        [SerializeField] private Color m_StoryGlowColour = Color.clear;

        [Header("Combat")]
        [SerializeField, SceneDropdown("(combat_arena_)")]
        private string m_combatArenaBgOverride;
        [SerializeField] private string m_battleConfigurationTableId;
        /// <summary>
        /// True from the moment a hero intro starts until ShowHeroIntro finishes.
        /// IsStoryIntroFinished reports its inverse.
        /// </summary>
        private bool m_IsRunningIntro = false;

        [Header("UI")]
        [SerializeField] private string m_TitleLocKey;
        /// <summary>
        /// Tags reported with the story. When the list is empty, OnLeave substitutes the story type
        /// name, while EventStoryTriggered receives an empty list.
        /// </summary>
        [SerializeField] private List<string> m_StoryTags = new List<string>();

        public StoryType StoryType => m_StoryType.GetSelection();
        public string CombatArenaBgOverride => m_combatArenaBgOverride;
        public string BattleConfigurationTableId => m_battleConfigurationTableId;
        private const string SCENE_HERO_STORY_INTRO = "hero_story_intro";

        public override void OnLeave()
        {
            base.OnLeave();
            // The end event fires before the story is recorded. The null-conditional invoke skips
            // an unset event.
            m_OnStoryEnd?.Invoke();

            // Capture story
            List<string> gameStateTags = new List<string>();
            if (ListUtils.IsEmpty(m_StoryTags))
            {
                // Default tag to type if none specified
                gameStateTags.Add(m_StoryType.GetSelection().GetName());
            }
            else
            {
                // Add all 'manual' additions
                gameStateTags.AddRange(m_StoryTags);
            }

            EventStoryExecuted.Trigger(m_StoryType, gameStateTags, m_TitleLocKey);
        }

        public void ShowMinimapIfPreviouslyHidden()
        {
            // The minimap comes back only if Execute actually hid it. The flag is reset, so a
            // second call leaves the minimap alone.
            if (m_hidMinimap)
            {
                m_hidMinimap = false;
                CommonUiBhv.Instance.ShowMinimap();
            }

            GameUIBhv.Instance.SetDrivingUIActive(true);
            GameUIBhv.Instance.UpdateDoomWidget(true, false);

        }

        public override void Execute()
        {
            // HideMinimap's result records whether the minimap was hidden here, so that
            // ShowMinimapIfPreviouslyHidden can undo it.
            m_hidMinimap = CommonUiBhv.Instance.HideMinimap();
            GameUIBhv.Instance.SetDrivingUIActive(false);
            ScreenStackBhv.Instance.Clear();
            StoryType selection = m_StoryType.GetSelection();
            // Deferred work handed to ShowEnterNodeScreen. It captures selection but reads the
            // serialized fields when it runs, not when Execute runs.
            System.Action postDialog = () =>
            {
                List<string> gameStateTags = new List<string>();

                // Add all 'manual' additions
                gameStateTags.AddRange(m_StoryTags);

                // Add enemy tag to break enemy versions out
                List<string> enemyTag = new List<string>();
                enemyTag.Add(selection.GetName());

                Sprite storyTexture = null;
                if (m_PossibleStoryTextures.Count > 0)
                {
                    // The pick uses the STORY_IMG_PICKER random stream, with the list count as the
                    // upper bound of the range.
                    int pickIndex = RandomContainer.Range(RandomIdentifier.STORY_IMG_PICKER, 0, m_PossibleStoryTextures.Count);
                    storyTexture = m_PossibleStoryTextures[pickIndex];
                }

                EventReference? engageSfx = null;
                // Only story types flagged with m_HasEngageSfx get the assist engage sound. A null
                // event reference is also skipped at play time.
                if (selection.m_HasEngageSfx)
                {
                    engageSfx = AudioPathsBhv.AssistNodeEngage;
                }

                if (engageSfx.HasValue && !engageSfx.Value.IsNull)
                {
                    AudioMgr.Instance.Play(engageSfx.Value);
                }

                StoryStateMachine.ShowResultDelegate postDialogAction = null;
                // Only HERO stories get a result delegate; for every other type the event receives
                // null.
                if (selection == StoryType.HERO)
                {
                    postDialogAction = OnShowResultsForHeroStory;
                }

                EventStoryTriggered.Trigger(selection, gameStateTags, enemyTag, m_combatArenaBgOverride, m_battleConfigurationTableId, storyTexture, m_TitleLocKey, postDialogAction, m_StoryGlowColour);
            };

            string storyTypeSelectionString = null;
            // The lower-cased active biome name is passed together with the label key to the
            // cascading localization lookup.
            string biomeToken = RunBhv.ActiveBiome.ToString().ToLowerInvariant();
            // Five story types map to fixed label keys. Any other type builds "node_interaction_"
            // followed by its lower-cased ToString.
            if (selection == StoryType.ASSISTANCE)
            {
                storyTypeSelectionString = "node_interaction_story_assist_label";
            }
            else if (selection == StoryType.RESISTANCE)
            {
                storyTypeSelectionString = "node_interaction_story_resist_label";
            }
            else if (selection == StoryType.COSMIC)
            {
                storyTypeSelectionString = "node_interaction_story_cosmic_label";
            }
            else if (selection == StoryType.CULTIST)
            {
                storyTypeSelectionString = "node_interaction_story_cultist_label";
            }
            else if (selection == StoryType.HERO) {
                storyTypeSelectionString = "node_interaction_story_hero_label";
            } else
            {
                storyTypeSelectionString = "node_interaction_" + selection.ToString().ToLowerInvariant();
            }
            // A TileNodeBhv must exist on this object or on a parent, because its loot flag is
            // passed to the enter-node screen.
            bool hasRewards = GetComponentInParent<TileNodeBhv>().HasLootRewards();
            CommonUiBhv.Instance.ShowEnterNodeScreen(postDialog, LocalizationCascadingLookup.GetLocKey(storyTypeSelectionString, biomeToken), hasRewards);
        }

        public override bool IsExecuting()
        {
            return StoryBhv.Instance.IsRunning() || CommonUiBhv.Instance.IsEnterNodeScreenActive;
        }

        bool IsStoryIntroFinished() {
            return !m_IsRunningIntro;
        }

        IEnumerator LoadHeroIntroScene() {
            // Load the scene if not already loaded
            if (SceneManager.GetSceneByName(SCENE_HERO_STORY_INTRO).isLoaded) {
                yield break;
            }
            // The scenes-loaded listener sets this when a loaded batch includes the intro scene.
            // The listener is added before the load is requested.
            bool isLoaded = false;
            System.Action<EventScenesLoaded> onScenesLoaded = (evt) =>
            {
                foreach (var scene in evt.m_LoadedScenes) {
                    if (scene.name == SCENE_HERO_STORY_INTRO) {
                        isLoaded = true;
                        break;
                    }
                }

            };
            EventManager.AddListener<EventScenesLoaded>(onScenesLoaded);
            TalbeVikSceneManagerBhv.LoadSceneAdditively(SCENE_HERO_STORY_INTRO, this.gameObject);
            // The loop also waits for any game mode load to finish, so the coroutine ends only
            // when the scene is loaded and no mode switch is under way.
            while (!isLoaded || GameModeMgr.IsLoadingGameMode) {
                yield return null;
            }
            EventManager.RemoveListener<EventScenesLoaded>(onScenesLoaded);
        }

        private System.Func<bool> OnShowResultsForHeroStory(uint selectedActorGuid, StoryChoiceDefinition selectedChoiceDefinition)
        {
            // Only COMBAT and UI results play the intro; any other result type returns null.
            if (selectedChoiceDefinition.m_ResultType != StoryResultType.COMBAT &&
                selectedChoiceDefinition.m_ResultType != StoryResultType.UI)
            {
                return null; // No intro, we don't need to do anything with the story node screen state
            }

            // The flag is set before StartCoroutine, which runs the coroutine up to its first
            // yield, so the returned poll starts out reporting the intro as unfinished.
            m_IsRunningIntro = true;
            StartCoroutine(RunStoryIntro(selectedActorGuid, selectedChoiceDefinition));

            return IsStoryIntroFinished;
        }

        private IEnumerator RunStoryIntro(uint selectedActorGuid, StoryChoiceDefinition selectedChoiceDefinition)
        {
            // Load the intro cutscene
            var scene = SceneManager.GetSceneByName(SCENE_HERO_STORY_INTRO);
            if (!scene.isLoaded) {
                IEnumerator loadScene = LoadHeroIntroScene();
                // LoadHeroIntroScene is stepped by hand, yielding one frame per step, which
                // matches its own per-frame waits.
                while (loadScene.MoveNext()) {
                    yield return null;
                }
                scene = SceneManager.GetSceneByName(SCENE_HERO_STORY_INTRO);
            }

            var rootGameObjects = scene.GetRootGameObjects();
            HeroStoryIntroPresentationBhv heroIntroPresentation = null;
            // The first root object that has a HeroStoryIntroPresentationBhv among its children
            // supplies the presenter.
            foreach (var go in rootGameObjects)
            {
                heroIntroPresentation = go.GetComponentInChildren<HeroStoryIntroPresentationBhv>();
                if (heroIntroPresentation != null)
                {
                    break;
                }
            }

            // Hide the story UI before showing the intro
            CommonUiBhv.Instance.HideStory();

            yield return heroIntroPresentation.ShowHeroIntro(selectedActorGuid, selectedChoiceDefinition);
            // The flag is cleared only after ShowHeroIntro's result has been yielded, so the poll
            // keeps reporting unfinished for the whole intro.
            m_IsRunningIntro = false;

            // Wait until the driving screen is shown so there aren't any issues with unloading the scene while going back into driving mode
            while (!GetIsSafeToUnloadHeroStoryIntro()) {
                yield return null;
            }

            // Done with the intro, unload it
            TalbeVikSceneManagerBhv.UnloadAdditiveScene(SCENE_HERO_STORY_INTRO, this.gameObject);
        }

        private bool GetIsSafeToUnloadHeroStoryIntro() {
            bool isSafeToUnload = false;
            // For example, DRIVING while IsLoadingGameMode is true gives false, and RESULTS with
            // no load in progress gives true.
            isSafeToUnload |= GameModeMgr.CurrentMode == GameModeType.COMBAT;
            isSafeToUnload |= GameModeMgr.CurrentMode == GameModeType.RESULTS;
            isSafeToUnload |= GameModeMgr.CurrentMode == GameModeType.DRIVING;

            // Don't allow unloading if we're in the process of switching game modes
            // This avoids a lot of strange edge-cases where the intro is closed too soon and we stay in node-encounter
            bool isChangingGameModes = GameModeMgr.IsLoadingGameMode;
            isSafeToUnload &= !isChangingGameModes;

            return isSafeToUnload;
        }
    }
}

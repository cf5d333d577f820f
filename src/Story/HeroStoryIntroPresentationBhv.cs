/*
 * Runs the hero story chapter intro screen. ShowHeroIntro stores the hero, chapter and result
 * type, hides the continue button, and starts loading the portrait and localized texts. It then
 * switches to the HERO_STORY_INTRO game mode and starts the open timeline once loading ends. When
 * that timeline and any narration finish, input and the continue button are enabled. Continue,
 * from the button or the Submit action, disables input and plays the close timeline, after chapter
 * narration for non-combat results. It then sets m_IsFinished, which ends ShowHeroIntro. Listeners
 * exist only while the game mode is active.
 */
using Assets.Code.Actor;
using Assets.Code.Animation;
using Assets.Code.Audio;
using Assets.Code.Audio.Narration;
using Assets.Code.Campaign;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Presentation;
using Assets.Code.UI;
using Assets.Code.UI.Queries;
using Assets.Code.UI.Story;
using Assets.Code.Utils;
using RedExternal;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Assets.Code.Story
{
    [RequireComponent(typeof(PartyPresentationBhv))]
    public class HeroStoryIntroPresentationBhv : HeroPresentationController, IGameModeEnterStart, IGameModeExitComplete
    {
        // ------------------------------------------------------------------------------
        // Constants
        // ------------------------------------------------------------------------------
        
        private const string DATA_CONTEXT_ACTOR_PORTRAIT = "portrait_sprite";
        /// <summary>
        /// Keys under which SpawnCharacter writes the localized chapter title and description into
        /// m_dataContextBhv.
        /// </summary>
        private const string DATA_CONTEXT_TITLE = "hero_story_title";
        private const string DATA_CONTEXT_DESCRIPTION = "hero_story_desc_body";
        private const string DATA_CONTEXT_HERO_ICON = "hero_story_hero_icon";

        // ------------------------------------------------------------------------------
        // Inspector Members
        // ------------------------------------------------------------------------------
        
        [SerializeField]
        private DataContextBhv m_dataContextBhv;

        [SerializeField]
        private HeroStoryChapterIndicatorBhv m_chapterIndicatorBhv;

        [SerializeField]
        private PlayableAsset m_openTimeline;

        [SerializeField]
        private PlayableAsset m_closeTimeline;
        
        [SerializeField]
        private PlayableAsset m_uiTransitionTimeline;

        [SerializeField]
        private Button m_continueButton;

        // ------------------------------------------------------------------------------
        // Private Members
        // ------------------------------------------------------------------------------
        
        private StoryResultType m_storyResultType;

        /// <summary>
        /// Set when the close timeline starts and polled by ShowHeroIntro to know when to return.
        /// </summary>
        private bool m_IsFinished;

        /// <summary>
        /// Starts true, and ShowHeroIntro sets it false for each intro until OnTimelineComplete.
        /// </summary>
        private bool m_PlayerInputEnabled = true;

        /// <summary>
        /// The hero and chapter of the current intro, which GetNarrationTagsForStory reads again.
        /// </summary>
        private uint m_actorGuid;

        private int m_chapterIndex;
        
        /// <summary>
        /// Kept so that OnDestroy can release the portrait loaded through this reference.
        /// </summary>
        private AssetReferenceSprite m_HeroStoryPortraitReference;

        // ------------------------------------------------------------------------------
        // Private Methods
        // ------------------------------------------------------------------------------

        private IEnumerator SpawnCharacter(uint guid, int storyIndex)
        {
            // Without a campaign nothing is loaded, and the data context keeps whatever values it
            // already holds.
            if (!CampaignBhv.HasInstance())
            {
                yield break;
            }

            ActorInstance actor = Library<uint, ActorInstance>.Instance.GetLibraryElement(guid);
            ResourceActor actorData = ResourceDatabaseActors.Instance.GetResource(actor.ActorDataId);
            
            Sprite heroStorySprite = null;
            m_HeroStoryPortraitReference = actorData.m_HeroStoryPortrait;
            // The callback stores the sprite only on a successful load. After a failure the
            // portrait value is not changed.
            yield return AddressableUtils.SafeLoad<Sprite>(m_HeroStoryPortraitReference, (success, result) =>
            {
                if (success) heroStorySprite = result;
            });

            if (heroStorySprite != null)
            {
                m_dataContextBhv.SetSpriteValue(DATA_CONTEXT_ACTOR_PORTRAIT, heroStorySprite);
            }

            // The keys are built from the actor data id and the chapter index. With chapter index
            // 2 the title key ends in "_chapter_title_2" and the description key ends in
            // "_chapter_desc_2".
            m_dataContextBhv.SetStringValue(DATA_CONTEXT_TITLE, Localization.Instance.GetString(
                $"hero_story_{actor.ActorDataId}_chapter_title_{storyIndex}"));
            m_dataContextBhv.SetStringValue(DATA_CONTEXT_DESCRIPTION, Localization.Instance.GetString(
                $"hero_story_{actor.ActorDataId}_chapter_desc_{storyIndex}"));
        }

        protected override IEnumerator OnTimelineStarted()
        {
            yield break;
        }

        /// <summary>
        /// Runs at the end of RunPresentationTimeline. This is the point where OnContinuePressed
        /// begins to accept input.
        /// </summary>
        protected override void OnTimelineComplete()
        {
            m_PlayerInputEnabled = true;
            m_continueButton.gameObject.SetActive(true);
            m_continueButton.interactable = true;
        }

        public void EnablePlayerInput()
        {
            m_PlayerInputEnabled = true;
        }

        private void ResetDirectorToTimelineAndPlay(PlayableAsset timeline)
        {
            // Stopping and resetting before Play makes the timeline start from its beginning even
            // when the director was already playing.
            PlayableDirector.Stop();
            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(PlayableDirector, timeline);
            PlayableDirector.Play(timeline);
        }

        public void OnContinuePressed()
        {
            // Presses are ignored while input is disabled. Clearing the flag right away turns a
            // second press into a no-op until OnTimelineComplete runs again.
            if (!m_PlayerInputEnabled)
            {
                return;
            }

            m_PlayerInputEnabled = false;

            SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.HeroStoryContinue);

            // A combat result skips chapter narration and closes at once.
            if (m_storyResultType == StoryResultType.COMBAT)
            {
                RunFightChapterPresentation();
            }
            else
            {
                StartCoroutine(RunStoryChapterPresentation());
            }
        }

        private void OnTransitionStopped(PlayableDirector director)
        {
            // The handler removes itself, so it runs only once for each subscription.
            director.stopped -= OnTransitionStopped;
        }

        protected override IEnumerator RunPresentationTimeline()
        {
            ResetDirectorToTimelineAndPlay(m_openTimeline);
            yield return OnTimelineStarted();

            // Waits for the open timeline to finish, then for any narration still playing, such as
            // the title narration queued by OnTitleNarrationSignal.
            yield return new WaitForPlayableDirector(PlayableDirector);

            while (SingletonMonoBehaviour<NarrationMgr>.Instance.IsPlaying)
                yield return null;

            OnTimelineComplete();
        }

        private IEnumerator RunStoryChapterPresentation()
        {
            // The button stays visible but cannot be clicked while narration plays.
            m_continueButton.interactable = false;

            if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.STORY_SKIP_UI_NARRATION))
            {
                // Waits 1.5 s, queues the chapter narration, and waits 1 s more before polling
                // IsPlaying. If nothing is playing by then, the loop ends at once.
                yield return new WaitForSeconds(1.5f);

                IReadOnlyList<string> narrationTags = GetNarrationTagsForStory();
                SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.HERO_STORY_TEXT, narrationTags);
                yield return new WaitForSeconds(1f);
                while (SingletonMonoBehaviour<NarrationMgr>.Instance.IsPlaying)
                    yield return null;
            }

            ResetDirectorToTimelineAndPlay(m_closeTimeline);
            // Set as soon as the close timeline starts, not when it ends, so ShowHeroIntro returns
            // while it is still playing.
            m_IsFinished = true;
        }

        private void RunFightChapterPresentation()
        {
            ResetDirectorToTimelineAndPlay(m_closeTimeline);
            m_IsFinished = true;
        }
        
        // ------------------------------------------------------------------------------
        // IGameModeEnterStart
        // ------------------------------------------------------------------------------

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            // Only entry into HERO_STORY_INTRO matters here.
            if (enteringGameMode != GameModeType.HERO_STORY_INTRO)
            {
                return;
            }

            // In debug the intro starts here with the first party actor at chapter 0, without the
            // state ShowHeroIntro would set.
            if (IsDebug)
            {
                StartCoroutine(SpawnCharacter(CampaignBhv.Instance.Roster.GetPartyActors()[0].ActorGuid, 0));
                StartCoroutine(RunPresentationTimeline());
            }

            AddEventListeners();
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode != GameModeType.HERO_STORY_INTRO)
            {
                return;
            }

            RemoveEventListeners();
        }

        // ------------------------------------------------------------------------------
        // Event Listeners ( + / - )
        // ------------------------------------------------------------------------------

        private void AddEventListeners()
        {
            // While registered, every pause-menu query gets this component as a blocker, so the
            // pause menu stays blocked for the whole intro.
            EventManager.AddListener<QueryIsPauseMenuBlocked>(HandleQueryIsPauseMenuBlocked);
            InputSystemBhv.AddListener("Submit", HandleContinue);
        }

        private void RemoveEventListeners()
        {
            EventManager.RemoveListener<QueryIsPauseMenuBlocked>(HandleQueryIsPauseMenuBlocked);
            InputSystemBhv.RemoveListener("Submit", HandleContinue);
        }

        /// <summary>
        /// A Submit press selects the continue button. The release then acts as a continue press.
        /// </summary>
        private void HandleContinue(string actionname, InputActionDelegateValues values)
        {
            if (values.m_performed)
            {
                EventSystem.current.SetSelectedGameObject(m_continueButton.gameObject);
            }

            if (values.m_canceled)
            {
                OnContinuePressed();
            }
        }

        private void HandleQueryIsPauseMenuBlocked(QueryIsPauseMenuBlocked isPauseMenuBlockedQuery)
        {
            isPauseMenuBlockedQuery.AddBlocker(this);
        }
        
        public IEnumerator ShowHeroIntro(uint heroGuid,StoryChoiceDefinition selectedChoiceDefinition)
        {
            m_actorGuid = heroGuid;
            m_chapterIndex = selectedChoiceDefinition.GetStorySequenceIndex();
            m_IsFinished = false;
            // Input stays off until the open timeline completes.
            m_PlayerInputEnabled = false;
            m_storyResultType = selectedChoiceDefinition.m_ResultType;
            m_continueButton.gameObject.SetActive(false);
            m_chapterIndicatorBhv.Init(m_chapterIndex);
            StartCoroutine(SpawnCharacter(heroGuid, m_chapterIndex));
            // Entering the mode calls OnGameModeEnterStart, which registers the listeners.
            Singleton<GameModeMgr>.Instance.SetMode(GameModeType.HERO_STORY_INTRO);

            while (GameModeMgr.IsLoadingGameMode)
            {
                yield return null;
            }

            // The open timeline starts only after loading of the game mode has finished.
            StartCoroutine(RunPresentationTimeline());

            // Waits until one of the two close paths sets m_IsFinished.
            while (!m_IsFinished)
            {
                yield return null;
            }
        }

        protected override void SetChildrenActive(bool active)
        {
            // Nothing to do
        }

        private IReadOnlyList<string> GetNarrationTagsForStory()
        {
            ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_actorGuid);

            // A missing actor returns null, and that null is then passed to the narration queue.
            if (actorInstance == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,$"Couldn't get {nameof(ActorInstance)} from actor GUID {m_actorGuid} for hero story narration.", this.gameObject);

                return null;
            }

            return NarrationUtils.MakeHeroStoryTagsForNonCombat(actorInstance.ActorDataId, m_chapterIndex);
        }

        public void OnHeroAppearAudioSignal()
        {
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.HeroStoryHeroAppear);
        }

        public void OnTitleNarrationSignal()
        {
            // The title narration is queued unless the editor pref turns UI narration off.
            // RunPresentationTimeline waits for it before enabling input.
            if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.STORY_SKIP_UI_NARRATION))
            {
                IReadOnlyList<string> narrationTags = GetNarrationTagsForStory();
                SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.HERO_STORY_SLAM, narrationTags);
            }
        }

        protected void OnDestroy()
        {
            // Releases only when a portrait reference was assigned in SpawnCharacter.
            if (m_HeroStoryPortraitReference != null)
            {
                AddressableUtils.SafeRelease(m_HeroStoryPortraitReference);
            }
        }
    }
}

/*
 * Listens for story-triggered events once the game installer has run, builds a StorySystem for
 * each one, and shows the story screen after any pop text has finished. Each frame, while no story
 * presentation is playing, it advances the active system. When that system reports completion, it
 * drops the system and hides the story screen. Other code can ask whether a story is running, or
 * look up the choice tied to an actor, through the same active system.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Code.Events;
using Assets.Code.Story.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using UnityEngine;
using Assets.Code.UI;
using Assets.Code.Utils;

namespace Assets.Code.Story
{
    /// <summary>
    /// Entry point for starting story
    /// </summary>
    internal class StoryBhv : SingletonMonoBehaviour<StoryBhv>
    {
        /// <summary>
        /// Assigned in the inspector and exposed read-only through the property below.
        /// </summary>
        [SerializeField] private ResourceDatabaseStoryChoicePreview m_StoryChoicePreviewResourceDatabase;

        /// <summary>
        /// Null when no story is active. StartStory sets it and EndStory clears it, and it gates
        /// updating, IsRunning and the choice lookup.
        /// </summary>
        private StorySystem m_StorySystem;

        public ResourceDatabaseStoryChoicePreview ResourceDatabaseStoryChoicePreview => m_StoryChoicePreviewResourceDatabase;

        protected override void Start()
        {
            base.Start();
            // Registration of the story listener is deferred until the GameInstaller post-install
            // callback runs.
            Globals.RegisterPostInstallerCallback<GameInstaller>(AddEventListeners);
        }

        protected override void OnDestroy()
        {
            RemoveEventListeners();
            base.OnDestroy();
        }

        protected override void MonoUpdate()
        {
            // Story logic pauses while the presentation behaviour is presenting and resumes once
            // it finishes.
            if (!SingletonMonoBehaviour<StoryPresentationBhv>.Instance.IsPresenting() && m_StorySystem != null)
            {
                m_StorySystem.Update();
                if (m_StorySystem.GetIsComplete())
                {
                    // EndStory nulls the system, so completion is acted on only once.
                    EndStory();
                }
            }
        }

        private void AddEventListeners()
        {
            EventManager.AddListener<EventStoryTriggered>(HandleEventStoryTriggered);
        }

        private void RemoveEventListeners()
        {
            EventManager.RemoveListener<EventStoryTriggered>(HandleEventStoryTriggered);
        }

        private void HandleEventStoryTriggered(EventStoryTriggered storyTriggeredEvent)
        {
            StartStory(	storyTriggeredEvent.m_StoryType, 
                        storyTriggeredEvent.m_DrawTags, 
                        storyTriggeredEvent.m_AnyTags, 
                        storyTriggeredEvent.m_BackgroundScene, 
                        storyTriggeredEvent.m_BattleConfigurationTableId, 
                        storyTriggeredEvent.m_ArtAsset,
                        storyTriggeredEvent.m_TitleLocKey,
                        storyTriggeredEvent.m_ShowResultDelegate,
                        storyTriggeredEvent.m_TintColor);
        }
        
        private void StartStory(StoryType storyType, 
                                    IReadOnlyList<string> drawTags,
                                    IReadOnlyList<string> anyTags,
                                    string backgroundScene, 
                                    string battleConfigurationTableId,
                                    Sprite artAsset,
                                    string titleLoc,
                                    StoryStateMachine.ShowResultDelegate canApplyResultDelegate,
                                    Color tintColour)
        {
            // Replaces any current system. MonoUpdate can start updating it before the coroutine
            // has pushed the story screen.
            m_StorySystem = new StorySystem(storyType, drawTags, anyTags, backgroundScene, battleConfigurationTableId, canApplyResultDelegate);            
                                        
            StartCoroutine(StartStoryCoroutine(storyType, drawTags, anyTags, artAsset, titleLoc, tintColour));
        }
        
        private IEnumerator StartStoryCoroutine(StoryType storyType, 
                                                IReadOnlyList<string> anyTags, 
                                                IReadOnlyList<string> allTags, 
                                                Sprite artAsset, 
                                                string titleLoc,
                                                Color tintColour)
        {
            // Polls once per frame until no pop text is displaying, so the story screen is not
            // shown over it.
            while (SingletonMonoBehaviour<PopTextManager>.Instance.IsPopTextDisplaying(false))
            {
                yield return null;
            }
            
            // The tag lists arrive as the draw tags followed by the any-tags, in the order
            // StartStory passes them.
            StoryScreenUiPushParams param = new StoryScreenUiPushParams(storyType, anyTags, allTags, artAsset, titleLoc, tintColour);
            SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowStory(param);
        }

        private void EndStory()
        {
            m_StorySystem = null;
            SingletonMonoBehaviour<CommonUiBhv>.Instance.HideStory();
        }

        public bool IsRunning()
        {
            // Stays false both when no system exists and when the current system has completed but
            // has not yet been cleared by MonoUpdate.
            bool running = false;

            if (m_StorySystem != null)
            {
                running = !m_StorySystem.GetIsComplete();
            }

            return running;
        }
        
        public StoryChoiceDefinition GetStoryChoiceFromActorGuid(uint actorGuid)
        {
            StoryChoiceDefinition storyChoice = null;
            // With no active story the lookup is skipped and null is returned.
            if (m_StorySystem != null)
            {
                storyChoice = m_StorySystem.GetStoryChoiceFromActorGuid(actorGuid);
            }

            return storyChoice;
        }
    }
}

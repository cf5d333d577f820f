using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Profile;
using Assets.Code.Story;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Story;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// A hero story through the start: in the region after the inn (generated with the party picked), the stagecoach reaches
    /// the hero story stop; its enter-node screen entered, the story screen offers the hero's story, held to choose it; the
    /// story's intro (HERO_STORY_INTRO) plays and is continued, its results follow, the story is unlocked, and DRIVING returns.
    /// </summary>
    public class HeroStoryStartTests
    {
        [Fact]
        public void AStoryStopPlaysItsHeroStoryAndReturnsToDriving()
        {
            Assert.Equal(new[]
            {
                "driving in Farm", "reached StoryHero", "story screen open", "holding hero_a", "mode HERO_STORY_INTRO", "intro continued",
                "mode RESULTS", "mode DRIVING", "unlocked hero_a_story_0",
            }, StartHarness.Run<HeroStoryPlayer>(frames: 8000, option: "hero story")[^9..]);
        }
    }

    // The inn's player on to the next region, driving on into its stops; at the story screen it holds the button of the hero
    // offered a story (pointer down) until it is chosen, then lets go; it continues the intro once its button shows, and notes
    // the story unlocked when DRIVING returns.
    public class HeroStoryPlayer : InnPlayer
    {
        private StoryChoiceButtonBhv m_held;
        private bool m_released, m_continued;

        private void Awake()
        {
            EventManager.AddListener<EventReachedNode>(evt => { if (evt.m_NodeType == Assets.Code.Map.Generation.NodeType.STORY_HERO) Seen.Add("reached StoryHero"); });
        }

        protected override void Update()
        {
            base.Update();
            if (!Singleton<GameModeMgr>.HasInstance() || Singleton<GameModeMgr>.Instance.IsChangingState() || !CommonUiBhv.HasInstance()) return;
            if (m_held == null && CommonUiBhv.Instance.IsStoryScreenActive)
            {
                foreach (StoryChoiceButtonBhv button in FindObjectsOfType<StoryChoiceButtonBhv>())
                    if (button.Hoverable) m_held = button;
                if (m_held == null) return;
                Seen.Add("story screen open");
                Seen.Add("holding " + Assets.Code.Library.Library<uint, Assets.Code.Actor.ActorInstance>.Instance.GetLibraryElement(m_held.ActorGuid).ActorDataId);
                ExecuteEvents.Execute(m_held.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
            }
            else if (m_held != null && !m_released && !m_held.Hoverable)
            {
                // Chosen: the button is let go.
                ExecuteEvents.Execute(m_held.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler);
                m_released = true;
            }
            else if (GameModeMgr.CurrentMode == GameModeType.HERO_STORY_INTRO && !m_continued)
            {
                Button next = FindObjectOfType<HeroStoryIntroPresentationBhv>().transform.Find("continueButton").GetComponent<Button>();
                if (!next.gameObject.activeInHierarchy || !next.interactable) return;
                Click(next.transform);
                Seen.Add("intro continued");
                m_continued = true;
            }
            else if (m_continued && GameModeMgr.CurrentMode == GameModeType.DRIVING)
            {
                if (ProfileBhv.Instance.GetCurrentProfile().GetIsUnlocked("hero_a_story_0")) Seen.Add("unlocked hero_a_story_0");
                Application.Quit();
            }
        }
    }
}

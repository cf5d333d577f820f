using Assets.Code.Story.Events;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using System.Collections.Generic;

namespace Assets.Code.Story
{
    /// <summary>
    /// Wraps one story event: it builds the calculation and the state machine that drives it.
    /// </summary>
    public class StorySystem
    {
        private StoryStateMachine m_StoryStateMachine;
        private StoryCalculation m_StoryCalculation;
        private bool m_IsComplete = false;
        
        public StorySystem(StoryType storyType, IReadOnlyList<string> drawTags, IReadOnlyList<string> anyTags, string backgroundScene, string battleConfigurationTableId, StoryStateMachine.ShowResultDelegate showResultDelegate)
        {
            m_StoryCalculation = new StoryCalculation(storyType, drawTags, anyTags, backgroundScene, battleConfigurationTableId);
            m_StoryStateMachine = new StoryStateMachine(m_StoryCalculation, showResultDelegate);
        }
        public void Update()
        {
            m_StoryStateMachine.Update();

            if (m_StoryStateMachine.CurrentState == StoryState.END)
            {
                m_IsComplete = true;
            }
        }
        /// <summary>
        /// Reaching END is not enough to finish. Finishing also waits for the loot screen to close
        /// and for any game mode change to end, so the event does not finish under them.
        /// </summary>
        public bool GetIsComplete()
        {
            // Non-short-circuit & means the UI and game-mode singletons are queried even when the
            // event is not done.
            return m_IsComplete & !SingletonMonoBehaviour<CommonUiBhv>.Instance.IsLootActive & !Singleton<Game.GameModeMgr>.Instance.IsChangingState();
        }
        public StoryState GetStoryState()
        {
            return m_StoryStateMachine.CurrentState;
        }
        public StoryChoiceDefinition GetStoryChoiceFromActorGuid(uint actorGuid)
        {
            StoryChoiceDefinition retStoryChoice = null;
            if (m_StoryCalculation != null)
            {
                retStoryChoice = m_StoryCalculation.GetStoryChoiceFromActorGuid(actorGuid);
            }
            return retStoryChoice;
        }
    }
}

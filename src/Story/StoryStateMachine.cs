using Assets.Code.Story.Events;
using System;

namespace Assets.Code.Story
{
    /// <summary>
    /// Runs one story step per Update. State changes are queued and applied at the start of the
    /// next Update, so each state is entered on one frame and checked from then on.
    /// </summary>
    public class StoryStateMachine
    {
        /// <summary>
        /// Called when results are shown. It returns a poll function that reports true once the
        /// display is done, or null to finish straight away.
        /// </summary>
        public delegate Func<bool> ShowResultDelegate(uint selectedActorGuid, StoryChoiceDefinition storyChoiceDefinition);

        private StoryCalculation m_StoryCalculation;
        private ShowResultDelegate m_ShowResultDelegate;
        private Func<bool> m_ShowResultsFinishedDelegate;

        private StoryState m_CurrentState;
        private StoryState m_NextState;

        public StoryStateMachine(StoryCalculation storyCalculation, ShowResultDelegate showResultDelegate)
        {
            m_StoryCalculation = storyCalculation;
            // The current state starts at the enum's default and the next state at START, so the
            // first Update always enters START.
            m_NextState = StoryState.START;

            m_ShowResultDelegate = showResultDelegate;

            AddEventListeners();
        }
        public void Destroy()
        {
            RemoveEventListeners();
        }
        private void AddEventListeners()
        {
        }
        private void RemoveEventListeners()
        {
        }
        public void Update()
        {
            if (m_CurrentState != m_NextState)
            {
                SetState(m_NextState);
            }
            // A state's update runs on the same Update as its entry, so instant states can finish
            // and queue the next state within one frame.
            UpdateState(m_CurrentState);
        }
        private void QueueNextState(StoryState nextState)
        {
            m_NextState = nextState;
        }
        private void SetState(StoryState enterState)
        {
            // The order is exit old, then enter new, then raise the event, so listeners see the
            // new state already set up.
            StoryState exitState = m_CurrentState;
            OnExitState(m_CurrentState);

            m_CurrentState = enterState;
            OnEnterState(m_CurrentState);

            EventStoryStateChanged.Trigger(exitState, m_CurrentState);
        }
        private void OnEnterState(StoryState enterState)
        {
            switch (enterState)
            {
                case StoryState.START:
                {
                    m_StoryCalculation.GenerateStoryChoices();
                    break;
                }
                case StoryState.ALIGNMENT:
                {
                    m_StoryCalculation.ApplyAlignment();
                    break;
                }
                case StoryState.EFFECT:
                {
                    m_StoryCalculation.ApplyStoryChoiceEffects();
                    break;
                }
                case StoryState.SHOW_RESULT:
                {
                    if (m_ShowResultDelegate != null)
                    {
                        m_ShowResultsFinishedDelegate = m_ShowResultDelegate(m_StoryCalculation.SelectionActorGuid, m_StoryCalculation.SelectedStoryChoiceDefinition);
                    }
                    break;
                }
                case StoryState.APPLY_RESULT:
                {
                    m_StoryCalculation.ApplyStoryChoiceResult();
                    break;
                }
                case StoryState.APPLY_COST:
                {
                    m_StoryCalculation.ApplyStoryChoiceCost();
                    break;
                }
            }
        }
        private void UpdateState(StoryState updateState)
        {
            bool isStateComplete = false;
            switch (updateState)
            {
                case StoryState.CHOOSE:
                {
                    if (m_StoryCalculation.SelectedStoryChoiceDefinition != null)
                    {
                        isStateComplete = true;
                    }
                    break;
                }
                case StoryState.START:
                {
                    if (m_StoryCalculation.HasStoryChoices)
                    {
                        isStateComplete = true;
                    }
                    else
                    {
                        // With no choices to offer, every step is skipped and the machine goes
                        // straight to END.
                        m_NextState = StoryState.END;
                    }
                    break;
                }
                case StoryState.ALIGNMENT:
                case StoryState.EFFECT:
                case StoryState.APPLY_RESULT:
                case StoryState.APPLY_COST:
                {
                    isStateComplete = true;
                    break;
                }
                case StoryState.SHOW_RESULT:
                {
                    if (m_ShowResultsFinishedDelegate != null)
                    {
                        isStateComplete = m_ShowResultsFinishedDelegate.Invoke();
                    }
                    else
                    {
                        isStateComplete = true;
                    }
                    break;
                }
                case StoryState.INACTIVE:
                case StoryState.END:
                {
                    break;
                }
            }
            if (isStateComplete)
            {
                // Moving on means stepping to the next enum value, so the StoryState members must
                // stay in flow order. END and INACTIVE never advance.
                m_NextState = m_CurrentState + 1;
            }
        }
        private void OnExitState(StoryState exitState)
        {
            switch (exitState)
            {
                case StoryState.SHOW_RESULT:
                {
                    // Clears the poll so a finished display is not asked again on a later pass.
                    m_ShowResultsFinishedDelegate = null;
                    break;
                }
            }
        }
        public StoryState CurrentState { get { return m_CurrentState; } }
    }
}

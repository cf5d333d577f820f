/*
 * Asks listeners for the current combat presentation state and returns the request so the caller
 * can read CurrentState.
 */
using Assets.Code.Events;
using Assets.Code.Combat.Presentation;

namespace Assets.Code.Combat.Queries
{
    public class QueryCombatPresentationState : QueryBase
    {
        public CombatPresentationState CurrentState { get; set; }

        private QueryCombatPresentationState()
        {
            // Starts at INTRO, which is what the caller sees when no listener overwrites it.
            CurrentState = CombatPresentationState.INTRO;
        }

        public static QueryCombatPresentationState Trigger()
        {
            QueryCombatPresentationState request = new QueryCombatPresentationState();
            EventManager.TriggerEvent(request);

            return request;
        }
    }
}

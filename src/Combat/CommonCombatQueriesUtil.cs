/*
 * Reports whether the selected actor is AI-driven: true only when an actor is selected, has a
 * controller, and that controller reports its input as not valid.
 */
using Assets.Code.Actor.Queries;

namespace Assets.Code.Combat
{
    public static class CommonCombatQueriesUtil
    {
        public static bool IsAnEnemyAITurn()
        {
            var selectedActor = QuerySelectedActor.Trigger().SelectedActor;
            if (selectedActor == null)
            {
                return false;
            }
            return selectedActor.Controller != null && !selectedActor.Controller.GetIsInputValid();
        }
    }
}

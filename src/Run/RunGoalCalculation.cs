/*
 * Picks a random run goal for one actor. It first collects the goals already held by actors in the
 * actor library. It then walks the run-goal categories in library order and tests each goal of an
 * open category against its generation conditions, the actor's class, the actor's current and
 * completed goals, the player's completion limit and that held set. Valid goals go into a weighted
 * bag with their chance as weight. One goal is drawn from the RUN_GOAL random stream, or null is
 * returned when the bag cannot give a value.
 */
using Assets.Code.Actor;
using Assets.Code.Condition;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Math.Randomizer;
using Assets.Code.Profile;
using Assets.Code.UI;
using Assets.Code.Utils;
using RedExternal;
using System.Collections.Generic;

namespace Assets.Code.Run
{
    public static class RunGoalCalculation
    {
        public static RunGoalDefinition RollRunGoal(ActorInstance actor)
        {
            RunGoalDefinition runGoalDefinition = null;

            // Goals currently held by any actor in the library, including the given actor if it is
            // there. A goal found in this list is rejected, so a held goal is not handed to a
            // second actor.
            List<RunGoalDefinition> firstRerollRunGoals = new List<RunGoalDefinition>();

            int firstRerollINstanceCount = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetNumberOfLibraryElements();
            for (int index = 0; index < firstRerollINstanceCount; index++)
            {
                ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElementAtIndex(index);
                if (actorInstance == null)
                {
                    continue;
                }

                if (actorInstance.RunGoal == null)
                {
                    continue;
                }

                firstRerollRunGoals.Add(actorInstance.RunGoal);
            }

            WeightedBag<RunGoalDefinition> runGoalWeightedBag = new WeightedBag<RunGoalDefinition>();

            // get categories
            IReadOnlyList<RunGoalCategoryDefinition> runGoalCategories = SingletonMonoBehaviour<Library<string, RunGoalCategoryDefinition>>.Instance.GetLibraryElements();

            // get run goals for each category

            List<string> completedPriorRunGoalCategoryIds = new List<string>();
            // A category with a prerequisite opens only if that prerequisite came earlier in
            // library order and had no valid goal. For example, if category A yields no valid
            // goal, a later category B requiring A opens, but a single valid goal in A keeps B
            // closed. A category skipped here is never recorded, so categories that depend on it
            // stay closed too.
            foreach (RunGoalCategoryDefinition runGoalCategory in runGoalCategories)
            {
                bool isRunGoalCategoryValid = true;

                // check for any prerequisite categories
                if (!StringUtils.IsNullOrEmpty( runGoalCategory.m_PrerequisiteRunGoalCategoryId))
                {
                    isRunGoalCategoryValid &= completedPriorRunGoalCategoryIds.Contains(runGoalCategory.m_PrerequisiteRunGoalCategoryId);
                }

                if ( !isRunGoalCategoryValid )
                {
                    continue;
                }

                // Stays true when the category gives no valid goal, including when it has no goals
                // at all, and the category then counts as done for later prerequisites.
                bool hasExhaustedRunGoalCategory = true;

                // check filter each run goal checked
                foreach ( RunGoalDefinition runGoal in LibraryRunGoal.LibraryRunGoalInstance.GetLibraryElementsByCategory( runGoalCategory ) )
                {
                    bool isRunGoalValid = true;

                    string runGoalInvalidReason = null;
                    // Records only the first label reached after the goal turns invalid. A check
                    // without a label is reported by the next label, so an active-goal failure
                    // shows as complete and a completion-limit failure shows as existing.
                    void SetRunGoalInvalidReason( string reason ) 
                    {
                        if ( isRunGoalValid == false && runGoalInvalidReason == null )
                        {
                            runGoalInvalidReason = reason;
                        }
                    }

                    var input = new ConditionCalculation.Input( actor );
                    // The &= chain still runs every later check after a failure, and once the flag
                    // is false it never returns to true.
                    isRunGoalValid &= ConditionCalculation.IsAnyConditionsMet( runGoal.GenerationAnyConditions, input );
                    isRunGoalValid &= ConditionCalculation.IsAllConditionsMet( runGoal.GenerationAllConditions, input );
                    SetRunGoalInvalidReason("conditions");

                    // check if valid for ActorClass
                    isRunGoalValid &= runGoal.GetIsValidForActorDataClass( actor.ActorDataClass );
                    SetRunGoalInvalidReason("class");

                    // check if already active on actor
                    isRunGoalValid &= actor.RunGoal != runGoal;

                    // check if already completed on actor
                    isRunGoalValid &= !actor.GetIsRunGoalComplete( runGoal );
                    SetRunGoalInvalidReason("complete");

                    // check completion by player
                    if ( runGoal.m_CompletionLimit > 0 )
                    {
                        // A limit of zero or less means unlimited. With a limit of 3 and 3
                        // recorded completions for this id, the goal is rejected.
                        int completionReached = SingletonMonoBehaviour<PlayerCollectionMgr>.Instance.SaveInstance.GetRunGoalCompletedCount( runGoal.m_Id );

                        isRunGoalValid &= completionReached < runGoal.m_CompletionLimit;
                    }

                    // check if already held by another actor
                    isRunGoalValid &= !firstRerollRunGoals.Contains( runGoal );
                    SetRunGoalInvalidReason("existing");

                    if (isRunGoalValid)
                    {
                        RedDebug.Log(TextBasedEditorPrefsBaseType.RUN_GOAL_TAG, string.Format("run goal [{0}] is valid for actor [{1}-{2}]", runGoal.m_Id, actor.ActorDataId, actor.m_ActorGuid));
                        // The goal's m_Chance is passed as its weight in the bag.
                        runGoalWeightedBag.AddValueWeight( runGoal, runGoal.m_Chance );

                        hasExhaustedRunGoalCategory = false;
                    }
                    else 
                    {
                        RedDebug.Log(TextBasedEditorPrefsBaseType.RUN_GOAL_TAG, string.Format("run goal [{0}] is invalid for actor [{1}-{2}] because of {3}", runGoal.m_Id, actor.ActorDataId, actor.m_ActorGuid, runGoalInvalidReason));
                    }
                }

                if ( hasExhaustedRunGoalCategory )
                {
                    completedPriorRunGoalCategoryIds.Add( runGoalCategory.m_Id );
                }
            }

            // When the bag reports it cannot draw, the result stays null.
            if ( runGoalWeightedBag.CanGetRandomValue() )
            {
                runGoalDefinition = runGoalWeightedBag.GetRandomValue(RandomIdentifier.RUN_GOAL);
            }

            return runGoalDefinition;
        }
    }
}

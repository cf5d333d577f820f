/*
 * Builds player-facing text for a run goal from its condition lists, using the condition
 * description helpers and localized strings.
 */
using System.Text;

using Assets.Code.Actor;
using Assets.Code.Condition;
using Assets.Code.Locale;
using Assets.Code.Run;
using Assets.Code.Utils;

public static class RunGoalDescription
{
    /// <summary>
    /// All-condition text comes before any-condition text; if both are empty the result is an empty
    /// string and no candle bonus text is added either.
    /// </summary>
    public static string GetDescription(RunGoalDefinition runGoal, bool addCandleBonus = false)
    {
        StringBuilder descriptionBuilder = new StringBuilder();
        string description = string.Empty;
        var score = runGoal.m_Score;

        if (runGoal.AllConditions != null && runGoal.AllConditions.Count > 0)
        {
            description += ConditionDescription.GetAllConditionStrings(
                runGoal.AllConditions,
                false
                );
        }

        if (runGoal.AnyConditions != null && runGoal.AnyConditions.Count > 0)
        {
            description += ConditionDescription.GetAnyConditionStrings(
                runGoal.AnyConditions,
                false
                );
        }

        if (string.IsNullOrEmpty(description) == false)
        {
            if (descriptionBuilder.Length > 0)
            {
                descriptionBuilder.AppendLine();
            }

            if (addCandleBonus)
            {
                // The localized candle_bonus_tooltip format gets the goal's m_Score as its first
                // argument, and the condition text follows it directly.
                descriptionBuilder.Append(string.Format(Singleton<Localization>.Instance.GetString("candle_bonus_tooltip"), score) + description);
            }
            else
            {
                descriptionBuilder.Append(description);
            }
        }

        return descriptionBuilder.ToString();
    }

    public static string GetProgressFlavourString(RunGoalDefinition runGoal)
    {
        // The key is built from the goal id, e.g. id "x" gives run_goal_progress_x_label.
        return Singleton<Localization>.Instance.TryGetString("run_goal_progress_" + runGoal.m_Id + "_label");
    }

    /// <summary>
    /// Progress is shown for one condition only: the first all-condition if any exist, otherwise
    /// the first any-condition, otherwise an empty string.
    /// </summary>
    public static string GetProgressString(RunGoalDefinition runGoal, ActorInstance actor)
    {
        if (runGoal.AllConditions != null && runGoal.AllConditions.Count > 0)
        {
            ConditionCalculation.Input input = new ConditionCalculation.Input(actor);
            return ConditionDescription.GetConditionProgressString(runGoal.AllConditions[0], input);
        }
        else if (runGoal.AnyConditions != null && runGoal.AnyConditions.Count > 0)
        {
            ConditionCalculation.Input input = new ConditionCalculation.Input(actor);
            return ConditionDescription.GetConditionProgressString(runGoal.AnyConditions[0], input);
        }

        return string.Empty;
    }
}

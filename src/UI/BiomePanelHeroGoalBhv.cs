/*
 * Fills one hero goal row: the actor's portrait, the goal text with its progress, and the goal's
 * score. The row is styled according to whether the actor has completed that goal. Values go both
 * to a DataContextBhv under fixed keys and directly to m_goalText.
 */
using Assets.Code.Actor;
using Assets.Code.Data;
using Assets.Code.Run;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using TMPro;
using UnityEngine;

namespace Assets.Code.UI
{
    public class BiomePanelHeroGoalBhv : MonoBehaviour
    {
        [SerializeField]
        private DataContextBhv m_dataContextBhv;
        [SerializeField]
        private GameObject m_completedCheckmarkObj;
        [SerializeField]
        private TextMeshProUGUI m_goalText;
        [SerializeField]
        private Color m_completedGoalColor;


        public void Populate(RunGoalDefinition runGoal, ActorInstance actor, Sprite portrait)
        {
            bool isComplete = actor.GetIsRunGoalComplete(runGoal);

            // The progress flavour string is preferred; the plain description is the fallback when
            // it is null or empty.
            string descriptionString = RunGoalDescription.GetProgressFlavourString(runGoal);
            if (string.IsNullOrEmpty(descriptionString))
            {
                descriptionString = RunGoalDescription.GetDescription(runGoal, false);
            }
            string goalProgressString = descriptionString + " " + RunGoalDescription.GetProgressString(runGoal, actor);

            m_dataContextBhv.SetSpriteValue("actor_sprite", portrait);
            m_dataContextBhv.SetStringValue("actor_goal", goalProgressString);
            m_dataContextBhv.SetStringValue("candle_score", runGoal.m_Score.ToString());

            m_goalText.text = goalProgressString;

            // Completed goals show the checkmark, strike the text through and grey the candle.
            // Otherwise the row gets normal text, a white candle and the shared positive colour
            // for the score. Every value is set in both branches, so reusing a row for another
            // goal leaves no stale styling.
            m_completedCheckmarkObj.SetActive(isComplete);
            if (isComplete)
            {
                m_goalText.fontStyle = FontStyles.Strikethrough;
                m_dataContextBhv.SetColorValue("candle_score_color", m_completedGoalColor);
                m_dataContextBhv.SetColorValue("candle_color", Color.grey);
            }
            else
            {
                m_goalText.fontStyle = FontStyles.Normal;
                m_dataContextBhv.SetColorValue("candle_score_color", CommonUiBhv.Instance.PositiveColour);
                m_dataContextBhv.SetColorValue("candle_color", Color.white);
            }
        }
    }
}

/*
 * Shows one line of the game over score breakdown: a localized reason, the score including its
 * modifier, and a tooltip taken from the same key with a "_tooltip" suffix. Init stores the values
 * and calls Refresh. Refresh pushes them into a DataContextBhv and queues the tooltip text for
 * after the tooltip starts.
 */
using Assets.Code.Audio;
using Assets.Code.Data;
using Assets.Code.Locale;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.UI
{
    public class GameOverScoreLabelBhv : MonoBehaviour
    {
        [SerializeField]
        private DataContextBhv m_dataContextBhv;
        [SerializeField]
        private TextTooltipBhv m_textTooltipBhv;

        private string m_locKey;
        private int m_score;
        private int m_scoreModifier;

        public void Init(string locKey, int score, int scoreModifier)
        {
            m_locKey = locKey;
            m_score = score;
            m_scoreModifier = scoreModifier;
            m_textTooltipBhv.AddPostStartCallback(delegate ()
            {
                // The whole string, including the colour placeholder, is passed through
                // GetSubstitutedText before populating the tooltip.
                string text = "<color=#{item_discardline}>" + Singleton<Localization>.Instance.GetString(locKey + "_tooltip") + "</color>";
                m_textTooltipBhv.Populate(Singleton<Localization>.Instance.GetSubstitutedText(text));
            });
            Refresh();
        }

        public void Refresh()
        {
            // valid_score depends only on the base score, so a zero score with a nonzero modifier
            // is still flagged invalid.
            bool validScore = m_score != 0;
            m_dataContextBhv.SetBoolValue("valid_score", validScore);
            m_dataContextBhv.SetStringValue("score_reason", Singleton<Localization>.Instance.GetString(m_locKey));
            // Example: a score of 10 with modifier -3 shows "7" in the negative colour. With
            // modifier 0, score_colour is left unchanged from any earlier value.
            m_dataContextBhv.SetStringValue("score_value", (m_score + m_scoreModifier).ToString());
            if (m_scoreModifier != 0)
            {
                Color c = m_scoreModifier > 0 ? CommonUiBhv.Instance.PositiveColour : CommonUiBhv.Instance.NegativeColour;
                m_dataContextBhv.SetColorValue("score_colour", c);
            }

            m_textTooltipBhv.AddPostStartCallback(delegate ()
            {
                string text = "<color=#{item_discardline}>" + Singleton<Localization>.Instance.GetString(m_locKey + "_tooltip") + "</color>";
                m_textTooltipBhv.Populate(Singleton<Localization>.Instance.GetSubstitutedText(text));
            });
        }
    } 
}

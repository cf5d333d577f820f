/*
 * Canvas-side panel for reward-linked tooltips. It extends the skill tooltip element with a skill
 * section and a text-reward section, which can be toggled inside a horizontal layout. Setting
 * RewardText writes the text to both the data context and the label. It then forces the size
 * fitters and layout of the label and its parent so the sizes are right within the same frame.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI.Tooltips
{
    public class RewardLinkedTooltipCanvasElement : SkillTooltipCanvasElementBhv
    {
        [SerializeField] private GameObject m_skillTooltipObj;
        [SerializeField] private GameObject m_textRewardTooltipObj;
        [SerializeField] private HorizontalLayoutGroup m_layoutContainer;
        [SerializeField] private TextMeshProUGUI m_rewardText;
        public string RewardText
        {
            set
            {
                m_dataContextBhv.SetStringValue("reward_tooltip_text", value);
                m_rewardText.text = value;

                // The label is fitted and rebuilt before its parent, because the parent's fitter
                // sizes itself from the child. Both objects must carry a ContentSizeFitter.
                ContentSizeFitter textFitter = m_rewardText.GetComponent<ContentSizeFitter>();
                textFitter.SetLayoutHorizontal();
                textFitter.SetLayoutVertical();

                LayoutRebuilder.ForceRebuildLayoutImmediate(m_rewardText.GetComponent<RectTransform>());

                ContentSizeFitter textFitterParent = m_rewardText.transform.parent.GetComponent<ContentSizeFitter>();
                textFitterParent.SetLayoutHorizontal();
                textFitterParent.SetLayoutVertical();

                LayoutRebuilder.ForceRebuildLayoutImmediate(m_rewardText.transform.parent.GetComponent<RectTransform>());
            }
        }
        public string SkillRewardTitle
        {
            set
            {
                // The title goes only to the data context, not to a label held here.
                m_dataContextBhv.SetStringValue("skill_title", value);
            }
        }

        public void SetSkillTooltipActive(bool active)
        {
            m_skillTooltipObj.SetActive(active);
        }
        public void SetTextRewardTooltipActive(bool active)
        {
            m_textRewardTooltipObj.SetActive(active);
        }
        /// <summary>
        /// Sets where children sit inside the horizontal group, which the caller uses to make
        /// content grow up or down.
        /// </summary>
        public void SetLayoutContainerAlignment(TextAnchor anchor)
        {
            m_layoutContainer.childAlignment = anchor;
        }
    }
}

/*
 * Drives a tooltip whose canvas panel shows main text plus an optional reward section, which is
 * either a skill or a line of reward text. Awake registers the panel with the tooltip canvas
 * singleton. Populate then stores the inputs and switches the panel's sections on or off. Pointer
 * enter and select show the tooltip only when main text is set, and first choose whether it sits
 * above or below the trigger based on screen height. While enabled, Update keeps moving the
 * display position.
 */
using Assets.Code.Actor;
using Assets.Code.Skill;
using Assets.Code.UI.Canvases;
using Assets.Code.Utils;
using UnityEngine.EventSystems;

namespace Assets.Code.UI.Tooltips
{
    public class RewardLinkedTooltipBhv : TooltipUiBhv
    {
        /// <summary>
        /// Checks HasTooltipPanel before adding, so repeated calls never register a second panel
        /// for the same tooltip.
        /// </summary>
        public void AttemptToAddPanel()
        {
            if (!SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.HasTooltipPanel(this))
            {
                SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.AddRewardLinkedTooltipPanel(this);
            }
        }

        public void Populate(string text, ActorDataSkill skill = null, string rewardText = null)
        {
            // Without a canvas instance nothing is stored, so m_text stays empty and hover and
            // select do nothing.
            if (SingletonMonoBehaviour<TooltipCanvasUiBhv>.HasInstance(false))
            {
                m_text = text;
                m_rewardText = rewardText;
                m_skill = skill;
                // True when a skill is given or the reward text is non-empty, which are the two
                // cases that switch a reward section on below.
                m_hasAdditionalRewards = (m_skill != null || !string.IsNullOrEmpty(rewardText));
                SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetTooltipText(this, m_text);

                // The skill wins: when both a skill and reward text are passed, only the skill
                // section is shown, and rewardText is stored but not displayed.
                if (skill != null)
                {
                    SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetRewardLinkedSkillTooltipActive(this, true);
                    SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetRewardLinkedTextRewardTooltipActive(this, false);

                    SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetRewardLinkedSkillTooltipTitleText(this,
                        SkillDescription.GetNameText(skill));
                    SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetSkillTooltipText(this, 
                        SkillDescription.GetTopBarString(skill));
                    SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetSkillTooltipDataSkill(this, skill);
                }
                else if (!string.IsNullOrEmpty(rewardText))
                {
                    SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetRewardLinkedSkillTooltipActive(this, false);
                    SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetRewardLinkedTextRewardTooltipActive(this, true);
                    SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetRewardLinkedTextRewardTooltip(this, rewardText);
                }
                else
                {
                    // With neither input, both sections are hidden and only the main text remains.
                    SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetRewardLinkedSkillTooltipActive(this, false);
                    SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetRewardLinkedTextRewardTooltipActive(this, false);
                }

                // The layout is rebuilt after every section toggle so the panel's size matches the
                // sections now active.
                SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.RebuildTooltipLayoutAndUpdatePosition(this);
            }
        }
        protected override void Awake()
        {
            // Registering here means the panel exists before Populate or a hover targets this
            // tooltip.
            AttemptToAddPanel();
            base.Awake();
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            // Empty main text blocks the whole hover, including the base handling.
            if (!string.IsNullOrEmpty(m_text))
            {
                m_isHovering = true;
                ReanchorTooltipByPosition(eventData.position);
                Show();
                base.OnPointerEnter(eventData);
            }
        }

        public override void OnSelect(BaseEventData eventData)
        {
            if (!string.IsNullOrEmpty(m_text))
            {
                m_isHovering = true;
                // Selection has no pointer, so the object's own transform position is used; its z
                // is dropped in the conversion to Vector2.
                ReanchorTooltipByPosition(gameObject.transform.position);
                Show();
                base.OnSelect(eventData);
            }
        }

        private void ReanchorTooltipByPosition(UnityEngine.Vector2 position)
        {
            // Below is chosen only when auto anchoring is on and the point is in the top 30% of
            // the screen. For example, on a 1080-pixel-high screen the limit is 756, so y = 800
            // places the tooltip below.
            if (m_autoAnchor && position.y > UnityEngine.Screen.height * 0.7f)
            {
                // At the top of the screen, so anchor the tooltip below
                SetTooltipPivotY(1.0f);
                SetTooltipNormalizedY(0.0f);
                SetBasePixelOffsetY(-10.0f);
                // Upper-left alignment pairs with the top pivot, while lower-left pairs with the
                // bottom pivot in the default branch.
                SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetRewardLinkedTooltipAnchor(
                    this, UnityEngine.TextAnchor.UpperLeft);
            }
            else
            {
                // Default to anchoring above
                SetTooltipPivotY(0.0f);
                SetTooltipNormalizedY(1.0f);
                SetBasePixelOffsetY(10.0f);
                SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetRewardLinkedTooltipAnchor(
                    this, UnityEngine.TextAnchor.LowerLeft);
            }
        }

        public void Show()
        {
            // Show and Hide only flip IsVisible, and leave the text and anchoring unchanged.
            IsVisible = true;
        }

        public void Hide()
        {
            IsVisible = false;
        }

        public override void OnHoverStopped()
        {
            base.OnHoverStopped();
            m_isHovering = false;
        }

        protected override void Update()
        {
            base.Update();
            // The display position is followed only while the tooltip is enabled.
            if (IsEnabled)
            {
                UpdateDisplayPosition();
            }
        }

        /// <summary>
        /// Defaults to false, so the tooltip anchors above unless this is switched on.
        /// </summary>
        public void SetAutoAnchoringActive(bool active)
        {
            m_autoAnchor = active;
        }

        private string m_text;
        private string m_rewardText; // Reward text
        private ActorDataSkill m_skill;

        private bool m_isHovering = false;
        private bool m_hasAdditionalRewards = false;
        private bool m_autoAnchor = false;
    }
}

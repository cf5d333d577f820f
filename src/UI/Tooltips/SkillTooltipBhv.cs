/*
 * Tooltip for a skill that is looked up by id in the skill library singleton. Populate records the
 * actor guid, clears the body text, and calls the overridable PopulateFromId. That call appends
 * the skill's top bar string, takes its name as the title, and passes both to the canvas. Hover
 * starts only once a title has been resolved. When targeting is enabled, the skill data is sent to
 * the canvas again with the active actor guid.
 */
using Assets.Code.Actor;
using Assets.Code.Library;
using Assets.Code.Skill;
using Assets.Code.UI.Canvases;
using Assets.Code.UI.Elements;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.UI.Tooltips
{
    public class SkillTooltipBhv : TooltipUiBhv
    {
        public void Populate(string skillId, uint actorGuid = 0)
        {
            m_activeActorGuid = actorGuid;
            // Cleared so that text appended by AddTextFromSkillId starts fresh on each Populate.
            m_text = string.Empty;
            PopulateFromId(skillId);

            SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetTooltipText(this, m_titleText);
            SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetSkillTooltipText(this, m_text);
        }

        /// <summary>
        /// A virtual hook, so subclasses can build the text from one or more ids.
        /// </summary>
        protected virtual void PopulateFromId(string skillId)
        {
            AddTextFromSkillId(skillId);
        }

        protected override void Awake()
        {
            // The panel is added only when a canvas exists and has no panel for this tooltip yet.
            if (SingletonMonoBehaviour<TooltipCanvasUiBhv>.HasInstance(false) &&
                    !SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.HasTooltipPanel(this))
                SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.AddSkillTooltipPanel(this);
            base.Awake();
        }

        protected override void Start()
        {
            base.Start();
        }

        protected void AddTextFromSkillId(string skillId)
        {
            m_actorDataSkill =
                SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(skillId);

            // For an unknown id nothing is sent here, and m_titleText keeps whatever value it held
            // before.
            if (m_actorDataSkill != null)
            {
                m_text += SkillDescription.GetTopBarString(m_actorDataSkill);
                m_titleText = SkillDescription.GetNameText(m_actorDataSkill);
                SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetSkillTooltipDataSkill(this, m_actorDataSkill, m_activeActorGuid);
                SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetTooltipText(this, m_titleText);
                SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetSkillTooltipText(this, m_text);
            }
        }

        public override void OnHoverStarted()
        {
            // After Reset, or before any successful lookup, the title is null and hover does
            // nothing.
            if (!string.IsNullOrEmpty(m_titleText))
            {
                base.OnHoverStarted();
                if (m_ShowTargeting)
                {
                    SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetSkillTooltipDataSkill(this, m_actorDataSkill, m_activeActorGuid);
                }
            }
        }

        /// <summary>
        /// Clears the text and the guid but keeps m_actorDataSkill.
        /// </summary>
        public void Reset()
        {
            m_titleText = null;
            m_text = null;
            m_activeActorGuid = 0;
        }

        [Header("Skill Tooltip")]
        [SerializeField] private bool m_ShowTargeting;
        [SerializeField] private bool m_ShowCooldown;
        [SerializeField] private bool m_ShowResult;
        private string m_titleText;
        private string m_text;
        private ActorDataSkill m_actorDataSkill;
        /// <summary>
        /// Zero is the value Populate uses when no actor guid is given.
        /// </summary>
        protected uint m_activeActorGuid = 0;
    }
}

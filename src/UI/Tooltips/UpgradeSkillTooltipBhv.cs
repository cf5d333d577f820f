/*
 * Skill tooltip for upgrades whose canvas panel has an extra upgrade section. PopulateFromId picks
 * one of three displays: the unlocked skill alone, the requirements plus the upgrade result, or
 * base-skill text when the id has no unlock definition. It also sets the flags that gate the
 * section. When m_expandable is set, the section stays collapsed until the hold action or the
 * toggle action reveals it while the panel is active. Otherwise the section is shown whenever the
 * skill is not unlocked and the id is not blocked. SetIsUnlocked must run before PopulateFromId,
 * because PopulateFromId reads m_isUnlocked.
 */
using Assets.Code.Actor;
using Assets.Code.Inputs;
using Assets.Code.Library;
using Assets.Code.Skill;
using Assets.Code.UI.Canvases;
using Assets.Code.Unlock;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.UI.Tooltips
{
    public class UpgradeSkillTooltipBhv : SkillTooltipBhv {
        private const string INPUT_ACTION_UPGRADE_TOOLTIP_HOLD = "UIAltModifier";
        /// <summary>
        /// The same value decides both adding listeners in Start and removing them in OnDestroy, so
        /// the pair matches only if it stays unchanged between those calls.
        /// </summary>
        [SerializeField] private bool m_expandable = false;
        private bool m_isUnlocked;
        private bool m_isHovering;
        /// <summary>
        /// This state is kept across hovers, so a new hover opens already expanded while the hold
        /// is down or the toggle is on.
        /// </summary>
        private bool m_isUpgradeHolding;
        /// <summary>
        /// Set only for an expandable tooltip whose id has no unlock definition, and cleared again
        /// at the start of every PopulateFromId.
        /// </summary>
        private bool m_expandableBlocked;

        public void SetIsUnlocked(bool unlocked)
        {
            m_isUnlocked = unlocked;
        }

        /// <summary>
        /// Registering through the upgrade-specific canvas call before base.Awake makes the base
        /// post-installer callback find the panel and skip the generic registration. If no canvas
        /// exists yet, only the base path runs.
        /// </summary>
        protected override void Awake()
        {
            if(SingletonMonoBehaviour<TooltipCanvasUiBhv>.HasInstance(false) && !SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.HasTooltipPanel(this))
            {
                SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.AddUpgradeSkillTooltipPanel(this);

                CheckIfTooltipIsExpandable();
            }
            base.Awake();
        }

        protected override void Start() {
            base.Start();

            if(m_expandable)
            {
                InputSystemBhv.AddListener(INPUT_ACTION_UPGRADE_TOOLTIP_HOLD, HandleInputStoryIconDescription);
                InputSystemBhv.AddListener("UpgradedSkillInfo", HandleToggleMoreInfo);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (m_expandable)
            {
                InputSystemBhv.RemoveListener(INPUT_ACTION_UPGRADE_TOOLTIP_HOLD, HandleInputStoryIconDescription);
                InputSystemBhv.RemoveListener("UpgradedSkillInfo", HandleToggleMoreInfo);
            }
        }

        /// <summary>
        /// Every performed event flips the toggle, even when no panel is active. The section is
        /// only updated when the panel is active and the skill is neither unlocked nor blocked.
        /// </summary>
        private void HandleToggleMoreInfo(string actionname, InputActionDelegateValues values)
        {
            if (values.m_performed)
            {
                m_isUpgradeHolding = !m_isUpgradeHolding;
            }

            if (SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.IsTooltipActive(this))
            {
                if (m_isUnlocked || m_expandableBlocked)
                {
                    return;
                }

                if (values.m_performed)
                {
                    SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetUpgradeObjectsActive(this, m_isUpgradeHolding);
                }
            }
        }

        /// <summary>
        /// The panel follows press (performed) and release (canceled). The held state is updated
        /// afterwards, even for an inactive panel, so OnHoverStarted can use it later.
        /// </summary>
        private void HandleInputStoryIconDescription(string action, InputActionDelegateValues values)
        {
            if (SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.IsTooltipActive(this))
            {
                if(m_isUnlocked || m_expandableBlocked)
                {
                    return;
                }

                if (values.m_performed)
                {
                    SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetUpgradeObjectsActive(this, true);
                }
                else if(values.m_canceled)
                {
                    SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetUpgradeObjectsActive(this, false);
                }
            }

            if (values.m_performed)
            {
                m_isUpgradeHolding = true;
            }
            else if (values.m_canceled)
            {
                m_isUpgradeHolding = false;
            }
        }

        /// <summary>
        /// m_expandableBlocked is reset first, so a previous id's block does not carry over.
        /// </summary>
        protected override void PopulateFromId(string upgradeId)
        {
            UnlockDefinition def = SingletonMonoBehaviour<Library<string, UnlockDefinition>>.Instance.GetLibraryElement(upgradeId);
            m_expandableBlocked = false;
            if (def != null)
            {
                CheckIfTooltipIsExpandable();
                if (m_isUnlocked)
                {
                    SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetUpgradeObjectsActive(this, false);
                    AddTextFromSkillId(def.m_Id);
                    return;
                }

                foreach (string reqId in def.RequirementIds)
                {
                    AddTextFromSkillId(reqId);
                }

                SetUpgradeFromSkillId(def.m_Id);

                if (m_expandable)
                {
                    // CheckIfTooltipIsExpandable may have shown the section. Expandable tooltips
                    // collapse it here until the input reveals it.
                    SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetUpgradeObjectsActive(this, false);
                }
                else
                {
                    SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetUpgradeObjectsActive(this, true);
                }
            }
            else
            {
                // Fallback for ids without an unlock definition: a trailing "_u" is stripped, for
                // example "fireball_u" becomes "fireball". Using upgradeId.Length is correct here
                // because skillId still equals upgradeId.
                string skillId = upgradeId;
                string suffix = "_u";
                if(skillId.EndsWith(suffix))
                {
                    skillId = skillId.Remove(upgradeId.Length - suffix.Length);
                }

                AddTextFromSkillId(skillId);
                if (m_expandable)
                {
                    m_expandableBlocked = true;
                }
                else
                {
                    SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetSkillTooltipUpgradeText(this, string.Empty);
                    SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetSkillTooltipUpgradeDataSkill(this, null, 0);
                }
                // This runs after m_expandableBlocked is set, so an expandable tooltip reports
                // itself as not expandable for this id.
                CheckIfTooltipIsExpandable();
            }
        }

        private void SetUpgradeFromSkillId(string skillId)
        {
            ActorDataSkill skill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(skillId);
            if (skill != null)
            {
                SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetSkillTooltipUpgradeText(this, SkillDescription.GetTopBarString(skill, null));
                SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetSkillTooltipUpgradeDataSkill(this, skill, m_activeActorGuid);
            }
        }

        public override void OnHoverStarted() {
            if (m_expandable)
            {
                if (m_isUpgradeHolding && !m_isUnlocked && !m_expandableBlocked)
                {
                    SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetUpgradeObjectsActive(this, true);
                }
                else
                {
                    SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetUpgradeObjectsActive(this, false);
                }
            }

            // The panel is parked off-screen before it becomes visible, so it does not appear at a
            // stale spot before the layout rebuild sizes and positions it.
            SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetTooltipPosition(this, new Vector2(-Screen.width, -Screen.height));
            IsVisible = true;
            // push forward refreshing after this function finishes
            SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.RebuildTooltipLayoutAndUpdatePosition(this);
            base.OnHoverStarted();

            // This is set only after showing, so Update starts following the anchor from the next
            // frame.
            m_isHovering = true;
        }

        public override void OnHoverStopped() {
            if (m_expandable)
            {
                SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetUpgradeObjectsActive(this, false);
            }

            base.OnHoverStopped();
            m_isHovering = false;
        }

        protected override void Update()
        {
            if (IsEnabled && m_isHovering)
            {
                UpdateDisplayPosition();
            }
        }

        /// <summary>
        /// The canvas is told the panel is expandable only when m_expandable is set and the skill
        /// is neither unlocked nor blocked. The expandable branch then also requires the canvas to
        /// report that flag, which was just set from the same conditions.
        /// </summary>
        private void CheckIfTooltipIsExpandable()
        {
            SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetSkillTooltipUpgradeExpandable(this, m_expandable && (!m_isUnlocked && !m_expandableBlocked));
            
            if (m_expandable)
            {
                SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetUpgradeObjectsActive(this, SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.GetSkillTooltipUpgradeExpandable(this) && (!m_isUnlocked  && !m_expandableBlocked));
            }
            else
            {
                SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetUpgradeObjectsActive(this, (!m_isUnlocked && !m_expandableBlocked));
            }
        }
    }
}

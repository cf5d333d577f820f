/*
 * Shows a combat banner with a localized skill name, raising it when a skill is selected or
 * activated and hiding it either at once or with a timed fade. Skill selection events,
 * OnSkillActivated and combat presentation state changes all feed one shared activation counter,
 * so Activate and Deactivate calls must be paired: only the first Activate and the Deactivate that
 * brings the count back to zero change what is shown. Text and colour are pushed into the
 * DataContextBhv under string keys, while visibility comes from the alpha of every child
 * CanvasGroup and from the active object. After each show or hide, the parent
 * CombatInterfaceBarUiBhv, if there is one, is asked to refresh its skill background.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Combat.Presentation;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Inputs;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Tests;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;


namespace Assets.Code.UI.Combat
{
    [RequireComponent(typeof(DataContextBhv))]
    [RequireComponent(typeof(CanvasGroup))]
    public class SkillBannerBhv : UiBaseBhv, ISkillActivated, IMonobehaviourValidationTest, IOnCombatPresentationStateChange
    {
        [Header("Skill Banner")]

        [SerializeField]
        private DataContextBhv m_dataContextBhv;

        [SerializeField]
        private GameObject m_activeObject;

        [SerializeField]
        private GameObject m_alwaysInputControllerLegendObj;        // (this legend is only shown for l/rt, all other buttons only show based on device... not ideal for this shared banner.)

        [Header("Timing")]
        [SerializeField]
        private CombatBeat m_HideNoZoomBeat;

        private CanvasGroup[] m_CanvasGroups;
        private SkillPresentationData m_CurrentSkillPresentationData;
        /// <summary>
        /// Counts outstanding Activate calls. Deactivate clamps it at zero, so an extra Deactivate
        /// never leaves it negative.
        /// </summary>
        private int m_ActivationRequests = 0;
        /// <summary>
        /// Holds the running fade-out, so a later Activate or an immediate Deactivate can stop it,
        /// and a second fade is not started.
        /// </summary>
        private Coroutine m_DeactivationRoutine;

        [Header("Colours")]
        [SerializeField]
        private Color m_RegularColor = Color.white;

        [SerializeField]
        private Color m_CritTextColour = Color.red;

        /// <summary>
        /// Fade-out length in seconds, used as the divisor for the fade ratio.
        /// </summary>
        [SerializeField]
        private float m_DisableFadeOutTime = 1.0f;

        public DataContextBhv DataContextBhv
        {
            get
            {
                // Falls back to the required component when the serialized reference is not set.
                if (m_dataContextBhv == null)
                {
                    m_dataContextBhv = GetComponent<DataContextBhv>();
                }

                return m_dataContextBhv;
            }
        }

        private string BannerText
        {
            set
            {
                // The value is stored in the data context under the "banner_text" key; the banner
                // shows whatever reads that key.
                DataContextBhv.SetStringValue("banner_text", value);
            }
        }

        private Color BannerColour
        {
            set
            {
                DataContextBhv.SetColorValue("banner_text_colour", value);
            }
        }

        private CanvasGroup[] CanvasGroupsCached
        {
            get
            {
                if (m_CanvasGroups == null)
                {
                    // Includes inactive children. The array is filled once on first use, so
                    // CanvasGroups added later are not faded.
                    m_CanvasGroups = GetComponentsInChildren<CanvasGroup>(true);
                }

                return m_CanvasGroups;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Clears any skill name left from the previous enable before listeners are added
            // again.
            BannerText = "";

            AddListeners();
        }

        private void OnDisable()
        {
            // Removing the same listeners that OnEnable adds keeps registration balanced across
            // repeated enable and disable.
            RemoveListeners();
        }

        protected void AddListeners()
        {
            // The selection handler is registered with priority -1000, and the deactivate handler
            // with 0.
            EventManager.AddListener<EventSkillSelectionChanged>(HandleEventSkillSelectionChanged, false, -1000);
            EventManager.AddListener<EventDeactivateSkillBanner>(HandleDeactivateSkillBanner, false, 0);
        }

        protected void RemoveListeners()
        {
            EventManager.RemoveListener<EventSkillSelectionChanged>(HandleEventSkillSelectionChanged);
            EventManager.RemoveListener<EventDeactivateSkillBanner>(HandleDeactivateSkillBanner);
        }

        private void HandleEventSkillSelectionChanged(EventSkillSelectionChanged evt)
        {
            // Deselection events are ignored; hiding is left to OnSkillActivated, deactivate
            // events and state changes.
            if (evt.m_IsSelected)
            {
                ActorInstance instance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(evt.m_ActorGuid);
                SetBySkillId(evt.m_SkillId);
                BannerColour = m_RegularColor;

                var skillResource = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(evt.m_SkillId);
                // The legend only shows for always-input skills, and only while a controller is
                // the active input device.
                m_alwaysInputControllerLegendObj.SetActive(skillResource.m_IsAlwaysInput && SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER);

                if (!instance.Controller.GetIsInputValid() || skillResource.m_IsAlwaysInput) // if input is valid then we selected the skill after our turn started so we don't want to show it unnecessarily
                {
                    Activate();
                }
            }
        }

        private void HandleDeactivateSkillBanner(EventDeactivateSkillBanner evt)
        {
            Deactivate(true);
        }

        private void SetBySkillId(string skillId)
        {
            // For a skill id "abc" the localization key is "skill_name_abc".
            string skillLocKey = "skill_name_" + skillId;
            BannerText = Singleton<Localization>.Instance.GetString(skillLocKey, true);

            // force a rebuild layout immediate to remove the 1-frame delay that occurs for the CanvasSizeFitter (we need the correct skill name size when we request the layout from CombatInterfaceBarUiBhv)
            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)transform);
        }

        public void OnSkillActivated(SkillPresentationData skillPresentationData)
        {
            // Only skills that zoom in or show their name get a banner; every other skill falls
            // through to the immediate hide at the end.
            if (skillPresentationData.SkillResource.ZoomIn || skillPresentationData.SkillResource.m_ShowName)
            {
                var zoomInSkill = skillPresentationData.SkillResource as ResourceZoomInSkill;
                if (zoomInSkill == null || !zoomInSkill.m_IsActOut) // don't play banner for actOut zoom skills, since they start hidden anyway
                {
                    SetBySkillId(skillPresentationData.SkillId);
                    var pColor = m_RegularColor;
                    ActorInstance performerInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(skillPresentationData.PerformerGuid);

                    ResourceZoomInSkill skill = skillPresentationData.SkillResource as ResourceZoomInSkill;
                    // When the skill is not a zoom-in riposte, the banner keeps the regular
                    // colour.
                    if (skill != null && skill.m_IsRiposte)
                    {
                        // Riposte needs to be coloured based on the riposte-er
                        if (performerInstance.TeamIndex == 0) // Attack by left team
                        {
                            pColor = SingletonMonoBehaviour<CommonUiBhv>.Instance.PositiveColour;
                        }
                        else
                        {
                            pColor = SingletonMonoBehaviour<CommonUiBhv>.Instance.NegativeColour;
                        }
                    }

                    BannerColour = pColor;

                    m_CurrentSkillPresentationData = skillPresentationData;
                    // This repeats the outer test, so every skill that reaches this point is
                    // activated.
                    if (m_CurrentSkillPresentationData.SkillResource.ZoomIn 
                        || skillPresentationData.SkillResource.m_ShowName)
                    {
                        Activate();
                    }

                    // Returning here skips the hide below, which runs for act-out zoom skills and
                    // for skills with neither zoom nor name.
                    return;
                }
            }

            // Start hide
            Deactivate(true);
        }

        public void Activate()
        {
            ++m_ActivationRequests;
            // For example, two Activate calls leave the count at 2; the second returns here, and
            // one Deactivate later only lowers the count to 1, so the banner stays up.
            if (m_ActivationRequests > 1)
            {
                return; // Already active
            }

            // Stop coroutines
            if (m_DeactivationRoutine != null)
            {
                StopCoroutine(m_DeactivationRoutine);
                m_DeactivationRoutine = null;
            }

            // Restores full alpha, which also undoes a fade that was partly done when it was
            // stopped.
            SetCanvasGroupsAlpha(1.0f);
            if (m_activeObject != null)
            {
                m_activeObject.SetActive(true);
            }

            CombatInterfaceBarUiBhv barBhv = GetComponentInParent<CombatInterfaceBarUiBhv>();
            if (barBhv != null)
            {
                barBhv.RefreshSkillBackground();
            }
        }

        public void Deactivate(bool immediate)
        {
            --m_ActivationRequests;
            m_ActivationRequests = Mathf.Max(0, m_ActivationRequests);

            if (m_ActivationRequests > 0)
            {
                return; // Must be 0
            }

            // Coroutines cannot be started on an inactive GameObject, so an inactive banner is
            // hidden at once instead of fading.
            if (immediate || !gameObject.activeInHierarchy)
            {
                OnDeactivate();
                if (m_DeactivationRoutine != null)
                {
                    StopCoroutine(m_DeactivationRoutine);
                    m_DeactivationRoutine = null;
                }
            }
            else
            {
                if (m_DeactivationRoutine == null)
                {
                    m_DeactivationRoutine = StartCoroutine(Routine_DeactivateOverTime());
                }
            }
        }

        private IEnumerator Routine_DeactivateOverTime()
        {
            // The fade scales from the alpha at its start. For example, with a starting alpha of 1
            // and a 1 second fade, 0.25 s in gives 1 × 0.75 = 0.75.
            float startingAlpha = m_CanvasGroups[0].alpha;
            float timeRemaining = m_DisableFadeOutTime;

            while (timeRemaining > 0.0f)
            {
                timeRemaining -= Time.deltaTime;
                SetCanvasGroupsAlpha(startingAlpha * (timeRemaining / m_DisableFadeOutTime));
                yield return null;
            }

            // After the loop, OnDeactivate sets alpha to exactly zero and clears the current
            // skill.
            OnDeactivate();
            m_DeactivationRoutine = null;
        }

        private void OnDeactivate()
        {
            m_activeObject.SetActive(false);

            // Clearing the current skill makes later state changes return early until another
            // skill is activated.
            m_CurrentSkillPresentationData = null;
            SetCanvasGroupsAlpha(0.0f);

            CombatInterfaceBarUiBhv barBhv = GetComponentInParent<CombatInterfaceBarUiBhv>();
            if (barBhv != null)
            {
                barBhv.RefreshSkillBackground();
            }
        }

        public bool IsActivated()
        {
            // Reports the active object's own state, not the activation counter.
            return m_activeObject.activeSelf;
        }

        public void SerializedFieldValidationTest()
        {
        }

        public void OnCombatPresentationStateChange(CombatPresentationState enterState, CombatPresentationBhv combatPresentationBhv)
        {
            // Returns at once outside play mode, so nothing changes while editing.
            if (!Application.IsPlaying(this)) { return; }

            // Resets alpha after a fade so the banner is visible before the next show.
            if (enterState == CombatPresentationState.BEFORE_TURN || enterState == CombatPresentationState.IDLE)
            {
                // make sure all children are visible when we return to these states
                SetCanvasGroupsAlpha(1.0f);
            }

            if(enterState == CombatPresentationState.PLAY_SKILL)
            {
                m_alwaysInputControllerLegendObj.SetActive(false);
            }
              
            if (m_CurrentSkillPresentationData == null)
            { 
                return; }

            // A non-zoom skill that shows its name stays up until its beat arrives. The routine
            // queued here then starts the fade.
            if (m_HideNoZoomBeat.combatPresentationState == enterState && !m_CurrentSkillPresentationData.SkillResource.ZoomIn && m_CurrentSkillPresentationData.SkillResource.m_ShowName)
            {
                combatPresentationBhv.AddRoutine(new CombatPresentationRoutine(HideAfterBeat(m_HideNoZoomBeat), "Showing Non-Zoom Skill Banner", gameObject, m_HideNoZoomBeat.Priority, false, false));
            }
            else if (enterState > CombatPresentationState.END_TURN || enterState != CombatPresentationState.APPLY_SKILL)
            {
                Deactivate(false);
            }
        }

        private IEnumerator HideAfterBeat(CombatBeat combatBeat)
        {
            // Waits until the beat, then fades out through the normal counted Deactivate.
            yield return combatBeat.WaitForBeat();
            Deactivate(false);
        }

        private IEnumerator ShowForTime(float time)
        {
            // Pairs one Activate with one Deactivate after the given number of seconds, keeping
            // the counter balanced.
            Activate();
            yield return new WaitForSeconds(time);
            Deactivate(false);
        }

        private void SetCanvasGroupsAlpha(float alpha)
        {
            foreach (CanvasGroup group in CanvasGroupsCached)
            {
                group.alpha = alpha;
            }
        }
    }
}

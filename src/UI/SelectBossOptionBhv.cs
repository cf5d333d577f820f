/*
 * Presents one boss choice in the boss selection widget. Init stores the boss, sets whether the
 * button can be used, refreshes the label key and resets the option to the deselected look.
 * Selecting fades a highlight canvas group toward full alpha each frame through a lerped value and
 * reports the option to the parent widget. Deselecting fades the highlight out and restores the
 * deselected icon colour. Hover timelines play only on options that are unselected and
 * interactable.
 */
using UnityEngine;
using Assets.Code.Data;
using System.Collections.Generic;
using Assets.Code.Locale;
using Assets.Code.UI.Widgets;
using Assets.Code.Audio;
using Assets.Code.Inputs;
using Assets.Code.Math;
using Assets.Code.UI.Elements;
using UnityEngine.UI;
using Assets.Code.Boss;
using UnityEngine.Playables;
using Assets.Code.Utils;

namespace Assets.Code.UI
{
    public class SelectBossOptionBhv : UiBaseBhv
    {
        [SerializeField]
        private float m_selectTransitionTime = 0.5f;        

        [SerializeField]
        private List<GameObject> m_animObjects = new List<GameObject>();

        [SerializeField]
        private DataContextBhv m_dataContextBhv;

        [SerializeField]
        private BossSelectWidgetBhv m_parentBhv;

        [SerializeField]
        private Button m_buttonComponent;

        [SerializeField]
        private CanvasGroup m_selectedCanvasGroup;
        [SerializeField]
        private Color m_selectedColour;

        [SerializeField]
        private Color m_deselectedColour;

        [SerializeField]
        private PlayableDirector m_playableDirector;

        [SerializeField]
        private PlayableAsset m_hoverEnterAsset;

        [SerializeField]
        private PlayableAsset m_hoverExitAsset;

        [SerializeField, Header("CJK Component Fixes")]
        private Mask m_textMask;

        private BossDefinition m_bossDefinition;

        /// <summary>
        /// Amount of highlight shown; Update copies its current value into
        /// m_selectedCanvasGroup.alpha every frame.
        /// </summary>
        private LerpedValue<float> m_selectedAlpha;

        private bool m_selected = false;

        protected override void Awake()
        {
            base.Awake();
            // Starts at 0 with a target of 0, so the highlight stays hidden until OnSelected
            // changes the target.
            m_selectedAlpha = new LerpedValue<float>(0.0f, 0.0f, m_selectTransitionTime);
        }

        protected override void Update()
        {
            base.Update();
            m_selectedAlpha.Update(Time.deltaTime);
            m_selectedCanvasGroup.alpha = m_selectedAlpha.GetValue();
        }

        public void Init(BossDefinition bossDef, bool isUnlocked, bool isSelectable)
        {
            // A locked option never stores its definition and is always disabled, so on an option
            // that never held one RefreshLabel falls back to the unknown label.
            if (isUnlocked)
            { 
                m_bossDefinition = bossDef;   
                m_buttonComponent.interactable = isSelectable;
                this.GetComponent<SelectOnEmptyFallbackBhv>().enabled = isSelectable;
            }
            else
            {
                m_buttonComponent.interactable = false;
                this.GetComponent<SelectOnEmptyFallbackBhv>().enabled = false;
            }



            RefreshLabel();

            Deselect();
        }

        public void RefreshLabel()
        {
            bool isFallback = Singleton<Localization>.Instance.GetLanguage().IsFallbackReliant;
            
            // Localization is fallback? dont show the animated name
            m_textMask.enabled = !isFallback;

            foreach (var anim in m_animObjects)
            {
                anim.SetActive(!isFallback);
            }


            if (m_bossDefinition != null)
            {
                // For example, a definition whose m_Id is 3 sets boss_option to
                // boss_choice_3_label.
                this.m_dataContextBhv.SetStringValue("boss_option", $"boss_choice_{m_bossDefinition.m_Id}_label");
            }
            else
            {
                this.m_dataContextBhv.SetStringValue("boss_option", $"boss_choice_unknown_label");
            }
        }

        public void OnSelected()
        {
            // The click sound plays only on the change from unselected, so selecting the same
            // option again is silent but still notifies the parent and restarts the fade.
            if (!m_selected)
            {
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.NodeClickToEnter, 8, null);
                
                m_selected = true;
            }

            m_parentBhv.OnBossSelect(this);
            // Restarting from the current value keeps a fade that is already underway continuous
            // instead of jumping.
            m_selectedAlpha.Reset(m_selectedAlpha.GetValue(), 1f, m_selectTransitionTime);
            this.m_dataContextBhv.SetColorValue("boss_icon_colour", m_selectedColour);
        }

        public void Deselect()
        {
            if(m_selected)
            {
                // We are clearing selection, lets playback the looping animation to put this back at the start of the loop cycle
                this.m_playableDirector.Play(this.m_hoverExitAsset);
            }
            
            m_selected = false;

            m_selectedCanvasGroup.alpha = 0f;
            m_selectedAlpha.Reset(m_selectedAlpha.GetValue(), 0f, m_selectTransitionTime);
            this.m_dataContextBhv.SetColorValue("boss_icon_colour", m_deselectedColour);
        }

        public void OnHoverEnter()
        {
            // Hover timelines are skipped while selected or disabled, so they don't override the
            // selected state or animate an unusable option.
            if (m_selected || !m_buttonComponent.interactable)
            {
                return;
            }

            this.m_playableDirector.Play(this.m_hoverEnterAsset);
        }
        public void OnHoverExit()
        {
            if (m_selected || !m_buttonComponent.interactable)
            {
                return;
            }

            this.m_playableDirector.Play(this.m_hoverExitAsset);
        }


        public BossDefinition GetBossDefinition()
        {
            return m_bossDefinition;
        }
    }
}

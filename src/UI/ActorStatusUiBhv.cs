/*
 * Drives an actor's status display: health bar, stress pips, a health label, data-context strings
 * and the text of the status bar tooltips. Init stores the actor, sets up the stress bar and runs
 * an unanimated UpdateValues. Later UpdateValues calls refresh the name, health text, bars and
 * tooltip text. Hover can come from real pointer events or from OnHoverStarted and OnHoverStopped,
 * which also forward hover to every status tooltip.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Assets.Code.Actor;
using Assets.Code.UI.Tooltips;
using Assets.Code.Math;
using Assets.Code.Utils;
using Assets.Code.Rules;
using Assets.Code.Affinity;
using System.Collections.Generic;
using System.Text;
using Assets.Code.Locale;
using Assets.Code.Data;

namespace Assets.Code.UI
{
    public class ActorStatusUiBhv : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private DataContextBhv m_DataContextBhv;
        
        [SerializeField]
        private GameObject m_healthLabelGO;

        /// <summary>
        /// When set, the health label is shown from Init on and pointer exit does not hide it.
        /// </summary>
        [SerializeField]
        private bool m_healthAlwaysActive;

        [Header("Health Bar")]
        [SerializeField]
        private StatusBarBhv m_healthBar;

        [Header("Stress Pips")]
        [SerializeField]
        private StressBarBhv m_stressBar;

        [SerializeField]
        private List<TextTooltipBhv> m_statusBarTooltips;

        private ActorInstance m_actor;

        /// <summary>
        /// Reports only the health bar's animation state, not the stress bar's.
        /// </summary>
        public bool IsUpdating => m_healthBar.IsBarUpdating;

        public void OnPointerEnter(PointerEventData pointerEventData)
        {
            m_healthLabelGO.SetActive(true);
        }

        public void OnPointerExit(PointerEventData pointerEventData)
        {
            if (m_healthAlwaysActive == false)
            {
                m_healthLabelGO.SetActive(false);
            }
        }

        public void EnableTooltips(bool enabled)
        {
            foreach (TextTooltipBhv statusBarTooltip in m_statusBarTooltips)
            {
                statusBarTooltip.enabled = enabled;
            }
        }

        /// <summary>
        /// Does nothing until Init has set an actor.
        /// </summary>
        public void UpdateValues(bool animateBar)
        {
            if (m_actor != null)
            {
                m_DataContextBhv.SetStringValue("actor_name", m_actor.ActorName);

                // The editor pref switches both numbers to the raw values instead of the displayed
                // ones.
                bool useRawHp = TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_RAW_HEALTH);
                // Only the current value is clamped at zero: raw HP of -5 with a max of 40 shows
                // "0/40".
                float displayedHp = MathUtils.Max((useRawHp) ? m_actor.HpRaw : m_actor.DisplayedHp, 0.0f);
                float displayedHpMax = (useRawHp) ? m_actor.HpMax : m_actor.DisplayedHpMax;
                m_DataContextBhv.SetStringValue("actor_hp_value", $"{displayedHp}/{displayedHpMax}");

                if (animateBar)
                {
                    m_healthBar.SetValue(displayedHp, displayedHpMax);
                }
                else
                {
                    m_healthBar.SetValueWithoutAnimation(displayedHp, displayedHpMax);
                }

                // The cast truncates stress, so 2.9 shows as 2 pips.
                int displayedStress = (int)m_actor.GetStress();
                m_stressBar.SetValue(displayedStress);

                PopulateStatusBarTooltips();
            }
        }

        /// <summary>
        /// Reads the actor directly, so Init must have run first; the tooltip text is a health
        /// line, a stress line and, when a label exists, a stress threshold line.
        /// </summary>
        public void PopulateStatusBarTooltips()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(string.Format(Localization.Instance.GetString("status_bar_health"), m_actor.DisplayedHp, m_actor.DisplayedHpMax));
            sb.AppendLine();

            // Float division; with stress and max both 0 the ratio is NaN, every comparison below
            // fails, and the index stays -1.
            float stressPercentage = m_actor.Stress / m_actor.StressMax;
            sb.Append(string.Format(Localization.Instance.GetString("status_bar_stress"), (int)m_actor.Stress, (int)m_actor.StressMax));
            IReadOnlyList<float> thresholds = RulesManager.GetRules<AffinityRules>().StressPercentageThresholds;
            int lastThresholdIndex = -1;
            // Stops at the first threshold not reached, keeping the last index before it; with
            // thresholds 0.25, 0.5 and 0.75 and stress 60 of 100, the ratio 0.6 gives index 1.
            for (int i = 0; i < thresholds.Count; ++i)
            {
                float threshold = thresholds[i];
                if (!(stressPercentage >= threshold))
                {
                    break;
                }
                lastThresholdIndex = i;
            }
            // Below the first threshold the key uses -1; a missing or empty string leaves the
            // threshold line out.
            string stressDescription = Localization.Instance.TryGetString($"stress_threshold_{lastThresholdIndex}_label", false);
            if (string.IsNullOrEmpty(stressDescription) == false)
            {
                sb.AppendLine();
                sb.Append(stressDescription);
            }

            foreach (TextTooltipBhv tooltip in m_statusBarTooltips)
            {
                // Each tooltip shares the same builder, and its text is read when the callback
                // runs, after the tooltip has started.
                tooltip.AddPostStartCallback(() =>
                {
                    tooltip.Populate(sb.ToString());
                });
            }
        }

        public void Init(ActorInstance actor)
        {
            // The actor must be set before UpdateValues, which skips all work while it is null.
            m_actor = actor;
            m_stressBar.Init(m_actor);

            if (m_healthAlwaysActive)
            {
                m_healthLabelGO.SetActive(true);
            }

            UpdateValues(false);
        }

        /// <summary>
        /// Passes null event data; OnPointerEnter here ignores its argument, and the tooltips
        /// receive the same null.
        /// </summary>
        public void OnHoverStarted()
        {
            foreach (TextTooltipBhv tooltip in m_statusBarTooltips)
            {
                tooltip.OnPointerEnter(null);
            }
            OnPointerEnter(null);
        }

        public void OnHoverStopped()
        {
            foreach (TextTooltipBhv tooltip in m_statusBarTooltips)
            {
                tooltip.OnPointerExit(null);
            }
            OnPointerExit(null);
        }
    }
}

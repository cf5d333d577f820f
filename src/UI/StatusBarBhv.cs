/*
 * Animates a two-slider status bar. The front slider shows the current value, and the back slider
 * trails it with a damage or heal tint. SetValue picks the direction and moves one slider straight
 * to the target. UpdateAnimation then moves the other slider at a fixed rate until they meet; it
 * is run each frame by Update, or by a timeline through SetTime. A heal preview holds the
 * animation and extends the back slider by the pending heal, with a label, until the preview is
 * removed.
 */
using Assets.Code.Utils;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;

namespace Assets.Code.UI {
  public class StatusBarBhv : MonoBehaviour, ITimeControl {
    //Used to maintain a consistent barSpeed regardless of max hp
    [SerializeField]
    private float m_BarSpeed = .6f;
    [HeaderAttribute("Status Bar")]
    [SerializeField]
    [Tooltip("Status bar fill amount.")]
    private Slider m_Slider;
    [SerializeField]
    [Tooltip("Bar behind status bar that animates to current value.")]
    private Slider m_BackSlider;
    [SerializeField]
    [Tooltip("Yellow bar that animates down to current value.")]
    private Image m_BackSliderFill;
    [SerializeField]
    private Color m_DamageColor;
    [SerializeField]
    private Color m_HealColor;
    /// <summary>
    /// Seconds the gap holds before it starts to move; this wait is skipped under timeline control.
    /// </summary>
    [SerializeField]
    private float m_ValueChangeDelay;
    [SerializeField]
    private TextMeshProUGUI m_healPreviewLabel;
    [SerializeField]
    private Color m_HealthlessTargetableColor = Color.grey;

    private Action m_TestMinusAction;
    private Action m_TestPlusAction;

    /// <summary>
    /// Time since the current animation started; SetValue resets it only when no animation is
    /// running.
    /// </summary>
    private float m_accValueChangeTime;
    /// <summary>
    /// Previous timeline time, used by SetTime to get the frame delta.
    /// </summary>
    private double m_lastPlayableTime;
    private bool m_BarUpdating;
    private bool m_PlayableControlled;
    private bool m_IsHealthlessTargetable;

    private CanvasGroup m_CanvasGroup;

    private bool m_Healing;
    private bool m_healPreviewing;
    private bool m_healPreviewNeedsUpdate;
    private float m_healPreviewCurrentHp;
    private float m_healPreviewMaxHp;
    private float m_healPreviewMin;
    private float m_healPreviewMax;

    public bool IsBarUpdating {
      // Reads false while the object is inactive, even if the flag is still set.
      get { return m_BarUpdating && isActiveAndEnabled; }
    }
    /// <summary>
    /// Stops the per-frame animation and preview refresh, but not timeline-driven SetTime.
    /// </summary>
    public bool UpdatePaused { get; set; }

    private void Awake() {
    }

    public void SetActive() {
      gameObject.SetActive(true);
    }

    public void Deactivate() {
      gameObject.SetActive(false);
      m_BarUpdating = false;
    }

    public void ForceVisibility(bool visible) {
      if (m_CanvasGroup == null) {
        // The CanvasGroup is created on first use; ignoreParentGroups lets the bar ignore the
        // settings of parent canvas groups.
        m_CanvasGroup = gameObject.AddOrGetComponent<CanvasGroup>();
      }
      m_CanvasGroup.ignoreParentGroups = visible;
    }

    private void Update() {
      if (UpdatePaused) {
        return;
      }

      UpdateAnimation(Time.deltaTime);
      UpdateHealPreview();
    }

    /// <summary>
    /// Snaps the lagging slider to the leading one: a heal raises the front to the back, and damage
    /// lowers the back to the front.
    /// </summary>
    public void ForceUpdateStatusBar() {
      m_BarUpdating = false;
      if (m_Healing) {
        m_Slider.value = m_BackSlider.value;
      }
      else {
        m_BackSlider.value = m_Slider.value;
      }
    }

    private void UpdateAnimation(float deltaTime) {
      if (m_BackSlider != null && gameObject.activeSelf && !m_IsHealthlessTargetable) {
        if (m_healPreviewing) {
          return;
        }

        // During an animation the front is below the back in both directions. A step may
        // overshoot, and the next frame then finds no gap and ends the animation.
        if (m_Slider.value < m_BackSlider.value) {
          m_BarUpdating = true;
          m_accValueChangeTime += deltaTime;

          // Time still builds up during the delay, so the move starts once the delay has passed.
          if (!m_PlayableControlled && m_accValueChangeTime < m_ValueChangeDelay) {
            return;
          }

          if (m_Healing) {
            m_BackSliderFill.color = m_HealColor;
            m_Slider.value += m_BarSpeed * deltaTime;
          }
          else {
            m_BackSliderFill.color = m_DamageColor;
            m_BackSlider.value -= m_BarSpeed * deltaTime;
          }
        }
        else {
          m_BackSliderFill.color = Color.clear;
          m_BarUpdating = false;
        }
      }
      else {
        m_BarUpdating = false;
      }
    }

    /// <summary>
    /// Example of damage: front 0.8 and value 30/100 give a target of 0.3, so the front jumps to
    /// 0.3 and the back drains. Example of a heal: front 0.3 and target 0.6, so the back jumps to
    /// 0.6 and the front climbs.
    /// </summary>
    public void SetValue(float currentValue, float maxValue) {
      m_IsHealthlessTargetable = false;
      //Reset change time whenever value is set, we don't want our previous damage time to influence
      //our new damage time. Otherwise we get no damage animation when player is taking damage before we've
      //previously finished our damage bar anim
      if (!m_BarUpdating) {
        m_accValueChangeTime = 0.0f;
      }

      float newValue = m_Slider.value;
      // Clamped to 0..1, so values above the max show a full bar.
      float newValueTarget = Mathf.Clamp01(currentValue / maxValue);

      if (!m_BarUpdating) {
        if (!Mathf.Approximately(newValueTarget, newValue)) {
          m_BarUpdating = true;
        }

        // The direction is fixed when an animation starts; a value set while the bar is updating
        // moves only the leading slider, unless damage drops below a running heal.
        m_Healing = newValueTarget > newValue && m_BarUpdating;

        if (!m_BarUpdating) {
          m_BackSliderFill.color = Color.clear;
        }
        else {
          if (m_Healing) {
            m_BackSliderFill.color = m_HealColor;
            m_BackSlider.value = newValueTarget;
          }
          else {
            m_BackSliderFill.color = m_DamageColor;
            m_Slider.value = newValueTarget;
          }
        }
      }
      else {
        // Example: during a heal with front 0.5, a target of 0.4 switches to damage; the back
        // snaps to 0.5, then the front drops to 0.4.
        if (m_Healing && newValueTarget < m_Slider.value) {
          m_Healing = false;
          m_BackSliderFill.color = m_DamageColor;
          m_BackSlider.value = m_Slider.value;
        }
        if (m_Healing) {
          m_BackSlider.value = newValueTarget;
        }
        else {
          m_Slider.value = newValueTarget;
        }
      }
    }

    /// <summary>
    /// The front is empty and the back is full in grey; the flag makes UpdateAnimation skip the bar
    /// until the next SetValue.
    /// </summary>
    public void SetGreyBar() {
      m_Slider.value = 0;
      m_BackSliderFill.color = m_HealthlessTargetableColor;
      m_BackSlider.value = 1;
      m_IsHealthlessTargetable = true;
      m_BarUpdating = false;
    }

    /// <summary>
    /// Both sliders get the same value, so there is no gap to animate; the tint and the updating
    /// flag are left as they are.
    /// </summary>
    public void SetValueWithoutAnimation(float currentValue, float maxValue) {
      m_accValueChangeTime = 0.0f;

      float value = Mathf.Clamp01(currentValue / maxValue);
      m_BackSlider.value = value;
      m_Slider.value = value;
    }

    public void SetTestMinus(Action testMinusAction) {
      m_TestMinusAction = testMinusAction;
    }

    public void SetTestPlus(Action testPlusAction) {
      m_TestPlusAction = testPlusAction;
    }

    public void OnTestMinus() {
      m_TestMinusAction?.Invoke();
    }

    public void OnTestPlus() {
      m_TestPlusAction?.Invoke();
    }

    public void ResetSliders(float value = 1.0f) {
      m_Slider.value = value;
      m_BackSlider.value = value;
    }

    // Update the value of the Health Bar (as well as texts) to display health healed
    private void UpdateHealPreview() {
      if (m_healPreviewing && m_healPreviewNeedsUpdate == true) {
        if (m_healPreviewLabel != null) {
          // The preview uses the larger of the summed min and max. Example: HP 40/100 with a heal
          // of 10 to 20 sets the back to 0.6 and the label to "+10 - 20".
          float maxPreview = m_healPreviewMax > m_healPreviewMin ? m_healPreviewMax : m_healPreviewMin;
          float newValue = (m_healPreviewCurrentHp + maxPreview) / m_healPreviewMaxHp;

          m_healPreviewing = true;
          m_BackSliderFill.color = m_HealColor;
          m_BackSlider.value = newValue;

          string healPreviewText = string.Empty;
          if (m_healPreviewMin == m_healPreviewMax) {
            healPreviewText = string.Format("+{0}", Mathf.CeilToInt(m_healPreviewMin));
          }
          else {
            healPreviewText = string.Format("+{0} - {1}", Mathf.CeilToInt(m_healPreviewMin), Mathf.CeilToInt(m_healPreviewMax));
          }

          m_healPreviewLabel.text = healPreviewText;
          m_healPreviewLabel.gameObject.SetActive(true);
        }

        // The preview is recomputed only after AddHealPreview sets the flag again.
        m_healPreviewNeedsUpdate = false;
      }
    }

    // Add the value of a new healing effect into the Health Bar preview
    public void AddHealPreview(float healMin, float healMax, float curHp, float maxHp) {
      m_healPreviewMin += healMin;
      m_healPreviewMax += healMax;
      m_healPreviewCurrentHp = curHp;
      m_healPreviewMaxHp = maxHp;
      m_healPreviewing = true;
      m_healPreviewNeedsUpdate = true;
    }

    public void RemoveHealPreview() {
      if (m_healPreviewLabel != null) {
        m_healPreviewLabel.gameObject.SetActive(false);
      }

      // Returns the back slider to the front and resets the totals, so the next preview starts
      // from zero.
      if (m_healPreviewing == true) {
        m_BackSlider.value = m_Slider.value;
        m_BackSliderFill.color = Color.clear;

        m_healPreviewing = false;
        m_healPreviewCurrentHp = 0;
        m_healPreviewMaxHp = 0;
        m_healPreviewMin = 0;
        m_healPreviewMax = 0;
      }
    }

    /// <summary>
    /// The delta is measured from the last timeline time, which OnControlTimeStart sets to 0.
    /// </summary>
    public void SetTime(double time) {
      float deltaTime = (float)(time - m_lastPlayableTime);

      UpdateAnimation(deltaTime);

      m_lastPlayableTime = time;
    }

    public void OnControlTimeStart() {
      m_PlayableControlled = true;
      m_lastPlayableTime = 0;

      // Outside play mode, such as a timeline preview in the editor, fixed values make the bar
      // visible for preview.
      if (!Application.IsPlaying(gameObject)) {
        ForceVisibility(true);

        const float hpStatusBarPreviewHealthPct = 0.1f;
        const float deathSummaryPreviewStatusBarPct = 1.0f;

        m_Slider.value = hpStatusBarPreviewHealthPct;
        m_BackSlider.value = deathSummaryPreviewStatusBarPct;
      }
    }

    public void OnControlTimeStop() {
      m_PlayableControlled = false;

      // Returns the sliders to full and ends the forced visibility outside play mode.
      if (!Application.IsPlaying(gameObject)) {
        ForceVisibility(false);

        const float fullHealthSliderValue = 1.0f;
        const float hiddenSliderValue = 1.0f;

        m_Slider.value = fullHealthSliderValue;
        m_BackSlider.value = hiddenSliderValue;
      }
    }
  }
}

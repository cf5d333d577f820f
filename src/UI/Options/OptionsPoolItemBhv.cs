/*
 * Binds one options-menu row to an OptionsValue. Init labels the row through its data context. It
 * then reads the current value from the store chosen by the option's save type (profile options,
 * device prefs or run options) and shows it on the child Toggle or Slider. The hover handlers show
 * and hide the tooltip object using the option stored by Init, so Init must run before any hover
 * event.
 */
using Assets.Code.Audio;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Data;
using Assets.Code.Options;
using Assets.Code.Platform;
using Assets.Code.Run;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI.Options
{
  public class OptionsPoolItemBhv : MonoBehaviour
  {
    [SerializeField] DataContextBhv m_dataContextBhv;

    [SerializeField] GameObject m_tooltipObject;

    OptionsValue m_optionValue;

    public void Init(OptionsValue option)
    {
      m_optionValue = option;

      m_dataContextBhv.SetStringValue("option_name", option.m_locKey);
      m_dataContextBhv.SetStringValue("option_tooltip", option.m_tooltipLocKey);

      if (option.m_optionType == OptionsValue.OptionType.TOGGLE)
      {
        var toggle = gameObject.GetComponentInChildren<Toggle>();
        bool enabled = false;
        if (option.m_saveType == OptionsValue.OptionSaveType.GAME)
        {
          enabled = OptionsGame.Instance.ProfileOptions.GetBoolValue(option);
        }
        else if (option.m_saveType == OptionsValue.OptionSaveType.DEVICE)
        {
          enabled = OptionsDeviceBhv.Instance.GetBoolPref(option);
        }
        else if (option.m_saveType == OptionsValue.OptionSaveType.RUN)
        {
          enabled = RunBhv.Instance.RunOptions.GetBoolValue(option);
        }

        toggle.isOn = enabled;
        return;
      }
      else if (option.m_optionType == OptionsValue.OptionType.SLIDER)
      {
        var slider = gameObject.GetComponentInChildren<Slider>();

        float minValue = option.m_minValue;
        float maxValue = option.m_maxValue;
        float currentValue = 0f;

        if (option.m_saveType == OptionsValue.OptionSaveType.GAME)
        {
          currentValue = OptionsGame.Instance.ProfileOptions.GetFloatValue(option);
        }
        else if (option.m_saveType == OptionsValue.OptionSaveType.DEVICE)
        {
          currentValue = OptionsDeviceBhv.Instance.GetFloatPref(option);
        }
        else if (option.m_saveType == OptionsValue.OptionSaveType.RUN)
        {
          currentValue = RunBhv.Instance.RunOptions.GetFloatValue(option);
        }

        // Maps the stored value into 0..1 using the option's range. For STEERING_SENSITIVITY at
        // its default this gives (2 - 0.5) / (4 - 0.5) ≈ 0.43. Min and max must differ for this to
        // give a number.
        float normalizedValue = (currentValue - minValue) / (maxValue - minValue);
        slider.value = normalizedValue;
      }
    }

    public void OnTitleHover()
    {
      // The tooltip and hover sound only appear when the option has a non-empty tooltip key. Every
      // slider entry in OptionsValue passes an empty key, so sliders get neither.
      if (!string.IsNullOrEmpty(m_optionValue.m_tooltipLocKey))
      {
        m_tooltipObject.SetActive(true);
        AudioMgr.Instance.Play(AudioPathsBhv.Mouseover);
      }
    }

    public void OnTitleHoverExit()
    {
      m_tooltipObject.SetActive(false);
    }
  }
}

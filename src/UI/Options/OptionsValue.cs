/*
 * Defines the fixed set of game options as static instances of a CustomEnum. Each option carries
 * how it is edited (slider or toggle), its menu group, where its value is saved, its default and
 * range, its localization keys and the platforms it is hidden on. The options UI reads these
 * fields to label a row and to pick the store it loads the value from, as OptionsPoolItemBhv does.
 * Instances are only created here through the private constructor, so the entries below are the
 * whole set.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using Assets.Code.Data;
using Assets.Code.Platform;
using System.Collections.Generic;
using static Assets.Code.Platform.PlatformMgr;
using Assets.Code.Events;

namespace Assets.Code.UI.Options
{
  public class OptionsValue : CustomEnum<OptionsValue>
  {
    public enum OptionType
    {
      SLIDER,
      TOGGLE,
    }

    public enum OptionGroup
    {
      AUDIO,
      GRAPHICS,
      GAME,
      CONTROL,
      DEBUG
    }

    public enum OptionSaveType
    {
      GAME,
      DEVICE,
      RUN
    }

    /// <summary>
    /// Comes from the CustomEnum base class, not from a count kept in this class.
    /// </summary>
    public static int COUNT => GetInstanceCount();

    public readonly OptionType m_optionType;
    public readonly OptionGroup m_optionGroup;
    public readonly OptionSaveType m_saveType;

    /// <summary>
    /// Toggles give their default as 0 or 1. For sliders the default lies inside the min/max range:
    /// MAX_STEERING_ANGLE defaults to 20 in 5 to 25, which a slider shows at (20 - 5) / 20 = 0.75.
    /// </summary>
    public readonly float m_defaultValue;
    /// <summary>
    /// Toggles leave min and max at 0, and only sliders use them. A slider needs max greater than
    /// min, because the options row divides by their difference.
    /// </summary>
    public readonly float m_minValue;
    public readonly float m_maxValue;

    public readonly string m_locKey;
    public readonly string m_tooltipLocKey;
    /// <summary>
    /// Never null after construction, because a missing list becomes an empty one. Callers can
    /// therefore test membership without a null check.
    /// </summary>
    public readonly List<PlatformType> m_excludeFromPlatforms;

    /// <summary>
    /// Private, so the static fields below are the only instances. The name handed to the base is
    /// the field name in lower case, for example "hold_to_drive".
    /// </summary>
    private OptionsValue(string name,
        OptionType type,
        OptionGroup group,
        OptionSaveType saveType,
        string locKey,
        string tooltipKey,
        float defaultValue,
        float minValue = 0f,
        float maxValue = 0f,
        List<PlatformType> excludeFromPlatforms = null)
        : base(name)
    {
      m_optionType = type;
      m_optionGroup = group;
      m_saveType = saveType;
      m_defaultValue = defaultValue;
      m_minValue = minValue;
      m_maxValue = maxValue;
      m_locKey = locKey;
      m_tooltipLocKey = tooltipKey;

      if (null == excludeFromPlatforms)
      {
        m_excludeFromPlatforms = new List<PlatformMgr.PlatformType>();
      }
      else
      {
        m_excludeFromPlatforms = excludeFromPlatforms;
      }

    }
    #region ------------------------------------General----------------------------

    /// <summary>
    /// Each entry builds its own exclusion list, so no two options share one list instance.
    /// </summary>
    [StaticInitializer]
    public static readonly OptionsValue HOLD_TO_DRIVE = new OptionsValue("HOLD_TO_DRIVE".ToLowerInvariant(), OptionType.TOGGLE, OptionGroup.CONTROL, OptionSaveType.GAME, "options_menu_controls_hold_to_drive_label", "options_menu_hold_to_drive_tooltip", 0f, excludeFromPlatforms: new List<PlatformType>() { PlatformType.SWITCH });
    /// <summary>
    /// An empty tooltip key, here and on the other sliders, means the options row plays no hover
    /// sound and shows no tooltip.
    /// </summary>
    public static readonly OptionsValue STEERING_SENSITIVITY = new OptionsValue("STEERING_SENSITIVITY".ToLowerInvariant(), OptionType.SLIDER, OptionGroup.CONTROL, OptionSaveType.GAME, "options_menu_controls_steering_sensitivity_label", "", 2f, 0.5f, 4f);
    public static readonly OptionsValue MAX_STEERING_ANGLE = new OptionsValue("MAX_STEERING_ANGLE".ToLowerInvariant(), OptionType.SLIDER, OptionGroup.CONTROL, OptionSaveType.GAME, "options_menu_controls_max_steering_angle_label", "", 20f, 5f, 25f);
    public static readonly OptionsValue CAMERA_SHAKE = new OptionsValue("CAMERA_SHAKE".ToLowerInvariant(), OptionType.SLIDER, OptionGroup.CONTROL, OptionSaveType.GAME, "options_menu_controls_camera_shake_label", "", 1f, 0f, 1f );
    public static readonly OptionsValue SCROLL_MINIMAP_WITH_SCOUTING = new OptionsValue("SCROLL_MINIMAP_WITH_SCOUTING".ToLowerInvariant(), OptionType.TOGGLE, OptionGroup.CONTROL, OptionSaveType.GAME, "options_menu_scroll_with_scouting", "options_menu_autoscroll_minimap_on_scout_tooltip", 1f);
    public static readonly OptionsValue CHARACTER_SHEET_STOP_DRIVING = new OptionsValue("CHARACTER_SHEET_STOP_DRIVING".ToLowerInvariant(), OptionType.TOGGLE, OptionGroup.CONTROL, OptionSaveType.GAME, "options_menu_stop_driving_with_character_sheet", "options_menu_stop_driving_with_character_sheet_tooltip", 0f);
    
    public static readonly OptionsValue TUTORIALS_ENABLED = new OptionsValue("TUTORIALS_ENABLED".ToLowerInvariant(), OptionType.TOGGLE, OptionGroup.GAME, OptionSaveType.GAME, "options_menu_game_tutorial_toggle_label", "", 1f);
    public static readonly OptionsValue SUBTITLES_ENABLED = new OptionsValue("SUBTITLES_ENABLED".ToLowerInvariant(), OptionType.TOGGLE, OptionGroup.GAME, OptionSaveType.GAME, "options_menu_game_subtitles_toggle_label", "", 1f);
    public static readonly OptionsValue MOUSE_DRIVING_ENABLED = new OptionsValue("MOUSE_DRIVING_ENABLED".ToLowerInvariant(), OptionType.TOGGLE, OptionGroup.CONTROL, OptionSaveType.GAME, "options_menu_mouse_driving", "options_menu_mouse_to_drive_tooltip", 0f, excludeFromPlatforms: new List<PlatformType>() { PlatformType.SWITCH });
    public static readonly OptionsValue MOUSE_STEERING_SENSITIVITY = new OptionsValue("MOUSE_STEERING_SENSITIVITY".ToLowerInvariant(), OptionType.SLIDER, OptionGroup.CONTROL, OptionSaveType.GAME, "options_menu_mouse_steering_sensitivity", "", 0.8f, 0.4f, 1.25f, excludeFromPlatforms: new List<PlatformType>() { PlatformType.SWITCH });
    public static readonly OptionsValue ANALYTICS_ENABLED = new OptionsValue("ANALYTICS_ENABLED".ToLowerInvariant(), OptionType.TOGGLE, OptionGroup.GAME, OptionSaveType.GAME, "options_menu_analytics_allowed_toggle", "", 0f, excludeFromPlatforms: new List<PlatformType>() { PlatformType.SWITCH });
    /// <summary>
    /// Passes the integer 0 as the default, which converts to 0f like the other toggle defaults.
    /// </summary>
    public static readonly OptionsValue REVEAL_RELATIONSHIPS_BUTTON = new OptionsValue("REVEAL_RELATIONSHIPS_BUTTON".ToLowerInvariant(), OptionType.TOGGLE, OptionGroup.GAME, OptionSaveType.GAME, "options_menu_reveal_relationships_button_toggle", "", 0);

    #endregion ------------------------------------General----------------------------

    #region ------------------------------------Audio----------------------------
    /// <summary>
    /// Audio volumes are saved per device rather than in the game profile. Each ranges from 0 to 1
    /// and starts at full volume.
    /// </summary>
    public static readonly OptionsValue MASTER_VOLUME = new OptionsValue("MASTER_VOLUME".ToLowerInvariant(), OptionType.SLIDER, OptionGroup.AUDIO, OptionSaveType.DEVICE, "options_menu_master_volume", "", 1f, 0f, 1f);
    public static readonly OptionsValue MUSIC_VOLUME = new OptionsValue("MUSIC_VOLUME".ToLowerInvariant(), OptionType.SLIDER, OptionGroup.AUDIO, OptionSaveType.DEVICE, "options_menu_music_volume", "", 1f, 0f, 1f);
    public static readonly OptionsValue SFX_VOLUME = new OptionsValue("SFX_VOLUME".ToLowerInvariant(), OptionType.SLIDER, OptionGroup.AUDIO, OptionSaveType.DEVICE, "options_menu_sfx_volume", "", 1f, 0f, 1f);
    public static readonly OptionsValue VO_VOLUME = new OptionsValue("VO_VOLUME".ToLowerInvariant(), OptionType.SLIDER, OptionGroup.AUDIO, OptionSaveType.DEVICE, "options_menu_vo_volume", "", 1f, 0f, 1f);
    /// <summary>
    /// Min and max are given as 0 positionally only to reach the platform exclusion argument.
    /// Unlike the volume sliders, this toggle is saved with the game profile.
    /// </summary>
    public static readonly OptionsValue ALLOW_AUDIO_IN_BG = new OptionsValue("ALLOW_AUDIO_IN_BG".ToLowerInvariant(), OptionType.TOGGLE, OptionGroup.AUDIO, OptionSaveType.GAME, "options_menu_allow_audio_in_bg", "", 1f, 0f, 0f, new List<PlatformType>() { PlatformType.SWITCH });

    #endregion ------------------------------------Audio----------------------------
  }
}

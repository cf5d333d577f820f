/*
 * Maps input action names to prompt sprites for each controller type, using serialized
 * per-controller arrays. BuildMap must run before GetInputIcon; until then, lookups log an error
 * and return null. BuildMap turns the arrays into one dictionary per controller type, keyed by
 * action string. When the FORCE_SWITCH_BUTTON_PROMPTS editor pref is on, the XBOX slot is filled
 * from m_switchPCControllerIconMap instead of m_xboxControllerIconMap.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Code.Utils;

//================================================================
//================================================================
[CreateAssetMenu(menuName = "Button Prompt Map", fileName = "ButtonPromptMapData")]
public class ButtonPromptMap : ScriptableObject
{
  //================================================================
  //================================================================
  public enum ControllerType
  {
    SWITCH,
    XBOX,
    PLAYSTATION
  }

  //================================================================
  //================================================================
  [System.Serializable]
  public struct InputIconEntry
  {
    public string action;
    public Sprite icon;
  }

  [SerializeField]
  private InputIconEntry[] m_switchIconMap;
  [SerializeField]
  private InputIconEntry[] m_xboxControllerIconMap;
  [SerializeField]
  private InputIconEntry[] m_playstationControllerIconMap;
  /// <summary>
  /// Read only when FORCE_SWITCH_BUTTON_PROMPTS is set, and then it stands in as the XBOX entries.
  /// </summary>
  [SerializeField]
  private InputIconEntry[] m_switchPCControllerIconMap;

  //================================================================
  //================================================================
  private Dictionary<ControllerType, Dictionary<string, Sprite>> m_iconMap;

  //================================================================
  //================================================================
  public Sprite GetInputIcon(ControllerType controllerType, string inputAction)
  {
    // m_iconMap stays null until BuildMap has been called on this asset.
    if (m_iconMap == null)
    {
      Debug.LogError("Icon map has not been built!");
      return null;
    }

    Dictionary<string, Sprite> map;
    // BuildMap adds a dictionary for each of the three enum values, so this branch is reached only
    // for a value outside them.
    if (m_iconMap.TryGetValue(controllerType, out map))
    {
      Sprite result;
      // Action lookup uses the default string comparer, so it is case-sensitive and must match the
      // serialized action text exactly.
      if (map.TryGetValue(inputAction, out result))
      {
        return result;
      }
      else
      {
        Debug.LogWarning($"Icon not found for input action {inputAction} for controller type {controllerType}");
        return null;
      }
    }
    else
    {
      Debug.LogWarning($"No map found for controller type {controllerType}");
      return null;
    }
  }

  //================================================================
  //================================================================
  public void BuildMap()
  {
    // Rebuilding replaces the whole map, so repeated BuildMap calls do not collide with keys from
    // an earlier build.
    m_iconMap = new Dictionary<ControllerType, Dictionary<string, Sprite>>();
    m_iconMap.Add(ControllerType.SWITCH, new Dictionary<string, Sprite>());
    m_iconMap.Add(ControllerType.XBOX, new Dictionary<string, Sprite>());
    m_iconMap.Add(ControllerType.PLAYSTATION, new Dictionary<string, Sprite>());

    // Only the XBOX source differs between the two branches; SWITCH and PLAYSTATION are filled the
    // same way in both.
    if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.FORCE_SWITCH_BUTTON_PROMPTS))
    {
      PopulateIconMap(m_switchIconMap, m_iconMap[ControllerType.SWITCH]);
      PopulateIconMap(m_switchPCControllerIconMap, m_iconMap[ControllerType.XBOX]);
      PopulateIconMap(m_playstationControllerIconMap, m_iconMap[ControllerType.PLAYSTATION]);
    }
    else
    {

      PopulateIconMap(m_switchIconMap, m_iconMap[ControllerType.SWITCH]);
      PopulateIconMap(m_xboxControllerIconMap, m_iconMap[ControllerType.XBOX]);
      PopulateIconMap(m_playstationControllerIconMap, m_iconMap[ControllerType.PLAYSTATION]);
    }
  }

  //================================================================
  //================================================================
  private void PopulateIconMap(InputIconEntry[] entries, Dictionary<string, Sprite> iconMap)
  {
    for (int entryIndex = 0; entryIndex < entries.Length; entryIndex++)
    {
      var entry = entries[entryIndex];
      // Dictionary.Add throws on a duplicate action within one array, for example two entries with
      // the same action string, and throws on a null action.
      iconMap.Add(entry.action, entry.icon);
    }
  }
}

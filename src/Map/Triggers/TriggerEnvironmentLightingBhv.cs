/*
 * Pushes a lighting data entry onto an environment effects stack when executed and pops that entry
 * when the trigger is left. The stack id and data must therefore stay the same between the two
 * calls.
 */
using System.Collections.Generic;
using Assets.Code.Game;
using Assets.Code.Rendering.Lighting;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Map.Triggers
{
  public class TriggerEnvironmentLightingBhv : TriggerBhv
  {
    [SerializeField]
    private IEnvironmentEffectContainer m_lightingData;

    [SerializeField]
    [GeneratedDropDownMenu("GetLightingStackIDs")]
    private string m_lightingStackId;

    #region Generated DropDown Functions
    /// <summary>
    /// Supplies the inspector dropdown: an empty entry first, then the driving, combat and inn mode
    /// names.
    /// </summary>
    public string[] GetLightingStackIDs()
    {
      List<string> ids = new List<string> { GameModeType.DRIVING.ToString(),
                                            GameModeType.COMBAT.ToString(),
                                            GameModeType.INN.ToString() };
      ids.Insert(0, "");
      return ids.ToArray();
    }
    #endregion

    public override void Execute()
    {
      SingletonMonoBehaviour<EnvironmentEffectsMgr>.Instance.GetStack(m_lightingStackId).PushLightingData(m_lightingData);
    }

    public override void OnLeave()
    {
      SingletonMonoBehaviour<EnvironmentEffectsMgr>.Instance.GetStack(m_lightingStackId).PopLightingData(m_lightingData);
    }
  }
}

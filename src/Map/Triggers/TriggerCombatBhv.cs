/*
 * Starts a battle from a map trigger and swaps the node's visuals once driving resumes. Execute
 * resolves a battle configuration id, either fixed or rolled from a table, builds combat scenario
 * data and switches to combat or to a cinematic intro. When the driving mode has finished exiting
 * after this trigger executed, the stored scenario is handed to the run and cleared. When driving
 * is entered again, the pre- and post-battle visual roots are toggled and the minimap may be shown
 * again.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Combat;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Condition;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Map.Generation;
using Assets.Code.Rendering;
using Assets.Code.Run;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using RedExternal;
using UnityEngine;

namespace Assets.Code.Map.Triggers
{
  [Serializable]
  public class TriggerCombatBhv : TriggerBhv,
                                  IGameModeExitComplete,
                                  IGameModeEnterComplete
  {
    private const string CONST_EMPTY_STRING = "";

    /// <summary>
    /// The table id and the fixed id are exclusive in the inspector: each becomes read-only while
    /// the other holds a non-empty value.
    /// </summary>
    [SerializeField]
    [Conditional("m_battleConfigurationId", 
                 Utils.Attributes.ComparisonType.EQUALS, 
                 "", 
                 Utils.Attributes.DisablingType.READ_ONLY)]
    private string m_battleConfigurationTableId = string.Empty;

    [SerializeField]
    [SceneDropdown("(combat_arena_)")]
    private string m_combatArenaBgOverride = null;

    [SerializeField]
    [Conditional("m_battleConfigurationTableId",
                 Utils.Attributes.ComparisonType.EQUALS,
                 "",
                 Utils.Attributes.DisablingType.READ_ONLY)]
    private string m_battleConfigurationId = string.Empty;
    
    [SerializeField]
    [SceneDropdown("(combat_intro_)")]
    private string m_combatIntroScene = null;
   

    [SerializeField]
    private string m_conditionId;

    /// <summary>
    /// Set only for the length of StartCombat, which resets it before returning, so IsExecuting
    /// reports true only during that call.
    /// </summary>
    private bool m_isExecuting;
    
    [SerializeField]
    private SelectionCombatSource m_combatSource;
    /// <summary>
    /// Built by StartCombat and held until the driving mode finishes exiting, then passed to the
    /// run and set back to null.
    /// </summary>
    private CombatScenarioData m_combatScenarioData;
    /// <summary>
    /// Recomputed on every game mode enter.
    /// </summary>
    private bool m_isPostBattle;

    [Header("Visuals")]
    [SerializeField]
    [Tooltip("The GameObject to be active before loading battle")]
    private GameObject m_PreBattleVisualRoot = null;

    [SerializeField]
    [Tooltip("The GameObject to be active after returning from battle")]
    private GameObject m_PostBattleVisualRoot = null;

    public string CombatArenaBgOverride
    {
      get
      {
        return m_combatArenaBgOverride;
      }
    }
    
    public string BattleConfigurationTableId
    {
      get
      {
        return m_battleConfigurationTableId;
      }
    }

    /// <summary>
    /// Starts with the pre-battle root active and the post-battle root inactive, without touching
    /// the minimap.
    /// </summary>
    private void Awake()
    {
      SetBattleState(false);
    }

    public override bool GetCanExecute()
    {
      return IsCombatValid();
    }

    public override void Execute()
    {
      if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DRIVING_DISABLE_COMBATS))
      {
        StartCombat();
      }
    }

    public override bool IsExecuting()
    {
      return m_isExecuting;
    }

    /// <summary>
    /// Valid unless combats are disabled in the editor prefs or a configured condition evaluates
    /// false. A condition id missing from the library logs an error but leaves the trigger valid.
    /// </summary>
    private bool IsCombatValid()
    {
      bool isValid = true;
      
      if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DRIVING_DISABLE_COMBATS))
      {
        isValid = false;
      }
      else if (!StringUtils.IsNullOrEmpty(m_conditionId))
      {
        ConditionDefinition conditionDefinition = SingletonMonoBehaviour<Library<string, ConditionDefinition>>.Instance.GetLibraryElement(m_conditionId);

        if (conditionDefinition != null)
        {
          isValid = ConditionCalculation.IsConditionMet(conditionDefinition, new ConditionCalculation.Input());
        }
        else
        {
          Debug.LogErrorFormat("TriggerCombatBhv: {0} has invalid condition: {1}", gameObject.name, m_conditionId);
        }
      }

      if (!isValid)
      {
        Debug.LogFormat("TriggerCombatBhv: {0} is not valid", m_battleConfigurationTableId);
      }

      return isValid;
    }

    private void StartCombat()
    {
      m_isExecuting = true;

      // Keeps the result of HideMinimap so SetBattleState reshows the minimap only when this
      // trigger hid it.
      m_hidMinimap = SingletonMonoBehaviour<CommonUiBhv>.Instance.HideMinimap();
      if (m_combatSource.GetSelection() == CombatSource.AMBUSH)
      {
        SingletonMonoBehaviour<GameUIBhv>.Instance.ShowLowTorchAmbushPopText();
      }

      if (Singleton<GameModeMgr>.Instance.IsChangingState())
      {
        // Attempting to change battle configurations while already changing gamemodes will break the battle content that is loaded.
        // This will likely happen if a player attempts to quit the game during a screen transition
        Debug.LogError("Tried to change mode while already changing modes. This likely happened during a transition when player tried to quit");
      }
      else
      {
        string battleConfigurationId = null;

        // A fixed configuration id takes priority; the table is rolled only when that id is empty.
        if (!string.IsNullOrEmpty(m_battleConfigurationId))
        {
          battleConfigurationId = m_battleConfigurationId;
        }
        else if (!string.IsNullOrEmpty(m_battleConfigurationTableId))
        {
          List<string> rolledResults = new List<string>();

          // Only the first rolled result is used; if the roll fails, the id stays null and the
          // error below is logged.
          if (LibraryBattleConfigurationTables.RollBattleConfiguration(
                m_battleConfigurationTableId, RandomIdentifier.COMBAT, rolledResults))
          {
            battleConfigurationId = rolledResults[0];
          }
        }

        if (battleConfigurationId != null)
        {
          // An empty override is passed on as null.
          if (!string.IsNullOrEmpty(m_combatArenaBgOverride))
          {
            m_combatScenarioData = new CombatScenarioData(battleConfigurationId, 
                                                          m_combatArenaBgOverride,
                                                          m_combatSource);
          }
          else
          {
            m_combatScenarioData = new CombatScenarioData(battleConfigurationId, null, m_combatSource);
          }

          SingletonMonoBehaviour<ScreenStackBhv>.Instance.Clear();

          // With an intro scene, the mode goes to the realtime cinematic first instead of straight
          // to combat.
          if (!StringUtils.IsNullOrEmpty(m_combatIntroScene))
          {
            m_combatScenarioData.SetCombatIntroHandle(m_combatIntroScene);
            Singleton<GameModeMgr>.Instance.SetMode(GameModeType.REALTIME_CINEMATIC);
          }
          else
          {
            Singleton<GameModeMgr>.Instance.SetMode(GameModeType.COMBAT);
          }
        }
        else
        {
          Debug.LogError("CombatTriggerBhv:" + gameObject.name + " did not have a m_battleConfigurationId value or a valid result from battle configuration table:" + m_battleConfigurationTableId);
        }
      }

      // Reset on every path, including the logged error cases.
      m_isExecuting = false;
    }

    /// <summary>
    /// Acts only when driving has finished exiting, this trigger is in the Executed state and a
    /// scenario is pending; clearing it afterwards delivers it just once.
    /// </summary>
    public void OnGameModeExitComplete(GameModeType exitingGameMode)
    {
      if (exitingGameMode == GameModeType.DRIVING &&
          TriggerState == TriggerState.Executed &&
          m_combatScenarioData != null)
      {
        // The intro is skipped exactly when no intro scene is set, matching the mode StartCombat
        // chose.
        bool skipCombatIntro = true;
        if (!StringUtils.IsNullOrEmpty(m_combatIntroScene))
        {
          skipCombatIntro = false;
        }
        SingletonMonoBehaviour<RunBhv>.Instance.SetCombatScenario(m_combatScenarioData, skipCombatIntro);
        m_combatScenarioData = null;
      }
    }

    public void OnGameModeEnterComplete(GameModeType enteringGameMode, bool isLoad)
    {
      // Any state from Executed onward counts as post-battle when driving is re-entered,
      // including after a load.
      m_isPostBattle = TriggerState >= TriggerState.Executed && enteringGameMode == GameModeType.DRIVING;
      SetBattleState(m_isPostBattle);
    }

    /// <summary>
    /// Sets the two visual roots opposite to each other; either may be unassigned. For post-battle,
    /// the minimap is reshown only if this trigger hid it.
    /// </summary>
    private void SetBattleState(bool isPostBattle)
    {
      if (m_PreBattleVisualRoot != null)
      {
        m_PreBattleVisualRoot.SetActive(!isPostBattle);
      }

      if (m_PostBattleVisualRoot != null)
      {
        m_PostBattleVisualRoot.SetActive(isPostBattle);
      }

      if (isPostBattle && m_hidMinimap)
      {
        SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowMinimap();
      }
    }

    /// <summary>
    /// Movement is held before execution under the same conditions that allow execution.
    /// </summary>
    public override bool BlockMovementBeforeExecute()
    {
      return IsCombatValid();
    }
  }
}

/*
 * Switches the game to a configured mode when executed. Hero select and altar of hope go through
 * the enter-node screen and change mode only on confirm; other modes are set at once. The trigger
 * counts as executing until the current mode matches the target and no mode is loading. On
 * completion it restores the minimap and, for the altar, the stage coach torch and mouse driving.
 */
using System;
using Assets.Code.Audio;
using Assets.Code.Game;
using Assets.Code.Locale;
using Assets.Code.Rendering;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using FMODUnity;
using UnityEngine;

namespace Assets.Code.Map.Triggers
{
  public class TriggerGameModeBhv : TriggerBhv
  {
    [SerializeField]
    SelectionGameModeType m_SetGameModeType;

    [SerializeField]
    [Tooltip("Plays when game mode exit starts.")]
    private EventReference m_ExitStartEventRef;

    [SerializeField]
    [Tooltip("Plays when the enter node screen is executed.")]
    private EventReference m_EngageEventRef;

    public EventReference ExitStartEventRef => m_ExitStartEventRef;

    public override void Execute()
    {
      if (!m_ExitStartEventRef.IsNull)
      {
        SingletonMonoBehaviour<AudioMgr>.Instance.Play(m_ExitStartEventRef, transform);
      }

      var gameMode = m_SetGameModeType.GetSelection();

      // The minimap is hidden for these four modes; OnExecuteComplete reshows it only for hero
      // select, combat and altar of hope.
      if (gameMode == GameModeType.INN || 
          gameMode == GameModeType.HERO_SELECT ||
          gameMode == GameModeType.COMBAT ||
          gameMode == GameModeType.ALTAR_OF_HOPE)
      {
        m_hidMinimap = SingletonMonoBehaviour<CommonUiBhv>.Instance.HideMinimap();
      }

      if (gameMode == GameModeType.HERO_SELECT || gameMode == GameModeType.ALTAR_OF_HOPE)
      {
        Action handleConfirm = () =>
        {
          if (!m_EngageEventRef.IsNull)
          {
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(m_EngageEventRef);
          }

          Singleton<GameModeMgr>.Instance.SetMode(m_SetGameModeType);
        };

        // Needs a TileNodeBhv on a parent to read the loot flag.
        bool hasLoot = GetComponentInParent<Generation.TileNodeBhv>().HasLootRewards();
        // The key is built from the mode name, e.g. node_interaction_hero_select_label.
        string nodeTitleKey = "node_interaction_" + gameMode.ToString().ToLowerInvariant() + "_label";
        SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowEnterNodeScreen(handleConfirm, nodeTitleKey, hasLoot);

      }
      else
      {
        Singleton<GameModeMgr>.Instance.SetMode(m_SetGameModeType);
      }
    }

    /// <summary>
    /// Stays true while the current mode differs or is loading, which covers the wait on the
    /// enter-node screen because the mode is set only on confirm.
    /// </summary>
    public override bool IsExecuting()
    {
      return GameModeMgr.CurrentMode != m_SetGameModeType.GetSelection() || GameModeMgr.IsLoadingGameMode;
    }

    public override void OnExecuteComplete()
    {
      base.OnExecuteComplete();

      var gameMode = m_SetGameModeType.GetSelection();

      if (gameMode == GameModeType.HERO_SELECT ||
          gameMode == GameModeType.COMBAT ||
          gameMode == GameModeType.ALTAR_OF_HOPE)
      {
        if (m_hidMinimap)
        {
          SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowMinimap();
        }
      }

      if (gameMode == GameModeType.ALTAR_OF_HOPE)
      {
        SingletonMonoBehaviour<GameUIBhv>.Instance.ActivateStageCoachTorch();
        SingletonMonoBehaviour<GameUIBhv>.Instance.CheckToEnableMouseDriving();
      }
    }
  }
}

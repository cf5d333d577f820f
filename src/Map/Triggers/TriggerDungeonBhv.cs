/*
 * Opens the enter-node screen for a dungeon-style node. Execute clears the screen stack, hides the
 * minimap and driving UI, then shows the screen with a localized title and whether the parent node
 * has loot. Confirming plays the engage sound. OnCameraReturnToStageCoach restores the minimap and
 * driving UI, and the trigger counts as executing while the enter-node screen is active.
 */
using Assets.Code.Audio;
using Assets.Code.Audio.Music;
using Assets.Code.Game;
using Assets.Code.Locale;
using Assets.Code.Map.Generation;
using Assets.Code.Run;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using FMODUnity;
using UnityEngine;

namespace Assets.Code.Map.Triggers
{
  [System.Serializable]
  public class TriggerDungeonBhv : TriggerBhv
  {
    [SerializeField]
    [Tooltip("Defined for variants of dungeon nodes (guardian, etc.).")]
    private EventReference m_overrideEngageSfx;
    
    public override void Execute()
    {
      SingletonMonoBehaviour<ScreenStackBhv>.Instance.Clear();
      m_hidMinimap = SingletonMonoBehaviour<CommonUiBhv>.Instance.HideMinimap();
      SingletonMonoBehaviour<GameUIBhv>.Instance.SetDrivingUIActive(false);

      System.Action handleConfirm = () =>
      {
        // The override sound is used when set; otherwise the default dungeon engage sound plays.
        EventReference engageSfxRef = !m_overrideEngageSfx.IsNull ? m_overrideEngageSfx : AudioPathsBhv.DungeonNodeEngage;
        SingletonMonoBehaviour<AudioMgr>.Instance.Play(engageSfxRef);
      };

      string currentBiome = RunBhv.ActiveBiome.ToString().ToLowerInvariant();
      string nodeTitleKey;
      var tileNodeBhv = GetComponentInParent<TileNodeBhv>();
      // Without a parent node, or for a dungeon node, the generic dungeon label is used. Other
      // node types build node_interaction_<lower-case type>_label, which is then looked up with
      // the biome name.
      if (tileNodeBhv == null || tileNodeBhv.GetNodeType() == NodeType.DUNGEON)
      {
        nodeTitleKey = "node_interaction_dungeon_label";
      }
      else
      {
        nodeTitleKey = "node_interaction_" + tileNodeBhv.GetNodeType().ToString().ToLowerInvariant() + "_label";
      }
      bool hasLoot = tileNodeBhv != null && tileNodeBhv.HasLootRewards();
      SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowEnterNodeScreen(handleConfirm, LocalizationCascadingLookup.GetLocKey(nodeTitleKey, currentBiome), hasLoot);
    }

    public void OnCameraReturnToStageCoach()
    {
      if (m_hidMinimap)
      {
        SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowMinimap();
      }

      SingletonMonoBehaviour<GameUIBhv>.Instance.SetDrivingUIActive(true);
    }

    public override bool IsExecuting()
    {
      return SingletonMonoBehaviour<CommonUiBhv>.Instance.IsEnterNodeScreenActive;
    }
  }
}

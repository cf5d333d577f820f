/*
 * Watchtower node trigger that clears stacked screens, shows the minimap, hides the driving UI and
 * opens the enter-node screen, where proceeding only plays the enter click sound. Execution lasts
 * while that screen is active, and OnExecuteComplete turns the driving UI back on.
 */
using Assets.Code.Audio;
using Assets.Code.Game;
using Assets.Code.Map.Generation;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;

namespace Assets.Code.Map.Triggers
{
    [System.Serializable]
    public class TriggerWatchtowerBhv : TriggerBhv
    {
        public override void Execute()
        {
            ScreenStackBhv.Instance.Clear();
            CommonUiBhv.Instance.ShowMinimap();
            GameUIBhv.Instance.SetDrivingUIActive(false);

            System.Action proceed = () =>
            {
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.NodeClickToEnter);
            };
            // A TileNodeBhv must exist on this object or on a parent to supply the loot flag.
            bool hasRewards = GetComponentInParent<TileNodeBhv>().HasLootRewards();
            CommonUiBhv.Instance.ShowEnterNodeScreen(proceed, "node_interaction_watchtower_label", hasRewards);
        }

        public override bool IsExecuting()
        {
            return CommonUiBhv.Instance.IsEnterNodeScreenActive;
        }

        public override void OnExecuteComplete()
        {
            GameUIBhv.Instance.SetDrivingUIActive(true);
        }
    }
}

/*
 * Saves the current game mode when the trigger's execution ends, passing null to the save helper.
 */
using Assets.Code.Game;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Map.Triggers
{
    public class TriggerSaveBhv : TriggerPresentationBhv
    {
        public override void EndExecution(UnityEngine.Collider other)
        {
            SaveUtils.SaveCurrentGameMode(null);
        }
    }
}

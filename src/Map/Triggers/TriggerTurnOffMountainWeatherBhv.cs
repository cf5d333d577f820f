/*
 * Tells the first MountainWeatherSkyboxBhv found by FindObjectOfType to change the skybox, and
 * does nothing when none exists. OnLeave is overridden to do nothing.
 */
using Assets.Code.Map.Behaviors;
using UnityEngine;

namespace Assets.Code.Map.Triggers
{
    [System.Serializable]
    public class TriggerTurnOffMountainWeatherBhv : TriggerBhv
    {
        public override void Execute()
        {
            MountainWeatherSkyboxBhv wsBhv = UnityEngine.Object.FindObjectOfType(typeof(MountainWeatherSkyboxBhv)) as MountainWeatherSkyboxBhv;
            if (wsBhv != null)
            {
                wsBhv.SignalSkyboxChange();
            }
        }

        public override void OnLeave()
        {
        }
    }
}

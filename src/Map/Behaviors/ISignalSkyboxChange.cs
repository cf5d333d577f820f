/*
 * Receives a parameterless signal that the skybox has changed.
 */
using UnityEngine;

namespace Assets.Code.Map.Behaviors
{
    public interface ISignalSkyboxChange
    {
        void SignalSkyboxChange();
    }
}

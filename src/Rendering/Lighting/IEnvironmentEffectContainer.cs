/*
 * Named holder of environment lighting data.
 */
using Assets.Code.Map;

using UnityEngine;

namespace Assets.Code.Rendering.Lighting
{
    public interface IEnvironmentEffectContainer
    {
        string Name { get; }
        EnvironmentLightingData Data { get; }
    }
}

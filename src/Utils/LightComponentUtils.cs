/*
 * Sets a Light's intensity rounded to two decimals, so 1.237 becomes 1.24.
 */
using UnityEngine;

namespace Assets.Code.Utils
{
    public static class LightComponentUtils
    {
        public static void SetIntensity(this Light light, float intensity)
        {
            //Change the intensity
            intensity = Mathf.Round(intensity * 100) / 100;
            light.intensity = intensity;
        }
    }
}

/*
 * Builds FMOD parameter name/value pairs for ambience. One pair is a "dark" value derived from how
 * much torch the current run has left. The others are weather values taken from a biome's weather
 * definitions. Both functions return fresh arrays on each call, so callers always get current
 * values.
 */
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Utils;
using Assets.Code.Campaign;
using Assets.Code.Run;
using Assets.Code.Weather;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Audio.Ambience
{
    public static class AmbienceUtils
    {
        #region Private Members

        private const string DarkParamName = "dark";

        #endregion

        #region Properties

        /// <summary>
        /// Darkness is the inverse of the torch fraction. With 25% torch left (0.25), darkness is
        /// 0.75, and with a full torch it is 0. Both singletons are checked with HasInstance before
        /// Instance is read, and the run must be started, otherwise the value is 0.
        /// </summary>
        private static float Dark
        {
            get
            {
                // If a campaign is running.
                if (SingletonMonoBehaviour<CampaignBhv>.HasInstance(false) &&
                    SingletonMonoBehaviour<CampaignBhv>.Instance.IsCampaignStarted &&
                    SingletonMonoBehaviour<RunBhv>.HasInstance(false) &&
                    SingletonMonoBehaviour<RunBhv>.Instance.IsRunStarted)
                {
                    RunValues runValues = SingletonMonoBehaviour<RunBhv>.Instance.RunValues;
                    float torchPercentage = runValues.GetPercentage(RunValueType.TORCH);

                    // Negate 0-1 amount of torch percentage left so darkness decreases as torch increases.
                    float darkness = Mathf.Clamp01(1.0f - torchPercentage);
                    return darkness;
                }

                // Else if in the menus - use the lowest possible darkness.
                return 0.0f;
            }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Returns a one-entry array that reads Dark on each call, so it reflects the torch value
        /// at that moment.
        /// </summary>
        public static KeyValuePair<string, float>[] GetRunValueParams()
		{
	        return new []
	        {
				new KeyValuePair<string, float>(DarkParamName, Dark),
	        };
		}

        /// <summary>
        /// Returns one pair per weather definition, using its Tag as the name and its Value as the
        /// value. Tags that appear more than once are kept as separate entries. A null biome, or
        /// one with no definitions, gives an empty array rather than null.
        /// </summary>
        public static KeyValuePair<string, float>[] GetGlobalWeatherParams(BiomeData biomeData)
        {
            List<KeyValuePair<string, float>> keyValuePairs = new List<KeyValuePair<string, float>>();
            if (biomeData != null)
            {
                WeatherDefinition[] weatherDefinitions = biomeData.GetWeatherDefinitions();
                if (!ArrayUtils.IsNullOrEmpty(weatherDefinitions))
                {
                    foreach (WeatherDefinition weatherDefinition in weatherDefinitions)
                    {
						keyValuePairs.Add(new KeyValuePair<string, float>(weatherDefinition.Tag, weatherDefinition.Value));
                    }
                }
            }

            return keyValuePairs.ToArray();
        }

        #endregion
    }
}

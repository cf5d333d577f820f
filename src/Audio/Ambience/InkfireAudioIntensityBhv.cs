/*
 * Every frame in DRIVING mode, sets the global parameter inkfire_intensity from the camera's
 * distance to this object: 1 at the object, falling to 0 at m_maxDistance. It is reset to 0 when
 * DRIVING exits and when the object is destroyed.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Game;
using Assets.Code.Map;
using Assets.Code.Utils;
using RedExternal;
using UnityEngine;

namespace Assets.Code.Audio.Ambience
{
    public class InkfireAudioIntensityBhv : 
        MonoBehaviour,
        IGameModeExitComplete
    {
        #region Constants
        
        public const string GlobalParamName = "inkfire_intensity";
        
        #endregion

        #region Fields
        
        [SerializeField]
        [Range(0, 200)]
        private float m_maxDistance = 100f;
        
        #endregion

        #region Properties
        
        /// <summary>
        /// Squared so Update can compare against SqrMagnitude without a square root.
        /// </summary>
        private float MaxDistanceSqr
        {
            get
            {
                return m_maxDistance * m_maxDistance;
            }
        }
        
        #endregion

        #region Methods
        
        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.DRIVING)
            {
                SetIntensityParam(0f);
            }
        }

        private void SetIntensityParam(float value)
        {
            var param = new[] {new KeyValuePair<string, float>(GlobalParamName, value)};
            if (!SingletonMonoBehaviour<AudioMgr>.Instance.TrySetGlobalParams(param))
            {
                RedDebug.LogWarning(Assets.Code.Utils.TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"Couldn't set inkfire intensity params \"{string.Join(",", param)}\".", gameObject);
            }
        }

        private void Update()
        {
            // Outside driving nothing is written, so the parameter stays at the 0 set on exit.
            if (!AudioConditionUtils.InDriving)
            {
                return;
            }
            
            var cameraObj = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetCameraObj();
            if (cameraObj == null)
            {
                RedDebug.LogWarning(Assets.Code.Utils.TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    "Couldn't get camera gameobject for inkfire intensity.", gameObject);
                return;
            }

            float distSqr = Vector3.SqrMagnitude(cameraObj.transform.position - transform.position);
            // We're inverting because right now 1 should be right at it.
            // Otherwise, all the ambience will be super loud if you're on top of an inkfire bush.
            float intensity = Mathf.Clamp01(1f - distSqr / MaxDistanceSqr);
            // With m_maxDistance 100, MaxDistanceSqr is 10000; a camera 50 away gives 1 -
            // 2500/10000 = 0.75. Because distance is squared, the falloff is not linear, and
            // anything at 100 or beyond clamps to 0.
            SetIntensityParam(intensity);
        }

        private void OnDestroy()
        {
            // tryToFind is false, so the reset runs only when an AudioMgr instance is already
            // present.
            if (SingletonMonoBehaviour<AudioMgr>.HasInstance(tryToFind: false))
            {
                SetIntensityParam(0f);
            }
        }
        
        #endregion
    }
}

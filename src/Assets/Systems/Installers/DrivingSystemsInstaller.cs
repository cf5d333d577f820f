/*
 * Registers the driving scene's systems (ambience, positional audio, UI, map, simulation and
 * story) with the installer base class and tracks whether the app booted straight into the main
 * scene. A static flag, reset on entering play mode, marks that the first such boot has loaded
 * successfully, so later loads no longer report a debug boot.
 */
using Assets.Code.Audio.Ambience;
using Assets.Code.Audio.Sfx;
using Assets.Code.Game;
using Assets.Code.Loading;
using Assets.Code.UI.Managers;
using Assets.Code.Map;
using Assets.Code.Story;
using Assets.Code.Utils;
using Newtonsoft.Json;
using UnityEngine;
using LoadingSequencer.Src;

namespace Assets.Systems.Installers
{
    public class DrivingSystemsInstaller : MonoBehaviourInstaller
    {
        private static bool s_hasAlreadyDebugBootUp = false;

        // Cleans up debug boot up for playmode where domain reload is not enabled
        [RuntimeInitializeOnLoadMethod(loadType: RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetForExpPlayMode()
        {
            s_hasAlreadyDebugBootUp = false;
        }

        public override void SetupSystemResolvers()
        {
            SetupMonoBehaviourSystemResolver<DrivingAmbienceBhv>();
            SetupMonoBehaviourSystemResolver<DrivingAudioDistanceBhv>();
            SetupMonoBehaviourSystemResolver<DrivingPositionalSoundMgr>();
            SetupMonoBehaviourSystemResolver<DrivingUiBhv>();
            SetupMonoBehaviourSystemResolver<GameUIBhv>();
            SetupMonoBehaviourSystemResolver<MapMgrBhv>();
            SetupMonoBehaviourSystemResolver<DrivingSimulationBhv>();
            SetupMonoBehaviourSystemResolver<StoryBhv>();
            SetupMonoBehaviourSystemResolver<StoryPresentationBhv>();
        }

        protected override void OnLoadFinished(bool success)
        {
            base.OnLoadFinished(success);

            // IsDebugBootUp is evaluated before the flag changes, so only the first successful
            // load after a direct MainScene boot sets it.
            if (IsDebugBootUp && success)
            {
                s_hasAlreadyDebugBootUp = true;
            }
        }

        private bool IsDebugBootUp
        {
            get
            {
                if (!s_hasAlreadyDebugBootUp)
                {
                    var boottingSceneName = SingletonMonoBehaviour<TalbeVikSceneManagerBhv>.Instance.StartingSceneName;
                    // An empty starting scene outside edit mode means the check ran too early; it
                    // logs the error and returns false.
                    if (!EditorApplicationUtils.IN_EDIT_MODE && string.IsNullOrEmpty(boottingSceneName))
                    {
                        Debug.LogError("DrivingSystemsInstaller: Checking Is Debug before starting scene is set");
                    }
                    else if (string.Equals(boottingSceneName, "MainScene"))
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }
}

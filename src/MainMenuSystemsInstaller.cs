/*
 * Installs the main menu UI, plus a game mode override behaviour in the editor or when editor
 * prefs are enabled from the command line. It sets a static flag after a successful load when play
 * started in "MainScene".
 */
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using UnityEngine;
using Assets.Code.Loading;

public class MainMenuSystemsInstaller : MonoBehaviourInstaller
{
    private static bool s_hasAlreadyDebugBootUp = false;
    /// <summary>
    /// Clears the flag before the first scene of each play session loads, so it cannot carry over
    /// between sessions.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void ResetForExpPlayMode()
    {
        s_hasAlreadyDebugBootUp = false;
    }

    public override void SetupSystemResolvers()
    {
        this.SetupMonoBehaviourSystemResolver<MainMenuUiBhv>();

        if (CommandLineUtils.IsEditorPrefsEnabled() || UnityEngine.Application.isEditor)
        {
            this.SetupMonoBehaviourSystemResolver<GameModeOverrideBhv>();
        }
    }

    protected override void OnLoadFinished(bool success)
    {
        base.OnLoadFinished(success);
        if (IsDebugBootUp && success)
        {
            s_hasAlreadyDebugBootUp = true;
        }
    }

    /// <summary>
    /// Same check as the inn installer but for "MainScene". It stops testing once the flag is set,
    /// and logs an error if the starting scene is still empty outside edit mode.
    /// </summary>
    bool IsDebugBootUp
    {
        get
        {
            if (!s_hasAlreadyDebugBootUp)
            {
                string startingSceneName = SingletonMonoBehaviour<TalbeVikSceneManagerBhv>.Instance.StartingSceneName;
                // If the editor isn't in edit mode, we need to make sure this has been set.
                if (!EditorApplicationUtils.IN_EDIT_MODE && string.IsNullOrEmpty(startingSceneName))
                {
                    Debug.LogError("DrivingSystemsInstaller: Checking Is Debug before starting scene is set");
                }
                else if (startingSceneName == "MainScene")
                {
                    return true;
                }
            }
            return false;
        }
    }
}

/*
 * Installs the inn presentation, UI and logic behaviours once a callback registered for
 * GameInstaller fires. After the first successful load in a play session that started in the "inn"
 * scene, it sets a static flag and turns off the fog.
 */
using Assets.Code.Inn;
using Assets.Code.Inn.Presentation;
using Assets.Code.Rendering.Lighting;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using UnityEngine;
using RedExternal;
using Assets.Code.Loading;

public class InnSystemsInstaller : MonoBehaviourInstaller
{
    private static bool s_hasAlreadyDebugBootUp = false;

    /// <summary>
    /// Runs before the first scene loads in each play session, clearing the flag, which would
    /// otherwise survive between sessions when domain reload is skipped.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void ResetForExpPlayMode()
    {
        s_hasAlreadyDebugBootUp = false;
    }

    public static bool IsDebug => s_hasAlreadyDebugBootUp || IsDebugBootUp;
    /// <summary>
    /// Checks only while the flag is unset. An empty starting scene outside edit mode logs an error
    /// and gives false; otherwise the result is true only for "inn". Once the flag is set this
    /// returns false, which is why IsDebug also checks the flag.
    /// </summary>
    static bool IsDebugBootUp
    {
        get
        {
            if (!s_hasAlreadyDebugBootUp)
            {
                string startingSceneName = SingletonMonoBehaviour<TalbeVikSceneManagerBhv>.Instance.StartingSceneName;
                // If the editor isn't in edit mode, we need to make sure this has been set.
                if (!EditorApplicationUtils.IN_EDIT_MODE && string.IsNullOrEmpty(startingSceneName))
                {
                    Debug.LogError("InnSystemsInstaller: Checking Is Debug before starting scene is set");
                }
                else if (startingSceneName == "inn")
                {
                    return true;
                }
            }
            return false;
        }
    }

    protected override void Awake()
    {
        RedDebug.Log("LoadSequencer", $"[{GetType().Name}] waiting for main installer to finish.", gameObject);
        Globals.RegisterPostInstallerCallback<GameInstaller>(Install);
    }

    public override void SetupSystemResolvers()
    {
        this.SetupMonoBehaviourSystemResolver<InnPresentationBhv>();
        this.SetupMonoBehaviourSystemResolver<InnUiBhv>();
        this.SetupMonoBehaviourSystemResolver<InnBhv>();
    }
    protected override void OnLoadFinished(bool success)
    {
        base.OnLoadFinished(success);
        // Because IsDebugBootUp turns false once the flag is set, the fog is switched off at most
        // once per play session.
        if (IsDebugBootUp && success)
        {
            s_hasAlreadyDebugBootUp = true;
            SingletonMonoBehaviour<FogMgr>.Instance.SetActive(false);
        }
    }
}

/*
 * Defers installing its pop-text system until the game leaves the main menu, directly or by way of
 * a cinematic; in the editor it arms installation already at Awake. Either path waits for the main
 * installer through TryInstall, which arms Install at most once per instance. A static flag
 * records a debug boot from the "main_menu" scene once loading succeeds, so IsDebug stays true
 * afterwards. Uninstalling with destruction happens both on singleton teardown and from the method
 * tagged with the loader's SystemStop attribute.
 */
using Assets.Code.Game;
using Assets.Code.Loading;
using Assets.Code.Utils;
using Assets.Code.Utils.Interfaces;
using LoadingSequencer.Src;
using RedExternal;
using UnityEngine;

public class PostMainMenuSystemsInstaller : MonoBehaviourInstaller, IGameModeExitComplete, ISingletonTeardown
{
    GameModeType m_lastGameMode = GameModeType.UNDETERMINED;

    static bool s_hasAlreadyDebugBootUp = false;

    /// <summary>
    /// Clears the static flag when Unity registers subsystems, so a value from an earlier play
    /// session does not carry over when the domain is not reloaded.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetForExpPlayMode()
    {
        s_hasAlreadyDebugBootUp = false;
    }

    public static bool IsDebug
    {
        get { return s_hasAlreadyDebugBootUp || IsDebugBootUp; }
    }

    /// <summary>
    /// True only while the flag is still unset and the starting scene is "main_menu". An empty
    /// scene name outside edit mode logs an error and yields false.
    /// </summary>
    static bool IsDebugBootUp
    {
        get
        {
            if (!s_hasAlreadyDebugBootUp)
            {
                var startingSceneName = SingletonMonoBehaviour<TalbeVikSceneManagerBhv>.Instance.StartingSceneName;

                if (!EditorApplicationUtils.IN_EDIT_MODE && string.IsNullOrEmpty(startingSceneName))
                    Debug.LogError("PostMainMenuSystemsInstaller: Checking Is Debug before starting scene is set");
                else if (startingSceneName == "main_menu")
                    return true;
            }

            return false;
        }
    }

    public override void SetupSystemResolvers()
    {
        SetupMonoBehaviourSystemResolver<Assets.Code.UI.PopTextManager>();
    }

    protected override void OnLoadFinished(bool success)
    {
        base.OnLoadFinished(success);
        // The flag is latched only on a successful load, so a failed install leaves IsDebug
        // depending on the scene name.
        if (IsDebugBootUp && success)
            s_hasAlreadyDebugBootUp = true;
    }

    /// <summary>
    /// Replaces the base Awake entirely, so outside the editor nothing is armed until a game-mode
    /// exit qualifies.
    /// </summary>
    protected override void Awake()
    {
        if (Application.isEditor)
            TryInstall();
    }

    public void OnGameModeExitComplete(GameModeType exitingGameMode)
    {
        // Leaving MAIN_MENU for a CINEMATIC does not install, but it records MAIN_MENU. When that
        // CINEMATIC later exits, the second condition matches and installation is armed.
        if ((exitingGameMode == GameModeType.MAIN_MENU && Singleton<GameModeMgr>.Instance.GetNextMode() != GameModeType.CINEMATIC) ||
            (exitingGameMode == GameModeType.CINEMATIC && m_lastGameMode == GameModeType.MAIN_MENU))
        {
            TryInstall();
        }

        m_lastGameMode = exitingGameMode;
    }

    /// <summary>
    /// Guards TryInstall so Install is registered with the main installer only once per instance.
    /// </summary>
    bool m_installTried = false;
    void TryInstall()
    {
        if (!m_installTried)
        {
            RedDebug.Log(LoadingSequencer.Src.LoadSequencer.LOAD_SEQUENCER_TAG, "[" + GetType().Cache().Name + $"] waiting for main installer to finish.", gameObject);
            Globals.RegisterPostInstallerCallback<IMainInstaller>(Install);

            m_installTried = true;
        }
    }

    [LoadingSequencer.Src.SystemStop(null)]
    void Shutdown()
    {
        Uninstall(true);
    }

    public void TeardownSingleton()
    {
        Uninstall(true);
    }
}

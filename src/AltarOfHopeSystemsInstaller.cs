/*
 * Defers its own install until the GameInstaller has finished, then registers resolvers for the
 * Altar of Hope UI and gameplay systems. It also records whether the session was booted straight
 * into the "altar_of_hope" starting scene. IsDebugBootUp reads the starting scene name from the
 * scene manager singleton. OnLoadFinished latches the static flag after a successful load from
 * that scene, and IsDebug reads that flag.
 */
using System.Diagnostics.CodeAnalysis;
using Assets.Code.AltarOfHope;
using Assets.Code.UI;
using UnityEngine;
using Assets.Code.Utils;
using Assets.Code.Loading;
using Debug = UnityEngine.Debug;
using Assets.Code.Campaign;

[SuppressMessage(category: "ReSharper", checkId: "RedundantOverriddenMember")]
public class AltarOfHopeSystemsInstaller : MonoBehaviourInstaller
{
  private static bool s_hasAlreadyDebugBootUp;

  [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
  static void ResetForExpPlayMode()
  {
    // Runs at the start of each play session, so the static flag does not carry over between play
    // sessions when statics persist.
    s_hasAlreadyDebugBootUp = false;
  }

  /// <summary>
  /// Once the flag is latched, IsDebugBootUp always returns false, so IsDebug stays true only
  /// through the flag.
  /// </summary>
  public static bool IsDebug => s_hasAlreadyDebugBootUp || IsDebugBootUp;

  private static bool IsDebugBootUp
  {
    get
    {
      // After the flag is set, this skips the scene check and the property falls through to false.
      if (!s_hasAlreadyDebugBootUp) // Can only debug boot up once
      {
        var startScene = SingletonMonoBehaviour<TalbeVikSceneManagerBhv>.Instance.StartingSceneName;

        if (!EditorApplicationUtils.IN_EDIT_MODE && string.IsNullOrEmpty(startScene))
        {
          Debug.LogError("AltarOfHopeSystemsInstaller: Checking Is Debug before starting scene is set");
        }
        else if (startScene == "altar_of_hope")
        {
          return true;
        }
      }
      return false;
    }
  }

  protected override void Awake()
  {
    RedExternal.RedDebug.Log("LoadSequencer",
      $"[{GetType().Name}] waiting for main installer to finish.",
      gameObject);

    // If GameInstaller has already completed, Globals runs Install at once; otherwise Install is
    // queued until Globals fires that installer's completion callbacks.
    Globals.RegisterPostInstallerCallback<GameInstaller>(Install);
  }

  public override void SetupSystemResolvers()
  {
    // Altar of hope systems
    SetupMonoBehaviourSystemResolver<AltarOfHopeUiBhv>();
    SetupMonoBehaviourSystemResolver<AltarOfHopeBhv>();
  }

  //================================================================
  /// Marks the debug boot up as done once loading succeeded.
  //================================================================
  protected override void OnLoadFinished(bool success)
  {
    base.OnLoadFinished(success);

    // The flag is only latched on success, so after a failed load the next check reads the
    // starting scene again.
    if (IsDebugBootUp && success)
    {
      s_hasAlreadyDebugBootUp = true;
    }
  }
}

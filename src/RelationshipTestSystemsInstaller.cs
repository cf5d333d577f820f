/*
 * Installs the relationship test presentation system through the base installer's resolver flow.
 * Its debug check reports true when the starting scene is "relationship_test". It uses a static
 * flag that is reset when Unity registers subsystems, so state does not persist between play
 * sessions without a domain reload.
 */
using Assets.Code.Affinity.Presentation;
using Assets.Code.Loading;
using Assets.Code.Utils;
using RedExternal;
using UnityEngine;

public class RelationshipTestSystemsInstaller : MonoBehaviourInstaller
{
    static bool s_hasAlreadyDebugBootUp = false;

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
    /// Outside edit mode an empty starting scene name logs an error and yields false; only
    /// "relationship_test" yields true.
    /// </summary>
    static bool IsDebugBootUp
    {
        get
        {
            if (!s_hasAlreadyDebugBootUp)
            {
                var startingSceneName = SingletonMonoBehaviour<TalbeVikSceneManagerBhv>.Instance.StartingSceneName;
                if (!EditorApplicationUtils.IN_EDIT_MODE && string.IsNullOrEmpty(startingSceneName))
                    Debug.LogError("RelationshipTestSystemsInstaller: Checking Is Debug before starting scene is set");
                else if (startingSceneName == "relationship_test")
                    return true;
            }

            return false;
        }
    }
    public override void SetupSystemResolvers()
    {
        SetupMonoBehaviourSystemResolver<RelationshipTestPresentation>();
    }
}

/*
 * Combat-scene debug loader, which also runs in edit mode because of ExecuteAlways. It treats
 * startup as a debug boot when no scene manager instance exists, the starting scene name is empty,
 * or that name begins with the combat scene name.
 */
using Assets.Code.Debugging;
using Assets.Code.Loading;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Combat
{
    [ExecuteAlways]
    public class DebugCombatLoader : DebugLoader
    {
        protected override bool IsDebugBootUp
        {
            get
            {
                string startingSceneName = TalbeVikSceneManagerBhv.HasInstance() ? SingletonMonoBehaviour<TalbeVikSceneManagerBhv>.Instance.StartingSceneName : null;
                if (string.IsNullOrEmpty(startingSceneName) || startingSceneName.StartsWith(CombatScenarioData.SCENE_NAME_COMBAT))
                {
                    return true;
                }
                return false;
            }
        }
    }
}

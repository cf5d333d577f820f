/*
 * Asset type for a shared GameObject parameter, filled for example by
 * InjectScriptableParameterBhv.
 */
using UnityEngine;

namespace Assets.Code.Data
{
    [CreateAssetMenu(menuName = PATH_ASSET_CREATE_MENU_SCRIPTABLE_PARAMETER + "GameObject")]
    public class ScriptableGameObjectParameter : ScriptableParameter<GameObject>
    {
    }
}

/*
 * Asset type for a shared string array parameter.
 */
using UnityEngine;

namespace Assets.Code.Data
{
    [CreateAssetMenu(menuName = PATH_ASSET_CREATE_MENU_SCRIPTABLE_PARAMETER + "String List")]
    public class ScriptableStringListParameter : ScriptableParameter<string[]>
    {
    }
}

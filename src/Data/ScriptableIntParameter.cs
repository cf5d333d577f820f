/*
 * Asset type for a shared int parameter, made from the parameters asset menu.
 */
using UnityEngine;

namespace Assets.Code.Data
{
    [CreateAssetMenu(menuName = PATH_ASSET_CREATE_MENU_SCRIPTABLE_PARAMETER + "Int")]
    public class ScriptableIntParameter : ScriptableParameter<int>
    {
    }
}

/*
 * Empty component whose SelectionBase attribute makes scene-view clicks on children select its
 * object.
 */
using UnityEngine;

namespace Assets.Code.Utils.Attributes
{
    [SelectionBase]
    public class SetSelectionBaseAttribute : MonoBehaviour
    {
    }
}

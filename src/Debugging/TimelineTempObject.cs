/*
 * Empty marker component that also runs in edit mode.
 */
using UnityEngine;

namespace Assets.Code.Debugging
{
    [ExecuteInEditMode]
    public class TimelineTempObject : MonoBehaviour
    {
    }
}

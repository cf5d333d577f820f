/*
 * While this component is enabled, the renderer shows only in edit mode; disabling the component
 * turns the renderer back on.
 */
using UnityEngine;

namespace Assets.Code.Utils.Behaviors
{
    public class EditorOnlyRenderBhv : MonoBehaviour
    {
        private void OnEnable()
        {
            GetComponent<Renderer>().enabled = EditorApplicationUtils.IN_EDIT_MODE;
        }

        private void OnDisable()
        {
            GetComponent<Renderer>().enabled = true;
        }
    }
}

/*
 * Caps Application.targetFrameRate at the configured value while enabled and sets it to -1 when
 * disabled. The value is read only in OnEnable, so edits take effect on the next enable.
 */
using UnityEngine;

namespace Assets.Code.Rendering 
{
    [AddComponentMenu("TalbeVik/Rendering/Framerate Cap")]
    public class FramerateCapBhv : MonoBehaviour
    {
        [Tooltip("The framerate that Unity should attempt to cap the game to")]
        public int targetFrameRate = 30;

        private void OnEnable()
        {
            Application.targetFrameRate = targetFrameRate;
        }

        private void OnDisable()
        {
            Application.targetFrameRate = -1;
        }
    }
}

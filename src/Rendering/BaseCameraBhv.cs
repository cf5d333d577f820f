/*
 * Once the game installer's post-install callback fires, removes null entries from the overlay
 * camera stack in this camera's Universal Render Pipeline data.
 */
namespace Assets.Code.Rendering {
    using UnityEngine;
    using UnityEngine.Rendering.Universal;

    [RequireComponent(typeof(Camera))]
    public class BaseCameraBhv : MonoBehaviour {
        private void Start() {
            Globals.RegisterPostInstallerCallback<GameInstaller>(Handle_PostInstaller);
        }

        private void Handle_PostInstaller() {
            var universalAdditionalCameraData = this.GetComponent<UniversalAdditionalCameraData>();

            // Walking backwards means each RemoveAt shifts only entries already visited, so no
            // element is skipped.
            for (var i = universalAdditionalCameraData.cameraStack.Count - 1; i > -1; i--) {
                if (universalAdditionalCameraData.cameraStack[i] == null) {
                    universalAdditionalCameraData.cameraStack.RemoveAt(i);
                }
            }
        }
    }
}

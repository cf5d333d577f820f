/*
 * Moves this object to the pointer's screen-pixel position every frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Code.UI {
  public class TransformFollowMouseBhv : MonoBehaviour {

    private void LateUpdate() {
      FollowMousePosition();
    }

    void FollowMousePosition() {
      Vector2 mousPos = UnityEngine.InputSystem.Pointer.current.position.ReadValue();
      // Pointers on or beyond the outermost pixel rows and columns are ignored, leaving the object
      // at its last position inside the screen.
      bool is_off_screen = mousPos.x <= 0  ||
                           mousPos.y <= 0 || 
                           mousPos.x >= Screen.width - 1 ||
                           mousPos.y >= Screen.height - 1;

      if (is_off_screen) {
        return;
      }

      transform.position = mousPos;
    }
  }

}

/*
 * Offsets this UI object from a recorded start position by the pointer's viewport position scaled
 * by moveModifier. This happens only while mouse and keyboard is the active input device.
 */
using Assets.Code.Inputs;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.UI {
  public class Transform2DParallaxBhv : MonoBehaviour {
    [SerializeField]
    public int moveModifier;
    private Vector3 m_StartPos;
    private Camera m_MainCam;
    // Start is called before the first frame update
    void Start()
    {
      ResetStartPos();
      m_MainCam = Camera.main;
    }

    // Update is called once per frame
    void LateUpdate()
    {
      // ignore parallax for gamepad
      if (SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.MOUSE_AND_KEYBOARD) {
        if (m_MainCam == null) {
          m_MainCam = Camera.main;
        }
        Vector3 mouse_pos = m_MainCam.ScreenToViewportPoint(UnityEngine.InputSystem.Pointer.current.position.ReadValue());
        // Viewport coordinates run from 0 to 1, so the offset spans 0 to moveModifier on each
        // axis. For example, moveModifier 20 with the pointer at screen centre adds (10, 10); z is
        // forced to 0.
        transform.position = new Vector3(m_StartPos.x + ((mouse_pos.x) * moveModifier),
                                         m_StartPos.y + ((mouse_pos.y) * moveModifier),
                                         0);
      }
    }

    public void Reset() {
      ResetStartPos();
      transform.position = m_StartPos;
    }

    /// <summary>
    /// Zeroes the anchored x before recording the start, so both LateUpdate and Reset measure from
    /// that re-anchored position.
    /// </summary>
    private void ResetStartPos() {
      var rect_transform = GetComponent<RectTransform>();
      var anchored_position = rect_transform.anchoredPosition;
      anchored_position.x = 0;
      rect_transform.anchoredPosition = anchored_position;

      m_StartPos = transform.position;
    }
  }
}

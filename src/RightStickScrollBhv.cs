/*
 * Each frame, scrolls a ScrollRect vertically by the y axis of a Vector2 input action. The scroll
 * amount is scaled by speed and unscaled frame time, so it still moves when the time scale is
 * zero.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

//================================================================
//================================================================
public class RightStickScrollBhv : MonoBehaviour
{
  [SerializeField]
  private InputActionReference m_scrollAction = null;

  [SerializeField]
  private float m_scrollSpeed = 100.0f;

  [SerializeField]
  private Vector2 m_scrollLimits = new Vector2(0.0f, 1.0f);

  [SerializeField]
  private ScrollRect m_scrollRect = null;

  void Update()
  {
    float scrollValue = m_scrollAction.action.ReadValue<Vector2>().y * m_scrollSpeed * Time.unscaledDeltaTime;

    // Dividing by the content height converts pixels to normalized position. With stick y 1, speed
    // 100 and dt 0.02, the step is 2 pixels; for content 400 high, that adds 0.005.
    float scrollPosition = m_scrollRect.normalizedPosition.y + (scrollValue / m_scrollRect.content.rect.height);
    // Limits default to the full 0 to 1 range, and narrower limits keep the view inside a band.
    scrollPosition = Mathf.Clamp(scrollPosition, m_scrollLimits.x, m_scrollLimits.y);

    m_scrollRect.normalizedPosition = new Vector2(m_scrollRect.normalizedPosition.x, scrollPosition);
  }
}

/*
 * Keeps this object's projected position vertically inside its parent RectTransform, using
 * m_Bounds as its size. The parent and the canvas camera are cached on enable and whenever the
 * parent changes. LateUpdate projects the world position to screen and then into parent space, and
 * moves the object only when the bounds stick out above or below the parent.
 */
using UnityEngine;

namespace Assets.Code.UI {
  public class UIClampWithinScreenBhv : MonoBehaviour {
    [SerializeField] private Camera m_WorldSpaceCamera = null;
    [SerializeField] private Rect m_Bounds = Rect.zero;

    private RectTransform m_ParentRect;
    private Camera m_ScreenSpaceCamera;

    private void UpdateFromHierarchy() {
      // Get parent rect
      if (this.transform.parent == null) {
        return; // didn't have a parent!
      }

      if (this.transform.parent is not RectTransform) {

        return; // parent wasn't a rect!
      }

      m_ParentRect = (RectTransform)this.transform.parent;

      // Get our screen camera
      Canvas canvas = this.GetComponentInParent<Canvas>();
      if (canvas == null || canvas.rootCanvas.renderMode == RenderMode.ScreenSpaceCamera) {
        m_ScreenSpaceCamera = null;
      }
      else {
        m_ScreenSpaceCamera = canvas.rootCanvas.worldCamera;
      }

    }

    private void OnEnable() {
      UpdateFromHierarchy();
    }

    private void OnTransformParentChanged() {
      UpdateFromHierarchy();
    }

    private void OnDrawGizmosSelected() {
      Gizmos.color = Color.yellow;
      Gizmos.matrix = this.transform.localToWorldMatrix;
      Gizmos.DrawWireCube(m_Bounds.position, m_Bounds.size);
    }

    private void LateUpdate() {
      if (m_ParentRect == null) {
        return;
      }

      // Calculate screen point
      Camera worldSpaceCam = m_WorldSpaceCamera;
      if (worldSpaceCam == null) {
        worldSpaceCam = Camera.main;
      }

      Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(worldSpaceCam, this.transform.position);

      // Clamp to our parent rect
      if (RectTransformUtility.ScreenPointToLocalPointInRectangle(m_ParentRect, screenPoint, m_ScreenSpaceCamera != null ? m_ScreenSpaceCamera : worldSpaceCam, out Vector2 localPos)) {
        Rect uiRect = m_Bounds;
        uiRect.center = localPos;

        // Example: a parent yMin of -300, a bounds height of 100 and a point at y -280 give a
        // bottom edge of -330, so the centre moves to -250. Only y is clamped; x comes from the
        // projected point.
        if (uiRect.yMin < m_ParentRect.rect.yMin) {
          localPos.y = m_ParentRect.rect.yMin + (m_Bounds.height * 0.5f);
          this.transform.localPosition = localPos;
        }
        else if (uiRect.yMax > m_ParentRect.rect.yMax) {
          localPos.y = m_ParentRect.rect.yMax - (m_Bounds.height * 0.5f);
          this.transform.localPosition = localPos;
        }
      }
    }
  }
}

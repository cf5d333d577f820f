/*
 * Turns a model about the world up axis from left-button pointer drags and from the x value of an
 * optional scroll action, and each frame eases it toward a target angle. Dragging moves the target
 * along with the model. Ending a drag sets the target yaw back to the default, so the model then
 * drifts back on its own. Begin and end drags raise inspector-set UnityEvents.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Events;


namespace Assets.Code.UI
{
    public class DragRotatingModelBhv : MonoBehaviour, IDragHandler, IEndDragHandler,IBeginDragHandler
    {
        [SerializeField] private Transform m_rotatingModel;
        [SerializeField] private float m_snapToDefaultSpeed = 5f;
        [SerializeField] private float m_defaultRotationValue = 90f;
        [SerializeField] private float m_dragScaler = 0.25f;  
        [SerializeField] private UnityEvent m_onBeginDragEvent;
        [SerializeField] private UnityEvent m_onEndDragEvent;

        [Header("Input")]
        [SerializeField] private InputActionReference m_scrollAction;
        [SerializeField] private float m_scrollSpeed = 100;

        /// <summary>
        /// Refreshed from the model's world rotation at the start of every Update; m_targetAngle is
        /// what the easing in Update steers toward.
        /// </summary>
        private Vector3 m_curAngle;
        private Vector3 m_targetAngle;

        /// <summary>
        /// Sets the default yaw at once in local space; m_targetAngle is not touched here.
        /// </summary>
        public void Reset()
        {
            m_rotatingModel.localRotation = Quaternion.Euler(0f, m_defaultRotationValue, 0f);
        }

        private void Awake()
        {
            m_curAngle = m_rotatingModel.rotation.eulerAngles;
            m_targetAngle = m_curAngle;
        }

        private void Update()
        {
            m_curAngle = m_rotatingModel.rotation.eulerAngles;

            if (m_scrollAction != null)
            {
                // Uses unscaled time, so scrolling still turns the model when the time scale is
                // zero. For example, x = 1, speed 100 and a 0.016 s frame give 1.6 degrees.
                float scroll = m_scrollAction.action.ReadValue<Vector2>().x * m_scrollSpeed * Time.unscaledDeltaTime;

                if (scroll != 0)
                {
                    m_rotatingModel.Rotate(Vector3.up, -scroll, Space.World);
                    // Returning skips the easing below, so the snap does not fight the scroll on
                    // the same frame.
                    return;
                }
            }

            // The Euler vectors are compared exactly. Each frame closes deltaTime * speed of the
            // gap, for example 0.016 * 5 = 0.08. Scaled time is used, so the easing stops while
            // the time scale is zero.
            if (m_curAngle != m_targetAngle)
            {
                Quaternion targetRotation = Quaternion.Euler(m_targetAngle);
                m_rotatingModel.rotation = Quaternion.Lerp(m_rotatingModel.rotation, targetRotation, Time.deltaTime * m_snapToDefaultSpeed);
            }

        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            m_onBeginDragEvent?.Invoke();
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Only rotate the character if we are dragging with the left mouse button.
            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            var angle = eventData.delta.x * m_dragScaler;
            m_targetAngle -= new Vector3(0f, angle, 0);
            m_rotatingModel.Rotate(Vector3.up, -angle, Space.World);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // Keeps the current x and z angles and replaces only the yaw with the default.
            m_targetAngle = new Vector3(m_curAngle.x, m_defaultRotationValue, m_curAngle.z);
            m_onEndDragEvent?.Invoke();
        }

        public void OnDisable()
        {
            // Raises the end event every time the component is disabled, whether or not a drag is
            // running.
            m_onEndDragEvent?.Invoke();
        }

    }
}

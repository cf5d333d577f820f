// Stand-in for Unity.InputSystem: the component that holds a player's action asset and reports every triggered action.
using System;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        [SerializeField] private InputActionAsset m_Actions;
        [NonSerialized] private InputActionAsset m_Hooked;
        private Action<InputAction.CallbackContext> m_ActionTriggered;

        public InputActionAsset actions
        {
            get { Hook(); return m_Actions; }
            set { m_Actions = value; Hook(); }
        }

        public event Action<InputAction.CallbackContext> onActionTriggered
        {
            add { Hook(); m_ActionTriggered += value; }
            remove { m_ActionTriggered -= value; }
        }

        private void Hook()
        {
            if (ReferenceEquals(m_Hooked, m_Actions)) return;
            if (m_Hooked != null) foreach (InputActionMap m in m_Hooked.m_Maps) m.actionTriggered -= Relay;
            m_Hooked = m_Actions;
            if (m_Hooked != null) foreach (InputActionMap m in m_Hooked.m_Maps) m.actionTriggered += Relay;
        }

        private void Relay(InputAction.CallbackContext context) => m_ActionTriggered?.Invoke(context);

        /// <summary>
        /// This stub has no OnEnable, so nothing here turns the actions on; PlayerInput enables its
        /// default action map when enabled.
        /// </summary>
        private void OnDisable() { if (m_Actions != null) m_Actions.Disable(); }
    }
}

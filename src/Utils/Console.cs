using Assets.Code.Inputs;
using Assets.Code.UI.Managers;
using UnityEngine;

namespace Assets.Code.Utils
{
    /// <summary>
    /// Developer console system. It exists only in debug builds or when the command line enables
    /// the console, and only then do the console input actions show, hide and clear the engine's
    /// developer console.
    /// </summary>
    public class Console : MonoBehaviour
    {
        private static bool IsEnabled()
        {
            return Debug.isDebugBuild || CommandLineUtils.IsConsoleEnabled();
        }

        public static void SubscribeInputButton()
        {
            if (!IsEnabled())
            {
                return;
            }

            InputSystemBhv.AddListener(CommonUiBhv.INPUT_ACTION_TOGGLE_CONSOLE, HandleToggleConsole);
            InputSystemBhv.AddListener(CommonUiBhv.INPUT_ACTION_CONSOLE_CLEAR, HandleClearConsole);
        }

        public static void RemoveInputButton()
        {
            if (!IsEnabled())
            {
                return;
            }

            InputSystemBhv.RemoveListener(CommonUiBhv.INPUT_ACTION_TOGGLE_CONSOLE, HandleToggleConsole);
            InputSystemBhv.RemoveListener(CommonUiBhv.INPUT_ACTION_CONSOLE_CLEAR, HandleClearConsole);
        }

        private static void HandleToggleConsole(string actionName, InputActionDelegateValues values)
        {
            if (values.m_performed)
            {
                Debug.developerConsoleVisible = !Debug.developerConsoleVisible;
            }
        }

        private static void HandleClearConsole(string actionName, InputActionDelegateValues values)
        {
            if (values.m_performed)
            {
                Debug.ClearDeveloperConsole();
            }
        }
    }
}

/*
 * Logs validation errors and records in a static flag that at least one was logged; nothing here
 * resets the flag.
 */
using UnityEngine;

namespace Assets.Code.UI
{
    public static class ValidationCheckUtils
    {
        private static bool m_validationFailLogged = false;

        public static void LogValidationFail(string logText)
        {
            Debug.LogError(logText);
            m_validationFailLogged = true;
        }
        public static bool WasValidationFailLogged()
        {
            return m_validationFailLogged;
        }
    }
}

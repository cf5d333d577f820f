/*
 * Reads and toggles the hardware cursor through Unity's Cursor API, counting it as active only
 * when it is both visible and not locked.
 */
using UnityEngine;

namespace Assets.Code.Inputs
{
    public static class CursorUtils
    {
        public static bool IsCursorActive
        {
            get { return (Cursor.lockState != CursorLockMode.Locked) && Cursor.visible; }
        }

        public static void SetCursorActive(bool active)
        {
            // Only visibility is checked, so a visible but locked cursor is left locked by
            // SetCursorActive(true).
            if (active)
            {
                if (!Cursor.visible)
                {
                    Cursor.lockState = CursorLockMode.None;
                    Cursor.visible = true;
                }
            }
            else
            {
                if (Cursor.visible)
                {
                    Cursor.lockState = CursorLockMode.Locked;
                    Cursor.visible = false;
                }
            }
        }
    }
}

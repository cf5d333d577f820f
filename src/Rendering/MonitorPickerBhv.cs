using System.Collections;
using UnityEngine;

namespace Assets.Code.Rendering
{
    /// <summary>
    /// Lists the displays and moves the game window between them. Swap reports the move through
    /// EventMonitorSwapStarted, then EventMonitorSwapped a frame later.
    /// </summary>
    public class MonitorPickerBhv : MonoBehaviour
    {
        private static int s_CurrentMonitorNumber;

        public static Display[] GetDisplays()
        {
            Resolution resolution = Screen.currentResolution;
            return new[]
            {
                new Display
                {
                    index = 0,
                    res = new Vector2Int(resolution.width, resolution.height),
                    device = "Display 0",
                    hasWindow = s_CurrentMonitorNumber == 0,
                    monitorNumber = 0,
                },
            };
        }

        public static int GetCurrentMonitorNumber()
        {
            return s_CurrentMonitorNumber;
        }

        public static void Swap(MonoBehaviour owner, Display display)
        {
            owner.StartCoroutine(SwapRoutine(display));
        }

        private static IEnumerator SwapRoutine(Display display)
        {
            EventMonitorSwapStarted.Trigger(display.monitorNumber);
            yield return null;
            s_CurrentMonitorNumber = display.monitorNumber;
            EventMonitorSwapped.Trigger(display.monitorNumber);
        }
    }
}

/*
 * Builds one Display entry per display in the engine's layout and marks the one holding the main
 * window. Index and monitor number are both the display's position in the layout. Swap runs a
 * coroutine on the given owner. The coroutine raises the started event, waits for the engine to
 * move the window, then raises the swapped event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Rendering
{
    /// <summary>
    /// Lists the engine's displays and moves the game window between them. Swap reports the move
    /// through EventMonitorSwapStarted, then EventMonitorSwapped once the engine has moved it.
    /// </summary>
    public class MonitorPickerBhv : MonoBehaviour
    {
        public static Display[] GetDisplays()
        {
            var layout = new List<DisplayInfo>();
            Screen.GetDisplayLayout(layout);
            DisplayInfo window = Screen.mainWindowDisplayInfo;
            var displays = new Display[layout.Count];
            for (int i = 0; i < layout.Count; i++)
            {
                displays[i] = new Display
                {
                    index = i,
                    res = new Vector2Int(layout[i].width, layout[i].height),
                    device = layout[i].name,
                    hasWindow = layout[i].Equals(window),
                    monitorNumber = i,
                };
            }
            return displays;
        }

        public static int GetCurrentMonitorNumber()
        {
            // Gives -1 when no display is marked as holding the window.
            return Array.FindIndex(GetDisplays(), display => display.hasWindow);
        }

        public static void Swap(MonoBehaviour owner, Display display)
        {
            owner.StartCoroutine(SwapRoutine(display));
        }

        private static IEnumerator SwapRoutine(Display display)
        {
            EventMonitorSwapStarted.Trigger(display.monitorNumber);
            // The layout is read again at swap time, and display.index selects from this new list.
            var layout = new List<DisplayInfo>();
            Screen.GetDisplayLayout(layout);
            // The position is relative to the target display's top-left corner, so the window is
            // placed at that corner.
            yield return Screen.MoveMainWindowTo(layout[display.index], Vector2Int.zero);
            EventMonitorSwapped.Trigger(display.monitorNumber);
        }
    }
}

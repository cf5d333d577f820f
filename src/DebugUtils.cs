/*
 * Cycles through seven colours for debug drawing: GetNextColor returns the current colour and
 * advances a shared index that wraps to zero, while GetColorIndex and GetOffset read that index
 * without advancing it.
 */
using UnityEngine;

static class DebugUtils {
    static readonly Color[] COLORS = new Color[]{
        Color.red, Color.blue, Color.green, Color.yellow, Color.cyan, Color.magenta,Color.white
    };
    static readonly Vector3[] OFFSETS = new Vector3[]{
        Vector3.forward, Vector3.back, Vector3.left, Vector3.right,Vector3.up,Vector3.down,Vector3.zero
    };
    static int NextIndex = 0;

    public static int GetColorIndex() {
        return NextIndex;
    }

    public static Color GetNextColor() {
        Color c = COLORS[NextIndex];
        NextIndex = (NextIndex + 1) % COLORS.Length;
        return c;
    }

    public static Vector3 GetOffset() {
        return OFFSETS[NextIndex];
    }

    public static void ResetColorIndex() {
        NextIndex = 0;
    }

}

/*
 * Advances enumerators several times in one call, with the per-call cap scaled by Unity's time
 * scale.
 */
using System.Collections;
using UnityEngine;

public static class EnumeratorUtils {

    private const int MAX_MOVE_NEXTS = -1;

    public static bool MoveNextTillDone(this IEnumerator enumerator) {
        return MoveNextMultiple(enumerator, MAX_MOVE_NEXTS);
    }

    // Returns true if it was stopped early
    public static bool MoveNextMultiple(this IEnumerator enumerator, int moveNextsPerYieldReturn) {
        bool calledStop = false;
        int accumulator = 0;
        while (enumerator.MoveNext()) {
            ++accumulator;
            // A cap of zero or less runs to the end; otherwise, with timeScale 2 and a cap of 5,
            // it stops after 10 moves and returns true.
            if (moveNextsPerYieldReturn > 0 && GetIsIterationTimeScalledTarget(accumulator, moveNextsPerYieldReturn)) {
                calledStop = true;
                break;
            }
        }
        return calledStop;
    }

    public static bool AcceleratableMoveNext(this IEnumerator sourceEnumerator, int nonAcceleratedMoveNextsPerYieldReturn = 1, int acceleratedMoveNextsPerYieldReturn = MAX_MOVE_NEXTS) {
        // Passes only the accelerated count on, so with its default of -1 the enumerator runs to
        // completion.
        int numMoveNextIterations = acceleratedMoveNextsPerYieldReturn;
        return MoveNextMultiple(sourceEnumerator, numMoveNextIterations);
    }

    public static bool GetIsIterationTimeScalledTarget(int iteration, int target) {
        // A timeScale of 0 rounds the target to 0, so the first move already counts as reaching
        // it.
        int scaledIterations = Mathf.RoundToInt(Time.timeScale * target);
        return iteration >= scaledIterations;        
    }

}

/*
 * Runs nested enumerators one step at a time without Unity's coroutine scheduler. Each stepper
 * keeps a stack: when the top enumerator yields another IEnumerator, that child is pushed and
 * driven next, and when the top is exhausted it is popped so its parent resumes. TakeStep, Finish
 * and TakeStepIteration all drive this stack, and Append inserts work at the bottom so it runs
 * only after everything already queued.
 */
using Assets.Code.Utils;
using System.Collections;
using System.Collections.Generic;

public static class EnumeratorStepperUtils {

    public static EnumeratorStepper GetStepper(this IEnumerator enumerator) {
        return new EnumeratorStepper(enumerator);
    }
}

public class EnumeratorStepper {
    List<IEnumerator> m_enumeratorStack = new List<IEnumerator>();

    public EnumeratorStepper(IEnumerator enumerator) {
        m_enumeratorStack.Add(enumerator);
    }

    public bool TakeStep() {

        if (m_enumeratorStack.Count > 0) {
            IEnumerator topMostEnumerator = m_enumeratorStack.Last();
            bool hasMovedNext = false;
            // A yielded child is advanced within the same step, so one step ends at the first
            // non-enumerator yield at any depth.
            while (topMostEnumerator.MoveNext()) {
                hasMovedNext = true;
                if (topMostEnumerator.Current is IEnumerator) {
                    topMostEnumerator = topMostEnumerator.Current as IEnumerator;
                    m_enumeratorStack.Add(topMostEnumerator);
                } else {
                    break;
                }
            }

            // An exhausted enumerator uses up a whole step: it is popped and true is returned
            // without moving its parent, which continues on the next call.
            if (!hasMovedNext) {
                m_enumeratorStack.Pop();

                if (m_enumeratorStack.Count == 0) {
                    return false;
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Drives the same stack as a coroutine, yielding after each push and after each pass, and
    /// stopping before any MoveNext once cancellation is requested.
    /// </summary>
    public IEnumerator TakeStepIteration(System.Threading.CancellationToken cancellationToken) {
        while (m_enumeratorStack.Count > 0) {
            IEnumerator topMostEnumerator = m_enumeratorStack.Last();
            bool movedAtLeastOnce = false;
            bool hasMoved = true;
            do {
                if (cancellationToken.IsCancellationRequested) {
                    yield break;
                }
                hasMoved = topMostEnumerator.MoveNext();
                if (hasMoved) {
                    movedAtLeastOnce = true;
                    if (topMostEnumerator.Current is IEnumerator) {
                        topMostEnumerator = topMostEnumerator.Current as IEnumerator;
                        m_enumeratorStack.Add(topMostEnumerator);
                        yield return null;
                    }
                    else {
                        break;
                    }
                }
            }
            while (hasMoved);

            if (!movedAtLeastOnce) {
                m_enumeratorStack.Pop();
            }
            yield return null;
        }
    }

    public bool CanTakeStep() {
        return m_enumeratorStack.Count > 0;
    }

    public void Append(IEnumerator enumerator) {
        m_enumeratorStack.Insert(0, enumerator);
    }

    public void Append(System.Action callback) {
        m_enumeratorStack.Insert(0, DoCallback(callback));
    }

    /// <summary>
    /// The callback runs when this enumerator is first advanced, not when it is appended.
    /// </summary>
    IEnumerator DoCallback(System.Action callback) {
        callback();
        yield return null;
    }

    public void Finish(){
        // Repeats TakeStep until the stack is empty, running all queued work synchronously.
        if (CanTakeStep()) {
            while (TakeStep());
        }
    }

}

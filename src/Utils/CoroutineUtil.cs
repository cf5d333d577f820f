/*
 * Builds Unity coroutine enumerators that wait for a frame, a delay, a condition, another
 * coroutine, an AsyncOperation or Tasks, and most of them then run a callback. None of them starts
 * by itself: the caller passes the returned enumerator to StartCoroutine. Waits on Tasks only poll
 * IsCompleted once per frame, so a faulted or cancelled task ends the wait the same way a
 * successful one does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using UnityEngine;

namespace Assets.Code.Utils
{
    public static class CoroutineUtil
    {
        /// <summary>
        /// One shared instance serves every end-of-frame wait, so no new object is allocated for
        /// each yield.
        /// </summary>
        public static WaitForEndOfFrame s_CachedWaitForEndOfFrame = new WaitForEndOfFrame();
        public delegate void RoutineRunFunc(IEnumerator enumerator);

        public delegate void BasicCallback();
        public delegate IEnumerator BasicRoutine();
        public delegate bool ConditionFunc();

        public static IEnumerator RunBasicRoutine(BasicRoutine routine)
        {
            // Yielding the nested enumerator makes Unity run it to the end before this routine
            // completes.
            yield return routine();
        }

        public static IEnumerator WaitAFrame(BasicCallback callback)
        {
            // Yielding null resumes after the next frame's Update, so the callback runs one frame
            // later.
            yield return null;
            callback();
        }

        public static IEnumerator WaitForEndOfFrame(BasicCallback callback)
        {
            yield return s_CachedWaitForEndOfFrame;
            callback();
        }

        public static IEnumerator WaitForSeconds(float seconds, BasicCallback callback)
        {
            yield return new WaitForSeconds(seconds);
            callback();
        }

        public static IEnumerator WaitForSecondsRealtime(float seconds, BasicCallback callback)
        {
            yield return new WaitForSecondsRealtime(seconds);
            callback();
        }

        public static IEnumerator WaitForCondition(ConditionFunc conditionFunc, BasicCallback callback)
        {
            // If the condition already holds, the callback runs immediately without waiting a
            // frame.
            while (!conditionFunc())
            {
                yield return s_CachedWaitForEndOfFrame;
                // The condition is tested at end of frame and again after the next frame resumes,
                // so the callback fires at whichever point it first becomes true.
                if (conditionFunc()) break;
                yield return null;
            }
            callback();
        }

        public static IEnumerator After(Coroutine coroutine, Action callback)
        {
            yield return coroutine;
            callback();
        }

        public static IEnumerator DoWhile(Action action, Func<bool> condition, Action onFinishedCallback = null)
        {
            // The action runs at least once even if the condition is already false, and the
            // condition is checked one frame after each action.
            do
            {
                action?.Invoke();
                yield return null;
            }
            while (condition());
            onFinishedCallback?.Invoke();
        }

        public static IEnumerator Repeating(int repeatCount = 1, float delayBetween = 1f, Action<int> action = null, Action callback = null)
        {
            for (int i = 0; i < repeatCount; i++)
            {
                action?.Invoke(i);
                // With repeatCount 3 and delayBetween 1, indices 0, 1 and 2 run one second apart,
                // and the callback comes one second after index 2. A delay of zero or less runs
                // everything in a single frame.
                if (delayBetween > 0f) yield return new WaitForSeconds(delayBetween);
            }
            callback?.Invoke();
        }

        public static IEnumerator WaitForAsyncOperation(AsyncOperation operation, Action onCompleteCallback)
        {
            while (!operation.isDone)
            {
                yield return null;
            }

            onCompleteCallback();
        }

        public static IEnumerator WaitForAsyncOperation<T>(AsyncOperation operation, T data, Action<T> onCompleteCallback)
        {
            while (!operation.isDone)
            {
                yield return null;
            }

            onCompleteCallback(data);
        }


        public static IEnumerator WaitForAsyncOperation<T>(AsyncOperation operation, T data, Action<T> onCompleteCallback, Action<float> onProgressUpdate)
        {
            while (!operation.isDone)
            {
                // Progress is reported once per frame only while the operation is unfinished, so
                // no report is made after completion.
                onProgressUpdate(operation.progress);
                yield return null;
            }

            onCompleteCallback(data);
        }

        public static IEnumerator WaitForTask(Task t)
        {
            while (!t.IsCompleted)
            {
                yield return null;
            }
        }

        public static IEnumerator WaitForTasks(params Task[] tasks)
        {
            // Tasks are awaited in order, but they run independently, so the wait ends when the
            // slowest one completes; an empty array finishes on the first step.
            for (int i = 0; i < tasks.Length; i++)
            {
                while (!tasks[i].IsCompleted)
                {
                    yield return null;
                }
            }
        }

        public static IEnumerator WaitForTasks(List<Task> tasks)
        {
            for (int i = 0; i < tasks.Count; i++)
            {
                while (!tasks[i].IsCompleted)
                {
                    yield return null;
                }
            }
        }

        public static IEnumerator Await(TaskAwaiter awaiter)
        {
            while (!awaiter.IsCompleted)
            {
                yield return null;
            }
        }

        public static IEnumerator Await(Task task)
        {
            while (!task.IsCompleted)
            {
                yield return null;
            }
        }

        public static IEnumerator Await(params Task[] tasks)
        {
            for (int i = 0; i < tasks.Length; i++)
            {
                while (!tasks[i].IsCompleted)
                {
                    yield return null;
                }
            }
        }
    }
}

/*
 * Small delegate helpers: no-op callbacks, partial application of Actions, and a synchronous
 * runner for nested enumerators. Bind captures every argument and returns a parameterless Action.
 * BindFirst fixes the first parameter and BindLast fixes the last, and the remaining arguments are
 * supplied at call time. Bound values are captured when the bind method runs: later changes inside
 * a bound reference object are seen, but reassigning the caller's variable is not.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Assets.Code.Utils
{
    public static class FunctionUtils
    {
        public static void DoNothing()
        {

        }

        public static void DoNothing<T>(T someInput)
        {
        }

        /// <summary>
        /// Yields nothing, so any runner that drives it finishes on the first MoveNext.
        /// </summary>
        public static IEnumerator DoNothingIterable()
        {
            yield break;
        }

        public static Action Bind<T1>(this Action<T1> func, T1 val)
        {
            return () =>
            {
                func.Invoke(val);
            };
        }

        public static Action Bind<T1, T2>(this Action<T1, T2> func, T1 val, T2 val2)
        {
            return () =>
            {
                func.Invoke(val, val2);
            };
        }

        public static Action Bind<T1, T2, T3>(this Action<T1, T2, T3> func, T1 val, T2 val2, T3 val3)
        {
            return () =>
            {
                func.Invoke(val, val2, val3);
            };
        }

        public static Action Bind<T1, T2, T3, T4>(this Action<T1, T2, T3, T4> func, T1 val, T2 val2, T3 val3, T4 val4)
        {
            return () =>
            {
                func.Invoke(val, val2, val3, val4);
            };
        }

        public static Action<T2> BindFirst<T1, T2>(this Action<T1, T2> func, T1 val)
        {
            return (joiner) =>
            {
                func.Invoke(val, joiner);
            };
        }

        public static Action<T2, T3> BindFirst<T1, T2, T3>(this Action<T1, T2, T3> func, T1 val)
        {
            return (joiner, joiner2) =>
            {
                func.Invoke(val, joiner, joiner2);
            };
        }

        public static Action<T2, T3, T4> BindFirst<T1, T2, T3, T4>(this Action<T1, T2, T3, T4> func, T1 val)
        {
            return (joiner, joiner2, joiner3) =>
            {
                func.Invoke(val, joiner, joiner2, joiner3);
            };
        }

        public static Action<T1> BindLast<T1, T2>(this Action<T1, T2> func, T2 val)
        {
            return (joiner) =>
            {
                func.Invoke(joiner, val);
            };
        }

        public static Action<T1, T2> BindLast<T1, T2, T3>(this Action<T1, T2, T3> func, T3 val)
        {
            return (joiner, joiner2) =>
            {
                func.Invoke(joiner, joiner2, val);
            };
        }

        public static Action<T1, T2, T3> BindLast<T1, T2, T3, T4>(this Action<T1, T2, T3, T4> func, T4 val)
        {
            return (joiner, joiner2, joiner3) =>
            {
                func.Invoke(joiner, joiner2, joiner3, val);
            };
        }



        /// <summary>
        /// Runs an enumerator, and every enumerator it yields, to completion inside this call,
        /// depth first, like a nested coroutine that never waits for frames. Yielded values that
        /// are not IEnumerator are discarded.
        /// </summary>
        public static void ExecuteIterable(this IEnumerator enumerator)
        {
            List<IEnumerator> stack = new List<IEnumerator>();
            stack.Add(enumerator);

            while (stack.Count > 0)
            {
                var iterator = stack.Last();
                var canDoMore = iterator.MoveNext();
                while (canDoMore)
                {
                    if (iterator.Current is IEnumerator)
                    {
                        iterator = iterator.Current as IEnumerator;
                        // The nested iterator is pushed and driven next. Its parent resumes only
                        // after the nested one is exhausted and popped, because the outer loop
                        // then takes the parent again through Last.
                        stack.Add(iterator);
                    }

                    canDoMore = iterator.MoveNext();
                }

                stack.Pop();
            }
        }

        public static System.Reflection.MethodInfo GetMethodInfo(this Action func)
        {
            return func.Method;
        }
    }
}

/*
 * Gives generic code arithmetic on T by routing each call through OperatorSelector<T>.Instance, a
 * per-type static chosen once when that type is first used. The Operator class implements
 * IOperator for int, float, Vector2, Vector3 and Color. For any other T the cast yields null and
 * DefaultOperator is used, whose methods all throw NotSupportedException, so an unsupported type
 * fails at its first call rather than at compile time. MathUtils.Sum and Avg and LerpedValue<T>
 * depend on these helpers.
 */
using System;
using UnityEngine;

namespace Assets.Code.Math
{
    /// <summary>
    /// Contains a set of utilities to more easily operate on objects (such as Color, Vector3)
    /// </summary>
    public static class OperatorUtils
    {
        public static T Add<T>(T a, T b)
        {
            return OperatorSelector<T>.Instance.Add(a, b);
        }

        public static T Subtract<T>(T a, T b)
        {
            return OperatorSelector<T>.Instance.Subtract(a, b);
        }

        public static T Multiply<T>(T a, T b)
        {
            return OperatorSelector<T>.Instance.Multiply(a, b);
        }

        /// <summary>
        /// LerpedValue uses this float-scaling form for its progress factor, and it is the only
        /// multiply that works for vectors and colors.
        /// </summary>
        public static T Multiply<T>(T a, float b)
        {
            return OperatorSelector<T>.Instance.Multiply(a, b);
        }

        public static T Divide<T>(T a, T b)
        {
            return OperatorSelector<T>.Instance.Divide(a, b);
        }

        /// <summary>
        /// MathUtils.Avg lands here because its int Count converts to float; for int totals the
        /// quotient is truncated, so the average of 1 and 2 is 1.
        /// </summary>
        public static T Divide<T>(T a, float b)
        {
            return OperatorSelector<T>.Instance.Divide(a, b);
        }

        interface IOperator<T>
        {
            T Add(T a, T b);
            T Subtract(T a, T b);
            T Multiply(T a, T b);
            T Multiply(T a, float b);
            T Divide(T a, T b);
            T Divide(T a, float b);
        }

        class OperatorSelector<T>
        {
            /// <summary>
            /// The as cast succeeds only when Operator implements IOperator&lt;T&gt;; for double,
            /// for example, it returns null and the throwing default is stored instead.
            /// </summary>
            public static readonly IOperator<T> Instance = (OperatorSelector<T>.Operator.Instance as IOperator<T>) ?? (new DefaultOperator<T>());

            class DefaultOperator<Type> : IOperator<Type>
            {
                /// <summary>
                /// Type here is the generic parameter, not System.Type, so the message names the
                /// requested T.
                /// </summary>
                public Type Add(Type a, Type b)  { throw new NotSupportedException("Must define a Add function for " + typeof(Type).FullName); }
                public Type Subtract(Type a, Type b) { throw new NotSupportedException("Must define a Subtract function for " + typeof(Type).FullName); }
                public Type Multiply(Type a, Type b) { throw new NotSupportedException("Must define a Multiply function for " + typeof(Type).FullName); }
                public Type Multiply(Type a, float b) { throw new NotSupportedException("Must define a Multiply function for " + typeof(Type).FullName); }
                public Type Divide(Type a, Type b) { throw new NotSupportedException("Must define a Divide function for " + typeof(Type).FullName); }
                public Type Divide(Type a, float b) { throw new NotSupportedException("Must define a Divide function for " + typeof(Type).FullName); }
            }

            class Operator : IOperator<int>
                , IOperator<float>
                , IOperator<Vector2>
                , IOperator<Vector3>
                , IOperator<Color>
            {
                public int Add(int a, int b) { return (a + b); }
                public float Add(float a, float b) { return (a + b); }
                public Vector2 Add(Vector2 a, Vector2 b) { return (a + b); }
                public Vector3 Add(Vector3 a, Vector3 b) { return (a + b); }
                public Color Add(Color a, Color b) { return (a + b); }

                public int Subtract(int a, int b) { return (a - b); }
                public float Subtract(float a, float b) { return (a - b); }
                public Vector2 Subtract(Vector2 a, Vector2 b) { return (a - b); }
                public Vector3 Subtract(Vector3 a, Vector3 b) { return (a - b); }
                public Color Subtract(Color a, Color b) { return (a - b); }

                public int Multiply(int a, int b) { return (a * b); }
                public float Multiply(float a, float b) { return (a * b); }
                /// <summary>
                /// Component-wise products and quotients of vectors and colors throw; scale by a
                /// float instead.
                /// </summary>
                public Vector2 Multiply(Vector2 a, Vector2 b) { throw new NotSupportedException("Cannot Multiply Vector2s"); }
                public Vector3 Multiply(Vector3 a, Vector3 b) { throw new NotSupportedException("Cannot Multiply Vector3s"); }
                public Color Multiply(Color a, Color b) { throw new NotSupportedException("Cannot Multiply Colors"); }
                /// <summary>
                /// The cast truncates toward zero, so 5 * 0.5f gives 2 and -5 * 0.5f gives -2.
                /// </summary>
                public int Multiply(int a, float b) { return (int)(a * b); }
                public Vector2 Multiply(Vector2 a, float b) { return (a * b); }
                public Vector3 Multiply(Vector3 a, float b) { return (a * b); }
                public Color Multiply(Color a, float b) { return (a * b); }

                /// <summary>
                /// Integer division truncates and throws DivideByZeroException when b is 0, while
                /// the float forms return infinity or NaN instead.
                /// </summary>
                public int Divide(int a, int b) { return (a / b); }
                public float Divide(float a, float b) { return (a / b); }
                public Vector2 Divide(Vector2 a, Vector2 b) { throw new NotSupportedException("Cannot Divide Vector2s"); }
                public Vector3 Divide(Vector3 a, Vector3 b) { throw new NotSupportedException("Cannot Divide Vector3s"); }
                public Color Divide(Color a, Color b) { throw new NotSupportedException("Cannot Divide Colors"); }
                public int Divide(int a, float b) { return (int)(a / b); }
                public Vector2 Divide(Vector2 a, float b) { return (a / b); }
                public Vector3 Divide(Vector3 a, float b) { return (a / b); }
                public Color Divide(Color a, float b) { return (a / b); }

                public static readonly Operator Instance = new Operator();
            }
        }
    }
}

/*
 * Non-generic base that lets code handle parameters of any type through object get/set and
 * ValueType.
 */
using System;
using UnityEngine;

namespace Assets.Code.Data
{
    public abstract class ScriptableParameterBase : ScriptableObject
    {
        public abstract Type ValueType { get; }

        public abstract object GetTypelessValue();
        public abstract void SetTypelessValue(object value);
        public virtual void Invoke() { }
        public virtual void ResetValue() { }
    }
}

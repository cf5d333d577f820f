// Stand-in for UnityEngine (CoreModule) Events: UnityEvent with 0..4 arguments calling their runtime listeners in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase : ISerializationCallbackReceiver
    {
        internal readonly List<Delegate> m_calls = new List<Delegate>();

        // Persistent listeners are those set in the inspector on a scene or prefab object (the start sets them through
        // Player.AddPersistentListener): a method of an object, with no argument, the argument the inspector gives (an
        // object, number, string or bool), or the event's own value; Instantiate points the object and an object argument
        // at their copies.
        internal readonly List<(Object target, System.Reflection.MethodInfo method, object argument)> m_persistent = new List<(Object, System.Reflection.MethodInfo, object)>();
        public int GetPersistentEventCount() => m_persistent.Count;
        public void RemoveAllListeners() => m_calls.Clear();
        public override string ToString() => base.ToString() + " " + GetType().FullName;
        void ISerializationCallbackReceiver.OnBeforeSerialize() { }
        void ISerializationCallbackReceiver.OnAfterDeserialize() { }

        protected void InvokePersistent(object[] eventArgs)
        {
            foreach (var (target, method, argument) in m_persistent.ToArray())
            {
                try { if (target) method.Invoke(target, method.GetParameters().Length == 0 ? null : argument != null ? new object[] { argument } : eventArgs); }
                catch (System.Reflection.TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
            }
        }

        protected void AddCall(Delegate d) { if (d != null) m_calls.Add(d); }
        protected void RemoveCall(Delegate d)
        {
            for (int i = m_calls.Count - 1; i >= 0; i--)
                if (m_calls[i].Equals(d)) m_calls.RemoveAt(i);
        }
        // Calls the listeners in the order added; one that throws is logged and the others still run, as in the engine.
        protected void InvokeAll(Action<Delegate> call)
        {
            foreach (var d in m_calls.ToArray())
            {
                try { call(d); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);
        public void Invoke()
        {
            InvokePersistent(null);
            InvokeAll(d => ((UnityAction)d)());
        }
    }
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            InvokeAll(d => ((UnityAction<T0>)d)(arg0));
        }
    }
    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0, T1> call) => AddCall(call);
        public void Invoke(T0 arg0, T1 arg1) => InvokeAll(d => ((UnityAction<T0, T1>)d)(arg0, arg1));
    }
}

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}

/*
 * Timestamped input records: a base entry holding only a time, a generic subclass that adds a
 * value, and a serializable action entry that also stores the action name. Recorded playback
 * compares Time with the clock to decide when an entry is due, then dispatches its ActionName and
 * Value.
 */
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.Serialization;

namespace Assets.Code.Inputs
{
    public class BaseInputEntry
    {
        [SerializeField]
        protected float m_time;

        public float Time { get { return m_time; } }

        public BaseInputEntry(float time)
        {
            this.m_time = time;
        }
    }

    public class BaseInputEntry<T> : BaseInputEntry
    {
        [SerializeField]
        protected T m_value;

        public T Value { get { return m_value; } }

        public BaseInputEntry(float time, T value) : base(time)
        {
            this.m_value = value;
        }
    }

    [System.Serializable]
    public class ActionInputEntry : BaseInputEntry<InputActionDelegateValues>
    {
        [SerializeField]
        [FormerlySerializedAs("m_actioName")]
        protected string m_actionName;

        public string ActionName { get { return m_actionName; } }

        public ActionInputEntry(string actionName, float time, InputActionDelegateValues values) : base(time, values)
        {
            this.m_actionName = actionName;
        }
    }
}

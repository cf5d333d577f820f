/*
 * Debug component that exercises the event manager. It registers handlers for three test event
 * types in Start and removes them in OnDestroy. Each handler logs its event's payload. Two
 * context-menu commands raise TestEventA and TestEventB by hand. The TestEventB handler raises a
 * TestEventC while it runs, so one menu click also tests an event fired from inside another
 * event's handler.
 */
using Assets.Code.Events;
using UnityEngine;

namespace Assets.Code.Debugging
{
    public class EventTesting : MonoBehaviour
    {
        void Start()
        {
            EventManager.AddListener<TestEventA>(HandleTestEventA);
            EventManager.AddListener<TestEventB>(HandleTestEventB);
            EventManager.AddListener<TestEventC>(HandleTestEventC);
        }

        /// <summary>
        /// Removes the same three method groups that Start registered, one for one.
        /// </summary>
        void OnDestroy()
        {
            EventManager.RemoveListener<TestEventA>(HandleTestEventA);
            EventManager.RemoveListener<TestEventB>(HandleTestEventB);
            EventManager.RemoveListener<TestEventC>(HandleTestEventC);
        }

        void HandleTestEventA(TestEventA evt)
        {
            Debug.LogFormat("Called TestEventA with value {0}", evt.TestValue);
        }

        void HandleTestEventB(TestEventB evt)
        {
            Debug.LogFormat("Called TestEventB values {0},{1}", evt.TestValue, evt.StringTestValue);
            // The C event is raised from inside the B handler, so triggering B from the menu also
            // produces the "Boom?" C event.
            EventManager.TriggerEvent(new TestEventC("Boom?"));
        }

        void HandleTestEventC(TestEventC evt)
        {
            Debug.LogFormat("Called TestEventC with {0}", evt.StringTestValue);
        }

        [ContextMenu("Event A")]
        public void TriggerEventA()
        {
            EventManager.TriggerEvent(new TestEventA(5f));
        }

        [ContextMenu("Event B")]
        public void TriggerEventB()
        {
            EventManager.TriggerEvent(new TestEventB(2f, "Hello"));
        }
    }
    public class TestEventA : EventBase
    {
        public float TestValue { get; private set; }

        public TestEventA(float value) => TestValue = value;
    }

    /// <summary>
    /// TestEventB derives from TestEventA, so it carries A's float value plus its own string.
    /// </summary>
    public class TestEventB : TestEventA
    {
        public string StringTestValue { get; private set; }

        public TestEventB(float value, string stringTestValue) : base(value)
        {
            StringTestValue = stringTestValue;
        }
    }

    public class TestEventC : EventBase
    {
        public string StringTestValue { get; private set; }

        public TestEventC(string stringValue) => StringTestValue = stringValue;
    }
}

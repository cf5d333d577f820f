/*
 * Turns trigger enter and exit into inspector-configured UnityEvents that receive the entering
 * object's Transform and GameObject. Execute and EndExecution resolve the target the same way and
 * wrap both event invocations in one callback. That callback runs at once, or through the
 * DelayedAction coroutine when the matching delay is positive. Enter and exit are independent, so
 * exit events can fire before delayed enter events when the exit delay is shorter.
 */
using System;
using Assets.Code.Utils;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Code.Game
{
    /// <summary>
    /// This behavior allows you to set up custom events when something triggers a collider
    /// </summary>
    [AddComponentMenu("TalbeVik/Gameplay/Trigger Collider Events")]
    public class TriggerColliderEventsBhv : TriggerPresentationBhv
    {
        #region Members

        [Header("Delayed Execution")]
        [SerializeField] private float m_DelayedExecutionOnEnter;
        [SerializeField] private float m_DelayedExecutionOnExit;

        [Header("Transform Events")]
        [SerializeField] private TransformEvent m_OnEnterTransform;
        [SerializeField] private TransformEvent m_OnExitTransform;

        [Header("GameObject Events")]
        [SerializeField] private GameObjectEvent m_OnEnterGameObject;
        [SerializeField] private GameObjectEvent m_OnExitGameObject;

        #endregion // Members

        #region Methods

        public override void Execute(Collider other)
        {
            Rigidbody attachedRB = other.attachedRigidbody;
            // When the collider belongs to a Rigidbody, the target is the Rigidbody's transform,
            // so a body made of several child colliders reports its body object rather than
            // whichever child touched the trigger. The target is captured now, even if the events
            // run later.
            Transform enterTarget = attachedRB != null ? attachedRB.transform : other.transform;
            Action enterCallback = () =>
            {
                // TRANSFORMS
                m_OnEnterTransform.Invoke(enterTarget);
                // GAMEOBJECTS
                m_OnEnterGameObject.Invoke(enterTarget.gameObject);
            };

            // Zero or negative delays run synchronously. For example, a delay of 1.5 waits 1.5
            // seconds of scaled time before both enter events fire.
            if (m_DelayedExecutionOnEnter > 0)
            {
                StartCoroutine(DelayedAction(m_DelayedExecutionOnEnter, enterCallback));
            }
            else
            {
                enterCallback();
            }
        }

        public override void EndExecution(Collider other)
        {
            Rigidbody attachedRB = other.attachedRigidbody;
            Transform exitTarget = attachedRB != null ? attachedRB.transform : other.transform;
            Action exitCallback = () =>
            {
                // TRANSFORMS
                m_OnExitTransform.Invoke(exitTarget);
                // GAMEOBJECTS
                m_OnExitGameObject.Invoke(exitTarget.gameObject);
            };

            if (m_DelayedExecutionOnExit > 0)
            {
                StartCoroutine(DelayedAction(m_DelayedExecutionOnExit, exitCallback));
            }
            else
            {
                exitCallback();
            }
        }

        /// <summary>
        /// Runs on this component, so if its GameObject is deactivated before the wait ends, the
        /// coroutine stops and the action never runs.
        /// </summary>
        private IEnumerator DelayedAction(float duration, Action action)
        {
            yield return new WaitForSeconds(duration);
            action();
        }

        #endregion // Methods

        #region Nested Types

        /// <summary>
        /// Custom Transform UnityEvent
        /// </summary>
        [Serializable]
        public class TransformEvent : UnityEvent<Transform>
        {
        }
        /// <summary>
        /// Custom GameObject UnityEvent
        /// </summary>
        [Serializable]
        public class GameObjectEvent : UnityEvent<GameObject>
        {
        }

        #endregion // Nested Types
    }
}

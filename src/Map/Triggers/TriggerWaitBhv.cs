/*
 * Presentation step that blocks for m_timeToWait seconds. Execute starts the timer and Update adds
 * frame time. IsExecutionBlocking stays true until the time runs out or EndExecution cancels the
 * wait.
 */
using Assets.Code.Game;
using UnityEngine;

namespace Assets.Code.Map.Triggers
{
    public class TriggerWaitBhv : TriggerPresentationBhv
    {
        [SerializeField] public float m_timeToWait = 1.0f;
        private bool m_isExecuting = false;
        private float m_elapsedTime = 0.0f;

        public override void Execute(Collider other)
        {
            m_isExecuting = true;
            m_elapsedTime = 0.0f;
        }

        public override void EndExecution(Collider other)
        {
            m_isExecuting = false;
            m_elapsedTime = 0.0f;
        }

        public void Update()
        {
            if (m_isExecuting)
            {
                m_elapsedTime += Time.deltaTime;
                // The comparison is strict. For example, with a 1.0 wait and 0.5-second frames,
                // elapsed reaches 1.0 after two frames, and the block ends on the third frame.
                if (m_elapsedTime > m_timeToWait)
                {
                    m_isExecuting = false;
                }
            }
        }

        public override bool IsExecutionBlocking()
        {
            return m_isExecuting;
        }
    }
}

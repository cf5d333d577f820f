// Stand-in for UnityEngine (CoreModule): operations that complete on a later frame (progress, allowSceneActivation, completed).
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> m_completed;
        internal Action m_finish;          // work done when the operation completes (scene loads)
        internal int m_readyFrame;
        internal bool m_holdsActivation;    // scene loads wait for allowSceneActivation at 0.9
        internal SceneManagement.SceneData m_scene;  // the scene a load brings in
        bool m_isDone;
        float m_progress;

        // Already-complete operation (what the engine returns for work that has nothing left to do).
        public AsyncOperation() { m_isDone = true; m_progress = 1f; }
        internal AsyncOperation(Action finish, bool holdsActivation)
        {
            m_finish = finish; m_holdsActivation = holdsActivation;
            m_readyFrame = Time.frameCount + 1;
            Loop.s_operations.Add(this);
        }

        public bool isDone => m_isDone;
        public float progress => m_progress;
        public bool allowSceneActivation { get; set; } = true;

        internal void Complete()
        {
            if (m_isDone) return;
            Loop.s_operations.Remove(this);
            try { m_finish?.Invoke(); }
            catch (Exception ex) { Debug.LogException(ex); }
            m_isDone = true;
            m_progress = 1f;
            var c = m_completed; m_completed = null;
            if (c != null)
                foreach (Action<AsyncOperation> h in c.GetInvocationList())
                    try { h(this); } catch (Exception ex) { Debug.LogException(ex); }
        }

        internal static void Tick()
        {
            foreach (var op in Loop.s_operations.ToArray())
            {
                if (op.m_isDone || Time.frameCount < op.m_readyFrame) continue;
                if (op.m_holdsActivation && !op.allowSceneActivation) { op.m_progress = 0.9f; continue; }
                op.Complete();
            }
        }
    }

}

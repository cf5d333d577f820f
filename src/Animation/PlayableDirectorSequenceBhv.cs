using System;
using System.Collections.Generic;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.Playables;

namespace Assets.Code.Animation
{
    /// <summary>
    /// Plays timelines on its director one after another: each step waits until the director has
    /// finished what it plays, then plays its asset or calls its action. Steps run from Update, so
    /// nothing starts in the frame they are queued.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(PlayableDirector))]
    public class PlayableDirectorSequenceBhv : MonoBehaviour
    {
        private struct Step
        {
            public PlayableAsset m_PlayableAsset;
            public Action m_Action;
            public bool m_IsPlay;
        }

        private readonly Queue<Step> m_Steps = new Queue<Step>();
        private PlayableDirector m_PlayableDirector;

        #region Unity Methods

        private void Update()
        {
            if (m_PlayableDirector == null)
            {
                m_PlayableDirector = GetComponent<PlayableDirector>();
            }

            while (m_Steps.Count > 0 && !m_PlayableDirector.IsPlaying())
            {
                Step step = m_Steps.Dequeue();
                if (step.m_IsPlay)
                {
                    // A missing asset is skipped together with its start callback.
                    if (step.m_PlayableAsset == null)
                    {
                        continue;
                    }
                    m_PlayableDirector.Play(step.m_PlayableAsset);
                }
                step.m_Action?.Invoke();
            }
        }

        #endregion

        #region Methods

        public PlayableDirectorSequenceBhv ThenPlay(PlayableAsset playableAsset, Action onStarted)
        {
            m_Steps.Enqueue(new Step { m_PlayableAsset = playableAsset, m_Action = onStarted, m_IsPlay = true });
            return this;
        }

        public PlayableDirectorSequenceBhv ThenCall(Action action)
        {
            m_Steps.Enqueue(new Step { m_Action = action });
            return this;
        }

        public void Clear()
        {
            m_Steps.Clear();
        }

        #endregion
    }
}

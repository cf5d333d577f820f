/*
 * Plays a PlayableDirector's timeline backwards by switching it to manual time and subtracting
 * frame time each Update. Playback stops when time reaches zero or the director's asset changes,
 * and the component then removes itself. OnDisable restores the director's update mode, rewinds it
 * to 0 and stops it. Remove instead hands the director back to normal forward play from the
 * current point.
 */
using Assets.Code.Actor;
using UnityEngine;
using UnityEngine.Playables;

namespace Assets.Code.Animation
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(PlayableDirector))]
    public class PlayReverseTimelineBhv : MonoBehaviour
    {
        private DirectorUpdateMode m_OriginalDirectorUpdateMode;
        private PlayableAsset m_OriginalPlayableAsset;
        private PlayableDirector m_PlayableDirector;

        #region Unity Methods

        private void OnEnable()
        {
            m_PlayableDirector = GetComponent<PlayableDirector>();
            // Saved so OnDisable can restore the mode and Update can detect that another asset was
            // swapped in.
            m_OriginalDirectorUpdateMode = m_PlayableDirector.timeUpdateMode;
            m_OriginalPlayableAsset = m_PlayableDirector.playableAsset;
            // In manual mode the director never advances time on its own, so only Update moves it.
            m_PlayableDirector.timeUpdateMode = DirectorUpdateMode.Manual;
        }

        private void OnDisable()
        {
            if (m_PlayableDirector == null)
            {
                return;
            }
            // Evaluating at 0 before stopping shows the timeline's start pose.
            m_PlayableDirector.time = 0;
            m_PlayableDirector.DeferredEvaluate();
            m_PlayableDirector.timeUpdateMode = m_OriginalDirectorUpdateMode;
            m_PlayableDirector.Stop();
        }

        private void Update()
        {
            if (m_PlayableDirector == null ||
                m_PlayableDirector.playableAsset != m_OriginalPlayableAsset ||
                m_PlayableDirector.time <= 0.0f)
            {
                Stop();
                return;
            }

            // For example, time 0.01 minus a delta of 0.016 gives -0.006; that value is evaluated
            // once, and the next Update stops.
            m_PlayableDirector.time -= Time.deltaTime;
            m_PlayableDirector.DeferredEvaluate();
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Play Director.
        /// </summary>
        public void Remove()
        {
            var currentTime = m_PlayableDirector.time;
            // Play starts from initialTime, so playback resumes where the reverse run left off.
            m_PlayableDirector.initialTime = currentTime;
            // Stopping first: OnDisable stops the director (back at initialTime), which would
            // cancel a Play issued before it.
            Stop();
            m_PlayableDirector.Play();
        }

        /// <summary>
        ///     Stop Director!
        /// </summary>
        public void Stop()
        {
            // Setting enabled to false runs OnDisable immediately, while Destroy removes the
            // component only at the end of the frame.
            enabled = false;
            Destroy(this);
        }
        #endregion
    }
}

/*
 * Coroutine yield instruction that keeps a coroutine suspended while a given PlayableDirector is
 * playing, as reported by PlayableDirectorUtil.IsPlaying.
 */
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Animation
{
    public class
    WaitForPlayableDirector : 
        CustomYieldInstruction
    {
        UnityEngine.Playables.PlayableDirector
        m_PlayableDirector;

        public
        WaitForPlayableDirector
        (
            UnityEngine.Playables.PlayableDirector playableDirector
        )
        {
            m_PlayableDirector = playableDirector;
        }

        /// <summary>
        /// Unity queries this every frame. A director that is not playing ends the wait at the
        /// first check.
        /// </summary>
        public override bool
        keepWaiting
        {
            get
            {               
                return 
                    PlayableDirectorUtil.IsPlaying
                    (
                        m_PlayableDirector
                    );                
            }
        }
    }
}

using System;
using UnityEngine;
using UnityEngine.Playables;

namespace Assets.Code.Map.Triggers
{
    /// <summary>
    /// Plays a playable director.
    /// </summary>
    [Serializable]
    public class TriggerPlayableDirectorBhv : TriggerBhv
    {
        // - FIELDS - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        // variables
        [SerializeField] private PlayableDirector m_PlayableDirector;
        

        // - FUNCTIONS- - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        /// <summary>
        /// Execute Trigger logic
        /// </summary>
        public override void Execute()
        {
            // Plays from the director's current state on every Execute; nothing here rewinds it or
            // checks whether it is already playing.
            m_PlayableDirector.Play();
        }

        /// <summary>
        /// End trigger logic.
        /// </summary>
        public override void OnLeave()
        {
        }
    }
}

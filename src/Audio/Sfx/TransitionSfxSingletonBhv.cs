/*
 * Singleton that plays a game-mode transition sound. It uses a matching per-mode override
 * definition if one exists, and otherwise a default event. Whether the enter or the exit event is
 * chosen depends on whether GameModeMgr is entering or exiting.
 */
using System;
using Assets.Code.Game;
using Assets.Code.Utils;
using FMODUnity;
using UnityEngine;

namespace Assets.Code.Audio.Sfx
{
    public class TransitionSfxSingletonBhv : SingletonMonoBehaviour<TransitionSfxSingletonBhv>
    {
        [SerializeField]
        private EventReference m_defaultEnterAudioEventRef;
        [SerializeField]
        private EventReference m_defaultExitAudioEventRef;
        [SerializeField, Tooltip("Game modes with their own enter/exit transition audio events.")]
        private TransitionDef[] m_overrideTransitionDefs;

        public TransitionDef FindTransitionDef(GameModeType gameModeType)
        {
            // Returns null when no override matches, which makes the caller fall back to the
            // defaults. If several overrides share a mode, the first one wins.
            return Array.Find(m_overrideTransitionDefs,
                (def) => def.m_gameModeType.GetSelection() == gameModeType);
        }

        public void Play(EventReference eventRef)
        {
            // An unset reference is skipped. So an override with an empty enter or exit field
            // gives silence rather than the default sound.
            if (!eventRef.IsNull)
            {
                AudioMgr.Instance.Play(eventRef);
            }
        }

        public void PlayGameModeChange(GameModeType gameModeType)
        {
            TransitionDef def = FindTransitionDef(gameModeType);
            // If GameModeMgr is neither entering nor exiting, this stays an empty reference, and
            // Play does nothing.
            EventReference audioEventRef = new EventReference();

            if (GameModeMgr.Instance.IsEnteringState())
            {
                audioEventRef = def != null ? def.m_enterAudioEventRef : m_defaultEnterAudioEventRef;
            }
            else if (GameModeMgr.Instance.IsExitingState())
            {
                audioEventRef = def != null ? def.m_exitAudioEventRef : m_defaultExitAudioEventRef;
            }

            Play(audioEventRef);
        }

        [Serializable]
        public class TransitionDef
        {
            [SerializeField]
            public EventReference m_enterAudioEventRef;
            [SerializeField]
            public EventReference m_exitAudioEventRef;
            [SerializeField]
            public SelectionGameModeType m_gameModeType = new SelectionGameModeType(GameModeType.UNDETERMINED);
        }
    }
}

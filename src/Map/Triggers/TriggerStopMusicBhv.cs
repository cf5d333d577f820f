/*
 * Stops the music manager's music after the base presentation logic runs, with fade-out allowed or
 * not according to m_allowFadeout.
 */
using Assets.Code.Audio.Music;
using Assets.Code.Game;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Map.Triggers
{
    public class TriggerStopMusicBhv : TriggerPresentationBhv
    {
        [SerializeField]
        private bool m_allowFadeout;

        public override void Execute(Collider collider)
        {
            base.Execute(collider);

            // Nothing is stopped when no music manager instance exists.
            if (SingletonMonoBehaviour<MusicMgrBhv>.HasInstance(false))
            {
                SingletonMonoBehaviour<MusicMgrBhv>.Instance.Stop(false, m_allowFadeout);
            }
        }
    }
}

/*
 * Scene singleton exposing the serialized length of one beat in seconds, which WaitForBeat
 * multiplies by its beat count.
 */
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
    public class BeatMgr : SingletonMonoBehaviour<BeatMgr>
    {
        [Tooltip("How many seconds is a beat?")]
        [SerializeField]
        private float m_BeatInterval; //How many seconds is a beat

        public float BeatInterval => m_BeatInterval;
    }

}

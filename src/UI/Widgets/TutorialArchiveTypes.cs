/*
 * Data types for the tutorial archive: a serializable pairing of a tutorial event id with a video
 * clip, and push parameters that name which tutorial to show when the archive opens.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Code.UI.Screens;
using Assets.Code.Locale;
using System;
using Assets.Code.Events;
using Assets.Code.UI.Events;
using Assets.Code.Game;
using Assets.Code.UI.Managers;
using Assets.Code.Tutorial;
using Assets.Code.Utils;
using Assets.Code.AltarOfHope;
using Assets.Code.Inputs;
using UnityEngine.Playables;

namespace Assets.Code.UI.Widgets
{
    [Serializable]
    public class TutorialVideoClipData
    {
        [SerializeField] public int m_EventID;
        [SerializeField] public UnityEngine.Video.VideoClip m_VideoClip;
    }

    public class TutorialArchivePushParams : UiScreenPushParams
    {
        public TutorialType m_type;
        /// <summary>
        /// Null, the default, opens the archive without viewing any tutorial.
        /// </summary>
        public TutorialArchivePushParams(TutorialType type=null)
        {
            m_type = type;
        }
    }
}

/*
 * Base component for run log entries; it only supplies a virtual OnRecycle hook that subclasses
 * override to reset their state when an entry is reused.
 */
using Assets.Code.UI.Elements;
using UnityEngine.UI;
using UnityEngine.Playables;
using UnityEngine;
using Assets.Code.Quirk;
using Assets.Code.UI.Tooltips;
using Assets.Code.Locale;
using TMPro;
using UnityEngine.EventSystems;
using Assets.Code.Actor;
using Assets.Code.Run.RunLogEntry;
using Assets.Code.Source;
using Assets.Code.Data;
using Assets.Code.Utils;
using Assets.Code.Run;
using Assets.Code.Campaign;
using Assets.Code.UI.Widgets;
using Assets.Code.UI.Managers;
using Assets.Code.Library;
using Assets.Code.Audio;
using FMODUnity;

namespace Assets.Code.UI.RunLog {
    public class LogEntryBhv : UiBaseBhv {

        /// <summary>
        /// Does nothing here; QuirkLogEntryBhv calls it before its own reset.
        /// </summary>
        public virtual void OnRecycle() {
        }

    }

}

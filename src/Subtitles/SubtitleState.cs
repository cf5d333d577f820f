/*
 * Tracks which subtitle segment is showing: a base key plus a segment counter form the
 * localization key. Start, NextSegment and Clear each announce the change through
 * EventSubtitleStateChanged. Start has to come first; NextSegment without it produces a null key
 * and a warning.
 */
using Assets.Code.Locale;
using Assets.Code.Subtitles.Events;
using Assets.Code.Utils;

namespace Assets.Code.Subtitles
{
    public class SubtitleState
    {
        private string m_locKeyBase;

        private int m_segmentIndex;

        private string LocKey
        {
            get
            {
                if (string.IsNullOrEmpty(m_locKeyBase))
                {
                    RedExternal.RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, "Missing loc key base for subtitles loc key.");
                    return null;
                }

                // Example: base "intro" at segment 2 gives "intro_2".
                string locKey = string.Format("{0}_{1}", m_locKeyBase, m_segmentIndex);
                ValidateLocKey(locKey);
                return locKey;
            }
        }

        public SubtitleState()
        {
            m_locKeyBase = null;
            m_segmentIndex = 0;
        }

        public void Start(string locKeyBase)
        {
            m_locKeyBase = locKeyBase;
            m_segmentIndex = 0;

            EventSubtitleStateChanged.Trigger(true, LocKey);
        }

        /// <summary>
        /// Announces the new key as active again; nothing here limits the counter to the number of
        /// segments.
        /// </summary>
        public void NextSegment()
        {
            ++m_segmentIndex;

            EventSubtitleStateChanged.Trigger(true, LocKey);
        }

        public void Clear()
        {
            var prevLocKeyBase = m_locKeyBase;
            m_locKeyBase = null;
            m_segmentIndex = 0;

            // Fires the inactive event only when something had been started, so repeated Clear
            // calls stay silent.
            if (prevLocKeyBase != null)
            {
                EventSubtitleStateChanged.Trigger(false, null);
            }
        }

        private static void ValidateLocKey(string locKey)
        {
            var locCount = Singleton<Localization>.Instance.GetLocKeyValueCount(locKey);
            if (locCount > 1)
            {
                UnityEngine.Debug.LogError("Localized text for subtitle \"" + locKey + "\" is not unique, there should only ever be one loc key per subtitle segment.");
            }
        }
    }
}

/*
 * Helpers that drive the subtitle canvas. One writes localized text and starts the fade-in or
 * fade-out timeline when the requested state differs from the one last started; the other decides
 * canvas visibility around pausing.
 */
using Assets.Code.Audio.Narration;
using Assets.Code.Data;
using Assets.Code.Locale;
using Assets.Code.Options;
using Assets.Code.Profile;
using Assets.Code.UI;
using Assets.Code.UI.Options;
using Assets.Code.Utils;
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Subtitles
{
    public static class SubtitlesUtils
    {
        public const string DATA_CONTEXT_KEY_SUBTITLES_TEXT = "subtitles_text";

        public static void TryUpdateDisplay(
            bool isBecomingActive,
            string locKey,
            PlayableDirector playableDirector,
            TimelineAsset startTimelineAsset,
            TimelineAsset stopTimelineAsset,
            Canvas subtitlesCanvas,
            DataContextBhv dataContextBhv,
            Action<PlayableDirector> onStopFinished)
        {
            // Text is written whenever a key is given, even when no timeline change follows, so a
            // new segment updates the shown line without fading again.
            if (!string.IsNullOrEmpty(locKey))
            {
                var locString = Singleton<Localization>.Instance.GetString(locKey, true);
                dataContextBhv.SetStringValue(DATA_CONTEXT_KEY_SUBTITLES_TEXT, locString);
            }

            // If desired state == current state, no need to continue
            bool stateUpdateNeeded = isBecomingActive && playableDirector.playableAsset != startTimelineAsset || !isBecomingActive && playableDirector.playableAsset != stopTimelineAsset;
            // The director's assigned asset records the state: activating is needed unless the
            // start timeline is assigned, and deactivating unless the stop timeline is. Because &&
            // binds tighter than ||, each half pairs a direction with its own check.
            if (stateUpdateNeeded)
            {
                if (isBecomingActive)
                {
                    // Check if subs are disabled
                    if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DISABLE_SUBTITLES) || !OptionsGame.Instance.ProfileOptions.GetBoolValue(OptionsValue.SUBTITLES_ENABLED)
                        || (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.OVERRIDE_OPTIONS)
                        && !TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.OPTIONS_SUBTITLES_ENABLED)))
                    {
                        // Any of three switches blocks showing: the editor disable pref, the
                        // profile option being off, or an options override with subtitles off. The
                        // text was still written above and the start timeline is not assigned, so
                        // a later activation checks again.
                        return;
                    }

                    subtitlesCanvas.enabled = true;
                    playableDirector.playableAsset = startTimelineAsset;
                }
                else
                {
                    playableDirector.playableAsset = stopTimelineAsset;
                    playableDirector.stopped += onStopFinished;
                }

                // Both directions replay the chosen timeline from its start.
                PlayableDirectorUtil.ResetPlayableDirectorToBeginning(playableDirector, null);
                playableDirector.Play();
            }
        }

        public static void SetCanvasVisibilityForPauseMenu(Canvas canvas, bool paused)
        {
            // Pausing always hides the canvas; unpausing shows it only when the same three
            // switches allow subtitles and narration is playing.
            if (paused)
            {
                canvas.enabled = false;
            }
            else
            {
                ProfileBhv.Instance.GetCurrentProfile();

                // Check if subs are disabled
                canvas.enabled = !TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DISABLE_SUBTITLES) 
                    && OptionsGame.Instance.ProfileOptions.GetBoolValue(OptionsValue.SUBTITLES_ENABLED) 
                    && (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.OVERRIDE_OPTIONS) || TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.OPTIONS_SUBTITLES_ENABLED))
                    && NarrationMgr.Instance.IsPlaying;
            }
        }
    }
}

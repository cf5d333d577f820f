/*
 * Sets up the RedDebug logger once, choosing a file log source on Windows and a null source
 * elsewhere, and applies per-tag filtering from text-based editor prefs. The singleton's
 * Initialize runs at system start on the main thread: it calls the static setup, hooks
 * Application.quitting for shutdown and listens for game over. Update reapplies tag filtering when
 * the filter prefs are flagged dirty. A game over outside combat starts a new log at once. During
 * combat it sets a flag that OnGameModeExitComplete consumes when combat exits. OnShutdown removes
 * the hooks and clears the static flag, so setup can run again.
 */
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using LoadingSequencer.Src;
using RedExternal;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Utils.Behaviors
{
    public class RedDebugBhv : SingletonMonoBehaviour<RedDebugBhv>, IGameModeExitComplete, IGameModeExitCompletePriorityOverride
    {
        /// <summary>
        /// Static so the guard holds across instances; it is cleared in OnShutdown.
        /// </summary>
        private static bool s_isInitialized = false;
        /// <summary>
        /// Set by a game over during COMBAT and cleared when the COMBAT exit completes, which
        /// defers the new log until then.
        /// </summary>
        private bool m_endLogOnCombatModeExit;

        /// <summary>
        /// Public and static so it can run before the singleton exists; repeat calls return early
        /// while s_isInitialized is set.
        /// </summary>
        public static void DoRedDebugInitialization()
        {
            if (s_isInitialized)
            {
                return;
            }

            s_isInitialized = true;

            // Passed as an empty list, so only the editor pref member names supply tags here.
            var filterTags = new List<string>();

            // Stays null when there is no pref group dictionary or the group entry is null, and in
            // that case is passed to Initialize as null.
            List<string> filterTagsFromEditorPrefs = null;
            var editorPrefGroupDictionary = TextBasedEditorPrefsBaseType.GetTextBasedEditorPrefsGroupDictionary();
            if (editorPrefGroupDictionary != null)
            {
                var filterTagsEditorPrefGroup = editorPrefGroupDictionary[TextBasedEditorPrefsBaseType.LOG_FILTER_TAGS_GROUP];
                if (filterTagsEditorPrefGroup != null)
                {
                    filterTagsFromEditorPrefs = filterTagsEditorPrefGroup.GetListOfMemberNames();
                }
            }

            IExternalLogSource source;
            var appPlatform = Application.platform;

            // Only the Windows editor and the Windows player get a file source; every other
            // platform gets the null source.
            if (appPlatform != RuntimePlatform.WindowsEditor
                && appPlatform != RuntimePlatform.WindowsPlayer)
            {
                source = new NullExternalLogSource();
            }
            else
            {
                source = new FileExternalLogSource();
            }

            RedDebug.Initialize(source, false, filterTagsFromEditorPrefs, filterTags);

            // Runs right after Initialize so each tag's stored on/off value is applied, not just
            // its name.
            UpdateTagFiltering();
        }

        /// <summary>
        /// Walks the members of the log filter tags group and sets each tag's filtered state from
        /// its value; members of other types give null from the as-cast and are skipped.
        /// </summary>
        private static void UpdateTagFiltering()
        {
            var editorPrefGroupDictionary = TextBasedEditorPrefsBaseType.GetTextBasedEditorPrefsGroupDictionary();
            if (editorPrefGroupDictionary != null)
            {
                var filterTagsEditorPrefGroup = editorPrefGroupDictionary[TextBasedEditorPrefsBaseType.LOG_FILTER_TAGS_GROUP];
                if (filterTagsEditorPrefGroup != null)
                {
                    var memberPrefs = filterTagsEditorPrefGroup.GetMembers();
                    foreach (var memberPref in memberPrefs)
                    {
                        TextBasedEditorPrefsLogFilterTagType logFilterType = memberPref
                            as TextBasedEditorPrefsLogFilterTagType;

                        if (logFilterType != null)
                        {
                            RedDebug.SetTagFiltered(logFilterType.GetName(), logFilterType.GetValue());
                        }
                    }
                }
            }
        }

        [SystemStart]
        [RunInMainThread]
        protected override void Initialize()
        {
            // Base setup runs first; the static guard makes the logger setup do nothing if it
            // already ran.
            base.Initialize();
            DoRedDebugInitialization();

            // Ensure the logger shuts down as cleanly as possible after all game objects destroyed
            Application.quitting += OnShutdown;

            // If a game over event happens, and we're in combat mode (i.e. we're in a level with a game
            // over mode), then start a new log at the completion of COMBAT mode (ie during the post
            // game over menu).
            // Otherwise, start a new log immediately.
            EventManager.AddListener<EventGameOver>(Handle_EventGameOver);
        }

        private void Update()
        {
            // Polls the shared dirty flag each frame, so pref edits take effect on the next frame;
            // clearing the flag afterwards stops the filtering from being reapplied every frame.
            if (TextBasedEditorPrefsLogFilterTagType.IsDirty())
            {
                UpdateTagFiltering();
                TextBasedEditorPrefsLogFilterTagType.ClearDirtyFlag();
            }
        }

        private void Handle_EventGameOver(EventGameOver obj)
        {
            // Uses the mode current at the moment of the event; in COMBAT the new log waits for
            // OnGameModeExitComplete.
            if (GameModeMgr.CurrentMode == GameModeType.COMBAT)
            {
                m_endLogOnCombatModeExit = true;
            }
            else
            {
                RedDebug.StartNewLog();
            }
        }

        /// <summary>
        /// Requests the LATEST priority among exit-complete receivers.
        /// </summary>
        public GameModeReceiverPriority GetGameModeExitCompletePriority()
        {
            return GameModeReceiverPriority.LATEST;
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            // Both conditions must hold, so exits from other modes leave the flag pending.
            // Clearing the flag before starting the log means one game over yields one new log.
            if (m_endLogOnCombatModeExit && exitingGameMode == GameModeType.COMBAT)
            {
                m_endLogOnCombatModeExit = false;
                RedDebug.StartNewLog();
            }
        }

        /// <summary>
        /// Stops listening first, then shuts the logger down, unhooks quitting and clears the
        /// static flag so DoRedDebugInitialization can run again.
        /// </summary>
        private void OnShutdown()
        {
            EventManager.RemoveListener<EventGameOver>(Handle_EventGameOver);
            RedDebug.Shutdown();
            Application.quitting -= OnShutdown;
            s_isInitialized = false;
        }
    }
}

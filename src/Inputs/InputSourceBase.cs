/*
 * Abstract input source that concrete sources implement, covering axis and pointer reads, binding
 * info, and action generation and map toggling. The base class keeps the per-action callback lists
 * that subclasses read to dispatch, as recorded playback does in Update. AddListener and
 * RemoveListener edit those lists and return true only when an action name enters or leaves the
 * map. The virtual GetInputAction, Update and GetFirstButton return null or do nothing unless
 * overridden.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;
using Assets.Code.Utils;
using RedExternal;

namespace Assets.Code.Inputs
{
    public abstract class InputSourceBase
    {
        /// <summary>
        /// Keyed by action name, each list holds distinct callbacks. An entry exists only while its
        /// list is non-empty, because AddListener always adds to a new list and RemoveListener
        /// drops emptied lists.
        /// </summary>
        protected Dictionary<string, List<InputActionDelegate>> m_actionCallbackMap = new Dictionary<string, List<InputActionDelegate>>();
        public abstract bool InTextEntryMode { get; }
        public abstract float GetAxis(string id);
        public abstract InputPointerValues GetPointerValues();
        public abstract string GetBindingsJson();
        public abstract IReadOnlyList<InputActionDisplayInfo> GetActiveBindingsList();
        public abstract void GenerateInputAction(string actionName, string primaryBinding, string modifierBinding, string mapName, string device);
        public abstract void SetInputActionMapEnabled(string mapName, bool enabled);

        /// <returns>Whether the recording information changed.</returns>
        public bool AddListener(string action, InputActionDelegate callback)
        {
            // Only creating a new action key counts as a change; adding a second callback to an
            // existing action returns false.
            bool recordingInfoChanged = false;
            List<InputActionDelegate> actionCallbacks;
            if (!m_actionCallbackMap.TryGetValue(action, out actionCallbacks))
            {
                actionCallbacks = new List<InputActionDelegate>(5);
                m_actionCallbackMap.Add(action, actionCallbacks);
                recordingInfoChanged = true;
            }

            // A callback already registered for this action is not added again, so dispatch calls
            // it once per entry.
            if (actionCallbacks.IndexOf(callback) == -1)
            {
                actionCallbacks.Add(callback);
            }

            return recordingInfoChanged;
        }

        /// <returns>Whether the recording information changed.</returns>
        public bool RemoveListener(string action, InputActionDelegate callback)
        {
            bool recordingInfoChanged = false;
            List<InputActionDelegate> callbackList;
            if (m_actionCallbackMap.TryGetValue(action, out callbackList))
            {
                // IndexOf uses delegate equality, so a new delegate for the same method and target
                // still matches the registered one.
                int index = callbackList.IndexOf(callback);
                if (index != -1)
                {
                    callbackList.RemoveAt(index);
                }
                else
                {
                    // Unmatched removals only log, and only when this editor preference is on.
                    if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.INPUT_SHOW_REGISTRATION_WARNINGS))
                    {
                        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.INPUT_TAG, "Couldn't find button callback to unsubscribe for action \"" + action + "\".");
                    }
                }

                // Because AddListener never leaves a list empty, an empty list here can only
                // follow a removal.
                if (callbackList.Count == 0)
                {
                    m_actionCallbackMap.Remove(action);
                    recordingInfoChanged = true;
                }
            }
            else
            {
                if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.INPUT_SHOW_REGISTRATION_WARNINGS))
                {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.INPUT_TAG, "No button callbacks to unsubscribe for action \"" + action + "\".");
                }
            }

            return recordingInfoChanged;
        }

        public virtual InputAction GetInputAction(string id)
        {
            return null;
        }
        
        public virtual void Update()
        {

        }
        
        public virtual string GetFirstButton(string action, string activeDeviceName)
        {
            return null;
        }
    }
}

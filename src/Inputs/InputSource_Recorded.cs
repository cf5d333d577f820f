/*
 * Replays recorded input. Update walks the action entries in list order and invokes the registered
 * callbacks for each entry once Time.time passes its timestamp. It then advances every axis
 * container and the pointer container, and passes the newly due pointer samples to the replay
 * input module to become UI pointer events. GetAxis and GetPointerValues read the latest consumed
 * sample. The same object also stores recordings: RecordedInputsAreFull caps the total count,
 * ClearRecordedInputs empties the stored lists, and ReplaceInputs swaps in another source's data
 * and restarts action playback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Inputs
{
    [System.Serializable]
    public class InputSource_Recorded : InputSourceBase
    {
        /// <summary>
        /// Entries must be in ascending time order, because Update stops at the first entry not yet
        /// due and anything listed after it waits.
        /// </summary>
        public List<ActionInputEntry> actionEntries = new List<ActionInputEntry>();
        public PointerEntryContainer pointerEntries = new PointerEntryContainer();
        public Dictionary<string, AxisEntryContainer> axisEntries = new Dictionary<string, AxisEntryContainer>();

        private const int MAX_INPUT_ENTRY_COUNT = 1000;

        /// <summary>
        /// Index of the next action entry to replay; only ReplaceInputs resets it.
        /// </summary>
        private int m_currentButtonIndex = 0;
        private ReplayInputModule m_replayInputModule = null;

        public override bool InTextEntryMode { get { return false; } }

        public override float GetAxis(string id)
        {
            // An axis id with no recorded container reads 0.
            if (axisEntries.ContainsKey(id))
            {
                return axisEntries[id].value;
            }
            else
            {
                return 0;
            }
        }

        public override InputPointerValues GetPointerValues()
        {
            // Before any pointer entry is due, the container returns a default sample, so the
            // position is (0,0) and every button is up.
            SerializablePointerInput input = pointerEntries.value;
            Vector2 position = new Vector2(input.x, input.y);
            SerializablePointerInput.SerializableButtonValues left = input.leftButton;
            SerializablePointerInput.SerializableButtonValues right = input.rightButton;
            SerializablePointerInput.SerializableButtonValues middle = input.middleButton;
            InputPointerValues.ButtonValues leftButton = new InputPointerValues.ButtonValues(left.wasPressed, left.wasReleased, left.isDown);
            InputPointerValues.ButtonValues rightButton = new InputPointerValues.ButtonValues(right.wasPressed, right.wasReleased, right.isDown);
            InputPointerValues.ButtonValues middleButton = new InputPointerValues.ButtonValues(middle.wasPressed, middle.wasReleased, middle.isDown);
            return new InputPointerValues(position, leftButton, rightButton, middleButton);
        }

        public override string GetBindingsJson()
        {
            return null;
        }

        public override IReadOnlyList<InputActionDisplayInfo> GetActiveBindingsList()
        {
            return null;
        }

        public override void GenerateInputAction(string actionName, string primaryBinding, string modifierBinding, string mapName, string device)
        {
            // no-op
        }

        public override void SetInputActionMapEnabled(string mapName, bool enabled)
        {
            // no-op
        }

        public override void Update()
        {
            // Strictly greater, unlike the containers' >=, so an entry stamped at exactly the
            // current time fires on a later frame. Example: entries at 1.0 and 1.5 with Time.time
            // at 2.0 both fire in order, and the index ends at 2.
            while (actionEntries.Count > m_currentButtonIndex && Time.time > actionEntries[m_currentButtonIndex].Time)
            {
                string actionName = actionEntries[m_currentButtonIndex].ActionName;
                // An entry whose action has no listener is still consumed, so playback never
                // stalls on it.
                if (m_actionCallbackMap.ContainsKey(actionName))
                {
                    // Iterate a snapshot so a callback may add or remove listeners on this same action
                    // while it runs.
                    foreach (InputActionDelegate action in new List<InputActionDelegate>(m_actionCallbackMap[actionName]))
                    {
                        action.Invoke(actionName, actionEntries[m_currentButtonIndex].Value);
                    }
                }
                m_currentButtonIndex++;
            }

            foreach (AxisEntryContainer axisEntry in axisEntries.Values)
            {
                axisEntry.Update();
            }

            // This holds every pointer sample that became due this frame, possibly none or
            // several; all of them are forwarded, not only the latest.
            List<SerializablePointerInput> pointerEventList = pointerEntries.Update();
            GenerateUiPointerEvents(pointerEventList);
        }

        public void SetReplayInputModule(ReplayInputModule replayModule)
        {
            m_replayInputModule = replayModule;
        }

        public void SetReplayScreenDimensions(int screenWidth, int screenHeight)
        {
            // Without a replay module set, this call and the pointer-event forwarding do nothing.
            m_replayInputModule?.SetReplayScreenDimensions(screenWidth, screenHeight);
        }

        public bool InputsAreExhausted()
        {
            // Axis containers are not checked, so remaining axis samples do not delay exhaustion.
            return m_currentButtonIndex >= actionEntries.Count && pointerEntries.IsExhausted();
        }

        public bool RecordedInputsAreFull()
        {
            // Counts axis containers, one per axis id, not the samples inside them. Example: 600
            // actions, 3 axes and 397 pointer samples make 1000, which counts as full.
            return actionEntries.Count + axisEntries.Count + pointerEntries.entries.Count >= MAX_INPUT_ENTRY_COUNT;
        }

        public void ClearRecordedInputs()
        {
            actionEntries.Clear();
            axisEntries.Clear();
            pointerEntries.entries.Clear();
        }

        public void ReplaceInputs(InputSource_Recorded newSource)
        {
            // The fields now refer to the other source's lists and containers, which both sources
            // share afterwards. Only the action index restarts; each container keeps its own read
            // position.
            this.actionEntries = newSource.actionEntries;
            this.axisEntries = newSource.axisEntries;
            this.pointerEntries = newSource.pointerEntries;
            this.m_currentButtonIndex = 0;
        }

        private void GenerateUiPointerEvents(List<SerializablePointerInput> pointerEventList)
        {
            m_replayInputModule?.CreatePointerEvents(pointerEventList);
        }
    }
}

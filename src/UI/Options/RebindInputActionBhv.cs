/*
 * Shows one row of an input-rebinding options screen and lets the player rebind, clear or reset
 * that row's bindings. Init looks up the action through InputSystemBhv, then the row shows the
 * localized action name and two binding labels through a DataContextBhv. Each row has two display
 * slots, 0 and 1, which are mapped to real binding indices; for "Move" and "Steering" the subtype
 * picks which composite part indices are used. Init must run before any other method because all
 * of them read m_inputAction. A rebind sets the parent widget's binding flag, which keeps other
 * rows from starting their own until this one completes or is cancelled.
 */
using Assets.Code.Data;
using Assets.Code.Inputs;
using Assets.Code.Locale;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;

using Assets.Code.Audio;
using UnityEngine;

using UnityEngine.InputSystem;

namespace Assets.Code.UI.Options
{
    public class RebindInputActionBhv : MonoBehaviour
    {
        /// <summary>
        /// The subtype is appended to the name localization key and also selects the composite
        /// parts; with the default empty string, non-composite actions use binding indices 0 and 1.
        /// </summary>
        public void Init(InputActionDisplayInfo displayInfo, string subType = "")
        {
            this.m_inputAction = SingletonMonoBehaviour<InputSystemBhv>.Instance.GetInputAction(displayInfo.ActionId);
            this.m_subType = subType;
            this.m_displayInfo = displayInfo;
            this.RefreshLabels();
        }

        public void RefreshLabels()
        {
            this.m_dataContextBhv.SetStringValue("key_label", Singleton<Localization>.Instance.GetString(this.m_displayInfo.NameLocKey + this.m_subType, true));
            // Display slots map to binding indices as follows. Move with "forward" shows 1 and 5,
            // and any other Move subtype shows 2 and 4. Steering with "left" shows 1 and 4, and
            // any other Steering subtype shows 2 and 5. Indices 0 and 3 are never shown for these
            // two actions.
            int firstBindingIndex = 0;
            int secondBindingIndex = 1;
            if (this.m_inputAction.name == "Move")
            {
                if (this.m_subType == "forward")
                {
                    firstBindingIndex = 1;
                    secondBindingIndex = 5;
                }
                else
                {
                    firstBindingIndex = 2;
                    secondBindingIndex = 4;
                }
            }
            else if (this.m_inputAction.name == "Steering")
            {
                if (this.m_subType == "left")
                {
                    firstBindingIndex = 1;
                    secondBindingIndex = 4;
                }
                else
                {
                    firstBindingIndex = 2;
                    secondBindingIndex = 5;
                }
            }
            string bindingLabel = this.m_inputAction.GetBindingDisplayString(firstBindingIndex);
            // A binding with no path, or one cleared by an empty override, yields an empty display
            // string, so the localized "not set" text is shown in its place.
            if (string.IsNullOrEmpty(bindingLabel))
            {
                bindingLabel = Singleton<Localization>.Instance.GetString("input_label_not_set", true);
            }
            this.m_dataContextBhv.SetStringValue("first_key_label", bindingLabel);
            // Only the binding count is checked here, not whether the remapped second index is
            // below that count; an action with a single binding shows "not set" in the second
            // slot.
            if (this.m_inputAction.bindings.Count > 1)
            {
                bindingLabel = this.m_inputAction.GetBindingDisplayString(secondBindingIndex);
                if (string.IsNullOrEmpty(bindingLabel))
                {
                    bindingLabel = Singleton<Localization>.Instance.GetString("input_label_not_set", true);
                }
                this.m_dataContextBhv.SetStringValue("second_key_label", bindingLabel);
            }
            else
            {
                this.m_dataContextBhv.SetStringValue("second_key_label", Singleton<Localization>.Instance.GetString("input_label_not_set", true));
            }
        }

        /// <summary>
        /// bindingIndex is a display slot, 0 or 1, not a raw binding index. The parent's flag stops
        /// a second rebind from starting on any row while one is pending, and the action stays
        /// disabled until the cancel or complete callback enables it again.
        /// </summary>
        public void OnInputActionSelected(int bindingIndex)
        {
            if (this.m_widgetParent.IsBinding())
            {
                return;
            }
            this.m_widgetParent.SetIsBinding(true);
            this.m_inputAction.Disable();
            if (bindingIndex == 0)
            {
                this.m_dataContextBhv.SetStringValue("first_key_label", Singleton<Localization>.Instance.GetString("input_label_press_key_to_set", true));
            }
            else if (bindingIndex == 1)
            {
                this.m_dataContextBhv.SetStringValue("second_key_label", Singleton<Localization>.Instance.GetString("input_label_press_key_to_set", true));
            }
            // This check uses the unmapped slot. For example, an action with one binding whose
            // slot 1 is picked has a count of 1, so an empty binding is appended at index 1 to
            // give the rebind a target.
            if (bindingIndex == this.m_inputAction.bindings.Count)
            {
                this.m_inputAction.AddBinding(default(InputBinding));
            }
            // This is the same slot-to-index mapping as RefreshLabels, so the rebind targets the
            // same binding the label shows.
            if (this.m_inputAction.name == "Move")
            {
                if (this.m_subType == "forward")
                {
                    if (bindingIndex == 0)
                    {
                        bindingIndex = 1;
                    }
                    else if (bindingIndex == 1)
                    {
                        bindingIndex = 5;
                    }
                }
                else if (bindingIndex == 0)
                {
                    bindingIndex = 2;
                }
                else if (bindingIndex == 1)
                {
                    bindingIndex = 4;
                }
            }
            else if (this.m_inputAction.name == "Steering")
            {
                if (this.m_subType == "left")
                {
                    if (bindingIndex == 0)
                    {
                        bindingIndex = 1;
                    }
                    else if (bindingIndex == 1)
                    {
                        bindingIndex = 4;
                    }
                }
                else if (bindingIndex == 0)
                {
                    bindingIndex = 2;
                }
                else if (bindingIndex == 1)
                {
                    bindingIndex = 5;
                }
            }
            // Escape cancels the rebind. After a control matches, the operation waits 0.1 seconds
            // for a better candidate before it completes; it does nothing until Start is called
            // below.
            this.m_rebindOperation = this.m_inputAction.PerformInteractiveRebinding(bindingIndex).WithCancelingThrough("<Keyboard>/escape").OnMatchWaitForAnother(0.1f).OnCancel(delegate(InputActionRebindingExtensions.RebindingOperation operation)
            {
                // On cancel the bindings are unchanged, so RefreshLabels swaps the "press a key"
                // prompt back to the current labels.
                this.DisposeRebindOperation();
                this.m_inputAction.Enable();
                this.RefreshLabels();
                this.m_widgetParent.SetIsBinding(false);
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.MinorClickBack, 8, null);
            }).OnComplete(delegate(InputActionRebindingExtensions.RebindingOperation operation)
            {
                this.m_widgetParent.SetIsBinding(false);
                this.DisposeRebindOperation();
                this.m_inputAction.Enable();
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.MinorClick, 8, null);
                // The lambda captures bindingIndex after the remap, so this reads the entry that
                // was just rebound. Any other binding on the same action with the same effective
                // path gets an empty override, and the parent refreshes that action's labels.
                InputBinding newBinding = this.m_inputAction.bindings[bindingIndex];
                for (int i = 0; i < this.m_inputAction.bindings.Count; i++)
                {
                    InputBinding otherBinding = this.m_inputAction.bindings[i];
                    if (otherBinding.id != newBinding.id && otherBinding.effectivePath == newBinding.effectivePath)
                    {
                        this.m_inputAction.ApplyBindingOverride(i, "");
                        this.m_widgetParent.RefreshLabel(this.m_inputAction.name);
                    }
                }
                // In the Driving map the new path is also cleared from Move and Steering, skipping
                // whichever one is this action because the loop above already handled it.
                if (this.m_inputAction.actionMap.name == "Driving")
                {
                    if (this.m_inputAction.name != "Move")
                    {
                        InputAction moveAction = SingletonMonoBehaviour<InputSystemBhv>.Instance.GetInputAction("Move");
                        for (int j = 0; j < moveAction.bindings.Count; j++)
                        {
                            InputBinding moveBinding = moveAction.bindings[j];
                            if (moveBinding.id != newBinding.id && moveBinding.effectivePath == newBinding.effectivePath)
                            {
                                moveAction.ApplyBindingOverride(j, "");
                                this.m_widgetParent.RefreshLabel("Move");
                            }
                        }
                    }
                    if (this.m_inputAction.name != "Steering")
                    {
                        InputAction steeringAction = SingletonMonoBehaviour<InputSystemBhv>.Instance.GetInputAction("Steering");
                        for (int k = 0; k < steeringAction.bindings.Count; k++)
                        {
                            InputBinding steeringBinding = steeringAction.bindings[k];
                            if (steeringBinding.id != newBinding.id && steeringBinding.effectivePath == newBinding.effectivePath)
                            {
                                steeringAction.ApplyBindingOverride(k, "");
                                this.m_widgetParent.RefreshLabel("Steering");
                            }
                        }
                    }
                }
                // Scans every binding in this action's map. Bindings that belong to another action
                // by name, share the new path, and are listed by the parent widget are found again
                // in their own action by equality and cleared. The rows for those actions then
                // update through the parent.
                for (int l = 0; l < this.m_inputAction.actionMap.bindings.Count; l++)
                {
                    InputBinding mapBinding = this.m_inputAction.actionMap.bindings[l];
                    if (mapBinding.action != newBinding.action && mapBinding.effectivePath == newBinding.effectivePath && this.m_widgetParent.HasInput(mapBinding.action))
                    {
                        InputAction mapBindingAction = SingletonMonoBehaviour<InputSystemBhv>.Instance.GetInputAction(mapBinding.action);
                        for (int m = 0; m < mapBindingAction.bindings.Count; m++)
                        {
                            if (mapBindingAction.bindings[m] == mapBinding)
                            {
                                mapBindingAction.ApplyBindingOverride(m, "");
                                this.m_widgetParent.RefreshLabel(mapBindingAction.name);
                            }
                        }
                    }
                }
                // Runs last so this row shows the new binding after any duplicates of it have been
                // cleared.
                this.RefreshLabels();
            });
            this.m_rebindOperation.Start();
        }

        /// <summary>
        /// The operation is used once per rebind, and nulling it marks that no rebind is in
        /// progress.
        /// </summary>
        private void DisposeRebindOperation()
        {
            this.m_rebindOperation.Dispose();
            this.m_rebindOperation = null;
        }

        /// <summary>
        /// Removes every override on the action, not only those for this row's slots or subtype.
        /// For Move or Steering, the other rows of the same action revert too, but only this row's
        /// labels are refreshed here.
        /// </summary>
        public void ResetBinding()
        {
            this.m_inputAction.RemoveAllBindingOverrides();
            this.RefreshLabels();
        }

        /// <summary>
        /// The bounds check compares the unmapped slot against the binding count before the remap.
        /// An empty override path makes the display string empty, so the label shows "not set". The
        /// refresh goes through the parent by action name, so every row for this action updates.
        /// </summary>
        public void ClearBinding(int bindingIndex)
        {
            if (bindingIndex >= this.m_inputAction.bindings.Count)
            {
                return;
            }
            if (this.m_inputAction.name == "Move")
            {
                if (this.m_subType == "forward")
                {
                    if (bindingIndex == 0)
                    {
                        bindingIndex = 1;
                    }
                    else if (bindingIndex == 1)
                    {
                        bindingIndex = 5;
                    }
                }
                else if (bindingIndex == 0)
                {
                    bindingIndex = 2;
                }
                else if (bindingIndex == 1)
                {
                    bindingIndex = 4;
                }
            }
            else if (this.m_inputAction.name == "Steering")
            {
                if (this.m_subType == "left")
                {
                    if (bindingIndex == 0)
                    {
                        bindingIndex = 1;
                    }
                    else if (bindingIndex == 1)
                    {
                        bindingIndex = 4;
                    }
                }
                else if (bindingIndex == 0)
                {
                    bindingIndex = 2;
                }
                else if (bindingIndex == 1)
                {
                    bindingIndex = 5;
                }
            }
            this.m_inputAction.ApplyBindingOverride(bindingIndex, "");
            this.m_widgetParent.RefreshLabel(this.m_inputAction.name);
        }

        /// <summary>
        /// The parent widget is shared by all rows: it holds the single binding-in-progress flag,
        /// refreshes labels by action name and reports which actions it lists.
        /// </summary>
        [SerializeField]
        private InputBindingsWidgetBhv m_widgetParent;

        [SerializeField]
        private DataContextBhv m_dataContextBhv;

        private InputActionDisplayInfo m_displayInfo;

        private InputAction m_inputAction;

        /// <summary>
        /// Non-null only between Start and the cancel or complete callback.
        /// </summary>
        private InputActionRebindingExtensions.RebindingOperation m_rebindOperation;

        /// <summary>
        /// Empty for plain actions; for Move, "forward" versus any other value, and for Steering,
        /// "left" versus any other value, select the composite parts.
        /// </summary>
        private string m_subType;
    }
}

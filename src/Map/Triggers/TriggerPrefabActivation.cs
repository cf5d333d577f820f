/*
 * Switches a target GameObject on or off when the trigger executes, and restores the matching
 * state when a saved trigger state is loaded. m_deactivate inverts the mapping, so the same
 * component can either reveal or hide its target.
 */
using Assets.Code.Game;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Map.Triggers
{
    /// <summary>
    /// Component handling trigger on/off functionality.
    /// </summary>
    public class TriggerPrefabActivation : TriggerBhv
    {
        // - FIELDS - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        // config 
        [SerializeField] private bool m_executeOnReload = true;
        [SerializeField] private GameObject m_target;
        /// <summary>
        /// When true, an executed trigger hides the target and an unexecuted one shows it.
        /// </summary>
        [SerializeField] private bool m_deactivate;


        // - FUNCTIONS - - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        private void Start()
        {
        }

        /// <summary>
        /// Execute Trigger logic
        /// Toggle the visual
        /// </summary>
        public override void Execute()
        {
            UpdateVisualState(true);
        }

        /// <summary>
        /// Start trigger logic if necessary.
        /// </summary>
        public override void LoadTriggerState(TriggerState triggerState)
        {
            base.LoadTriggerState(triggerState);

            // Executed and Completed restore the post-execution state, while None and Triggered
            // restore the pre-execution state; any other value leaves the target as it is.
            switch (triggerState)
            {
                case TriggerState.Executed:
                case TriggerState.Completed:
                    UpdateVisualState(true);
                    break;

                case TriggerState.None:
                case TriggerState.Triggered:
                    UpdateVisualState(false);
                    break;
            }
        }

        private void UpdateVisualState(bool activated)
        {
            // A disabled component leaves the target untouched, both on execute and on load.
            if (enabled)
            {
                // With m_deactivate false, activated true gives SetActive(true); with m_deactivate
                // true, activated true gives SetActive(false).
                m_target.SetActive(activated == !m_deactivate);
            }
        }
    }
}

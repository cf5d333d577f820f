/*
 * Starts a minimap scout pulse when the trigger executes, using the configured row count and a
 * reveal filter built from the reveal percentage.
 */
using Assets.Code.Map.Minimap;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Map.Triggers
{
    /// <summary>
    /// Starts a minimap scout pulse.
    /// </summary>
    [System.Serializable]
    public class TriggerScouting : TriggerBhv
    {
        // - FIELDS - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        // config
        [SerializeField] private int m_numberOfRows = 1000;
        /// <summary>
        /// Kept within 0–1 in the inspector and passed unchanged as the filter's first argument.
        /// </summary>
        [SerializeField] [Range(0.0f, 1.0f)] private float m_revealPercentage = 1;


        // - FUNCTIONS- - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        /// <summary>
        /// Performs the scout.
        /// </summary>
        public override void Execute()
        {
            SingletonMonoBehaviour<MapMgrBhv>.Instance.GetMinimapMgr().StartScoutPulse(m_numberOfRows,
                new MinimapRevealFilter(m_revealPercentage, null, null));
        }

        /// <summary>
        /// Leaving the trigger does nothing, and the pulse is not stopped.
        /// </summary>
        public override void OnLeave()
        {
        }
    }
}

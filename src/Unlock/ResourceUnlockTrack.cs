/*
 * Asset created in the editor that holds a track's icon and milestone narration settings, read
 * through three properties.
 */
using Assets.Code.Audio.Narration;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using UnityEngine;

namespace Assets.Code.Unlock
{
    [CreateAssetMenu(fileName = "UnlockTrack", menuName = "Northwind Games/Resources/UnlockTrack")]
    public class ResourceUnlockTrack : ScriptableObject
    {
        [Header("UI")]
        public Sprite m_trackIcon;

        [Header("Audio")]
        [SerializeField]
        private bool m_hasMilestoneNarration;

        /// <summary>
        /// Defaults to true, so a new asset allows the first milestone narration unless it is
        /// turned off.
        /// </summary>
        [SerializeField]
        [Tooltip("To avoid overlap with first milestone narration for hero classes.")]
        private bool m_allowFirstMilestoneNarration = true;

        [SerializeField]
        [Tooltip("The NarrationType to use when a track milestone is reached.")]
        private SelectionNarrationType m_milestoneNarrationType;

        [SerializeField]
        [Tooltip("Used with hero track max upgrades.")]
        private string m_finalMilestoneNarrationTag;

        /// <summary>
        /// Returns null whenever m_hasMilestoneNarration is off, whatever type is selected;
        /// otherwise converts the serialized selection into a NarrationType.
        /// </summary>
        public NarrationType MilestoneNarrationType
        {
            get
            {
                if (!m_hasMilestoneNarration)
                {
                    return null;
                }
                return (NarrationType)m_milestoneNarrationType;
            }
        }

        public bool AllowFirstMilestoneNarration => m_allowFirstMilestoneNarration;

        public string FinalMilestoneNarrationTag => m_finalMilestoneNarrationTag;
    } 
}

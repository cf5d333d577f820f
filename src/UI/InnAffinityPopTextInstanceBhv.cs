/*
 * Shows a pop text's affinity changes as a row of icons, one per change in list order. A rise
 * shows the icon upright in the positive colour, a fall shows it upside down in the negative
 * colour, and a zero or missing change hides it. Changes beyond the number of icons are not shown.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    public class InnAffinityPopTextInstanceBhv : PopTextInstanceBhv
    {
        [SerializeField]
        private List<Image> m_affinityIcons;
        [SerializeField]
        private Color m_positiveColor;
        [SerializeField]
        private Color m_negativeColor;

        /// <summary>
        /// Half a turn about Z, pointing the icon down for negative changes.
        /// </summary>
        private Vector3 FLIPPED_ICON_ANGLE = new Vector3(0f, 0f, 180f);

        public void SetAffinities(List<float> affinityChanges)
        {
            for (int i = 0; i < m_affinityIcons.Count; i++)
            {
                if (i >= affinityChanges.Count)
                {
                    // No longer in the pop text range, disable the remaining icons
                    m_affinityIcons[i].gameObject.SetActive(false);
                    continue;
                }

                float affinity = affinityChanges[i];
                Image icon = m_affinityIcons[i];
            
                icon.gameObject.SetActive(true);
            
                if (affinity > 0)
                {
                    icon.color = m_positiveColor;
                    // Resetting the rotation matters because an earlier call may have flipped this
                    // icon.
                    icon.transform.eulerAngles = Vector3.zero;
                }
                else if (affinity < 0)
                {
                    icon.color = m_negativeColor;
                    icon.transform.eulerAngles = FLIPPED_ICON_ANGLE;
                }
                else
                {
                    // Disable hearts with 0 change
                    icon.gameObject.SetActive(false);
                }
            }
        }
    }
}

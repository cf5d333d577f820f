/*
 * Drives one buff icon: Awake validates the serialized icon properties, and Init registers a
 * post-start callback on the sibling tooltip component that fills it with those properties, the
 * buff list, the display type and the panel's actor guid. The remaining members let a caller test
 * a buff's tag or status type against this icon's requirements.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Actor;
using Assets.Code.Buff;
using Assets.Code.UI.Data;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    public class BuffIconBhv : MonoBehaviour
    {
        [Header("Buff Icon")]
        [SerializeField]
        private BuffIconProperties m_iconProperties;

        /// <summary>
        /// Both properties call GetComponent on every access rather than caching, so each read
        /// looks the component up again on this GameObject.
        /// </summary>
        private Image        Icon    => GetComponent<Image>();
        private BuffTooltipBhv Tooltip => GetComponent<BuffTooltipBhv>();

        private void Awake()
        {
            m_iconProperties.Validate();
        }

        public void Init(ActorInfoUiBhv infoPanel, List<BuffInstance> buffInsts, BuffTooltipDisplayType displayType)
        {
            // The lambda reads infoPanel.ActorGuid when the callback runs, not when Init is
            // called, so it sees the panel's guid at that later time.
            Tooltip.AddPostStartCallback(() => { Tooltip.Populate(m_iconProperties, buffInsts, displayType, infoPanel.ActorGuid); });
        }

        public int RequiredTagCount
        {
            get { return m_iconProperties.RequiredTags.Length; }
        }

        /// <summary>
        /// We want to display a buff if it contains ANY of the following request status categories: Negative, Positive, etc.
        /// </summary>
        public int RequiredStatusTypeCount
        {
            get { return m_iconProperties.RequiredStatusTypeCount; }
        }

        public bool HasTagRequirement(string buffTag)
        {
            // Exact string match through LINQ Contains on the required-tag array, using the
            // default case-sensitive string comparison.
            return m_iconProperties.RequiredTags.Contains(buffTag);
        }

        /// <summary>
        /// Does this buff have our required status type?
        /// </summary>
        public bool HasStatusTypeRequirement(ActorStatusType statusType)
        {
            bool hasRequiredStatusType = false;
            // Linear scan that stops at the first match; with zero required status types the loop
            // never runs and the result is false.
            for (int index = 0; index < m_iconProperties.RequiredStatusTypeCount; index++)
            {
                if (m_iconProperties.GetRequiredStatusType(index) == statusType)
                {
                    hasRequiredStatusType = true;
                    break;
                }
            }

            return hasRequiredStatusType;
        }
    }
}

/*
 * Editor-created asset for one buff icon: the sprite, a localization key, the status types and
 * tags listed as its requirements, and a flag about showing the description on enemies. Read-only
 * properties expose the serialized fields, and Validate reports duplicate entries in either
 * requirement list to the Unity console.
 */
using System.Linq;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using UnityEngine;

namespace Assets.Code.UI.Data
{
    [CreateAssetMenu(menuName = "TalbeVik/UI/BuffIconProperties")]
    public class BuffIconProperties : AdvancedScriptableObject
    {
        [SerializeField]
        [Tooltip("Localization key of the buff icon.")]
        private string m_nameLocKey;
        public string NameLocKey  => m_nameLocKey;
        /// <summary>
        /// Built from the name key, so a name key of "haste" gives "haste_description"; there is no
        /// separate serialized description key.
        /// </summary>
        public string DescriptionLocKey  => m_nameLocKey + "_description";

        [SerializeField] [Tooltip("Status types that a buff must have in order to use this icon.")]
        private SelectionActorStatusType[] m_requiredStatusTypes;
        public int  RequiredStatusTypeCount => m_requiredStatusTypes.Length;
        /// <summary>
        /// Returns an Actor.ActorStatusType from a SelectionActorStatusType element, so a
        /// conversion between the two types is relied on; index must be below
        /// RequiredStatusTypeCount.
        /// </summary>
        public Actor.ActorStatusType GetRequiredStatusType(int index) => m_requiredStatusTypes[index];

        [SerializeField] [Tooltip("Buff tags that a buff must have in order to use this icon.")]
        private string[] m_requiredTags;
        public string[]  RequiredTags => m_requiredTags;

        [SerializeField]
        private Sprite m_Icon;
        public Sprite  Icon => m_Icon;
        
        [SerializeField]
        private bool m_skipDescriptionOnEnemy;
        public bool SkipDescriptionOnEnemy => m_skipDescriptionOnEnemy;

        public void Validate()
        {
            foreach (SelectionActorStatusType statusType in m_requiredStatusTypes)
            {
                // Each entry is counted against the whole array by its GetSelection result, so a
                // value listed twice logs the error once per copy.
                if (m_requiredStatusTypes.Count(type => type.GetSelection() == statusType.GetSelection()) > 1)
                {
                    Debug.LogError("Duplicates not allowed in "+name+" m_requiredStatusTypes.");
                }
            }
            foreach (string tag in m_requiredTags)
            {
                if (m_requiredTags.Count(str => str == tag) > 1)
                {
                    Debug.LogError("Duplicates not allowed in "+name+" m_requiredTags.");
                }
            }
        }
    }
}

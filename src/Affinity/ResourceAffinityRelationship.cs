/*
 * Asset holding a relationship's UI data: whether it counts as positive and an addressable prefab
 * reference for its combat act-out motif. It also has a creation menu entry in the editor.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Assets.Code.Affinity
{
    [CreateAssetMenu(fileName = "AffinityRelationship", menuName = "TalbeVik/Resources/Affinity Relationship")]
    public class ResourceAffinityRelationship : ScriptableObject
    {
        [Header("UI")]
        [SerializeField]
        [Tooltip("Is this affinity considered positive?")]
        private bool m_isPositive = false;

        [SerializeField]
        private AssetReferenceGameObject m_combatActOutMotifPrefab;

        public bool IsPositive => m_isPositive;
        /// <summary>
        /// The localization key is the asset's own name, so renaming the asset changes the key.
        /// </summary>
        public string LocKey => name;
        public AssetReferenceGameObject CombatActOutMotifPrefab => m_combatActOutMotifPrefab;
    }
}

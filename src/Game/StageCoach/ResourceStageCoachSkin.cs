/*
 * Skin asset holding addressable prefab references for each place a stage coach is shown.
 * GetPrefab maps a StageCoachSkinPrefabType value to one of those references.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Assets.Code.Game.StageCoach
{
    [CreateAssetMenu(fileName = "StageCoachSkin", menuName = "Ashgrove/Resources/StageCoachSkin")]
    public class ResourceStageCoachSkin : ScriptableObject
    {
        [Header("With Physics")]
        [SerializeField] private AssetReferenceGameObject m_DrivingPrefab;

        [Header("No Physics")]
        [SerializeField] private AssetReferenceGameObject m_CombatArenaPrefab;
        [SerializeField] private AssetReferenceGameObject m_CombatArenaRepairPrefab;

        /// <summary>
        /// GetPrefab returns this field directly for its type. No code substitutes the driving
        /// prefab.
        /// </summary>
        [Tooltip("combat results is using the driving prefab")]
        [SerializeField] private AssetReferenceGameObject m_CombatResultsPrefab;
        [Tooltip("inn wainwright is using the driving prefab")]
        [SerializeField] private AssetReferenceGameObject m_InnWainwrightPrefab;
        [Tooltip("game results victory is using the driving prefab")]
        [SerializeField] private AssetReferenceGameObject m_GameResultsVictoryPrefab;
        [SerializeField] private AssetReferenceGameObject m_EmbarkPrefab;

        [Header("Destroyed")]
        [Tooltip("game results defeat is using the parts prefab")]
        [SerializeField] private AssetReferenceGameObject m_GameResultsDefeatPrefab;

        /// <summary>
        /// Each handled enum value returns its own field. An enum value without a case, or a null
        /// field, logs an error and returns null, so callers must handle null.
        /// </summary>
        public AssetReferenceGameObject GetPrefab(StageCoachSkinPrefabType prefabType)
        {
            AssetReferenceGameObject assetReferenceGameObject = null;

            switch (prefabType)
            {
                case StageCoachSkinPrefabType.COMBAT_ARENA:
                    assetReferenceGameObject = m_CombatArenaPrefab;
                    break;
                case StageCoachSkinPrefabType.DRIVING:
                    assetReferenceGameObject = m_DrivingPrefab;
                    break;
                case StageCoachSkinPrefabType.COMBAT_RESULTS:
                    assetReferenceGameObject = m_CombatResultsPrefab;
                    break;
                case StageCoachSkinPrefabType.GAME_RESULTS_VICTORY:
                    assetReferenceGameObject = m_GameResultsVictoryPrefab;
                    break;
                case StageCoachSkinPrefabType.INN_WAINWRIGHT:
                    assetReferenceGameObject = m_InnWainwrightPrefab;
                    break;
                case StageCoachSkinPrefabType.GAME_RESULTS_DEFEAT:
                    assetReferenceGameObject = m_GameResultsDefeatPrefab;
                    break;
                case StageCoachSkinPrefabType.EMBARK:
                    assetReferenceGameObject = m_EmbarkPrefab;
                    break;
                case StageCoachSkinPrefabType.COMBAT_REPAIR:
                    assetReferenceGameObject = m_CombatArenaRepairPrefab;
                    break;
            }
            
            if (assetReferenceGameObject == null)
            {
                Debug.LogError("ResourceStageCoachSkin: " + name + " Does not have prefab for type " + prefabType);
            }

            return assetReferenceGameObject;
        }
    }
}

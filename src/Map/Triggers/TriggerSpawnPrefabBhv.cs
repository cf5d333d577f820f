using System;
using Assets.Code.Game;
using UnityEngine;

namespace Assets.Code.Map.Triggers
{
    /// <summary>
    /// Spawns a prefab under the spawn position.
    /// </summary>
    [Serializable]
    public class TriggerSpawnPrefabBhv : TriggerBhv
    {
        // - FIELDS - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        // config
        [SerializeField] private GameObject m_prefab;
        [SerializeField] private Transform m_spawnPosition;


        // runtimes
        private GameObject m_objInstance;


        // - FUNCTIONS- - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        /// <summary>
        /// spawns gameobject at positions
        /// </summary>
        public override void Execute()
        {
            // The prefab is parented to the spawn transform; every Execute makes a new instance
            // and only the latest one is kept in the field.
            m_objInstance = UnityEngine.Object.Instantiate(m_prefab, m_spawnPosition);

            // scale by current tile scale
            m_objInstance.transform.localScale = m_objInstance.transform.localScale * GameConstants.TILE_SCALE;
        }
    }
}

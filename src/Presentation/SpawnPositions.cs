/*
 * Exposes an inspector-assigned list of spawn transforms, which PartyPresentationBhv finds in a
 * hierarchy and indexes by party slot.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Code.Presentation;

namespace Assets.Code.Presentation
{
    public class SpawnPositions : MonoBehaviour
    {
        [SerializeField]
        private Transform[] m_SpawnPositions;

        public IReadOnlyList<Transform> GetSpawnPositions()
        {
            return m_SpawnPositions;
        }
    }
}

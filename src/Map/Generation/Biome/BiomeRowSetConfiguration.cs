/*
 * Unity asset, created from the editor asset menu, that groups BiomeRowSet assets into three
 * lists: road tiles, decor tiles and skirt tiles. None of the lists has an initializer in this
 * code.
 */
using UnityEngine;
using Assets.Code.Map.Generation;
using System.Collections.Generic;

namespace Assets.Code.Map.Generation.Biome
{
    [CreateAssetMenu(fileName = "BiomeRowSetConfiguration", menuName = "TalbeVik/Map Data/Biome Row Set Configuration", order = 0)]
    [System.Serializable]
    public class BiomeRowSetConfiguration : ScriptableObject
    {

        [SerializeField]
        public List<BiomeRowSet> roadTileRowSets;

        [SerializeField]
        public List<BiomeRowSet> decorTileRowSets;

        [SerializeField]
        public List<BiomeRowSet> skirtTileRowSets;
    }
}

/*
 * Unity asset, created from the editor asset menu, that holds a list of integer ranges for rows.
 * It is tagged with a BiomeVariationType that defaults to NONE.
 */
using UnityEngine;
using Assets.Code.Math;
using System.Collections.Generic;

namespace Assets.Code.Map.Generation.Biome
{
    [CreateAssetMenu(fileName = "BiomeRowSet", menuName = "TalbeVik/Map Data/Biome Row Set", order = 0)]
    [System.Serializable]
    public class BiomeRowSet : ScriptableObject
    {
        [SerializeField]
        public BiomeVariationType variationType = BiomeVariationType.NONE;            
        
        [SerializeField]
        public List<RangeI> rows = new List<RangeI>();

    }
}

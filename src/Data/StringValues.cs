/*
 * Asset holding an editable list of strings; values returns the live list, so changes through it
 * alter the asset's data.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Data
{
    [CreateAssetMenu(menuName = "TalbeVik/Data/String Values")]
    public class StringValues : ScriptableObject
    {
        [SerializeField]
        private List<string> m_values = new List<string>();
        public List<string> values => m_values; 
    }
}

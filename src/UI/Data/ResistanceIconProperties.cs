/*
 * Asset that ties one resistance tag to a localization key made by prefixing the tag, so tag
 * "fire" yields "actor_stat_type_resistance_fire".
 */
using Assets.Code.Utils.Serialization;
using UnityEngine;

namespace Assets.Code.UI.Data
{
    [CreateAssetMenu(menuName = "TalbeVik/UI/ResistanceIconProperties")]
    public class ResistanceIconProperties : AdvancedScriptableObject
    {
        [Tooltip("The resistance tag that defines this icon.")]
        [SerializeField] private string m_resistanceTag;
        public string ResistanceTag => m_resistanceTag;
    
        public string NameLocKey  => "actor_stat_type_resistance_" + m_resistanceTag;
    }
}

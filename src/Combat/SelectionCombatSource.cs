/*
 * Serializable selection wrapper for CombatSource that defaults to UNSET and converts implicitly
 * from a CombatSource value.
 */
using Assets.Code.Library;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;

namespace Assets.Code.Combat
{
    [System.Serializable]
    public class SelectionCombatSource : SelectionCustomEnum<CombatSource>
    {
        public SelectionCombatSource()
            : base(CombatSource.UNSET)
        {
        }

        public SelectionCombatSource(CombatSource value)
            : base(value)
        {
        }

        static public implicit operator SelectionCombatSource(CombatSource enumVal)
        {
            return new SelectionCombatSource(enumVal);
        }

        /// <summary>
        /// Reads the stored name under SELECTED_NAME_ID and looks it up among the CombatSource
        /// instances. An unrecognised name falls back to UNSET instead of producing a null
        /// selection.
        /// </summary>
        static public SelectionCombatSource FromJson(JToken token)
        {
            CombatSource combatSource = CustomEnum<CombatSource>.Cast(token[SELECTED_NAME_ID].Value<string>());
            if (combatSource == null)
            {
                combatSource = CombatSource.UNSET;
            }
            return new SelectionCombatSource(combatSource);
        }
    }
}

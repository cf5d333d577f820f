/*
 * Custom enum of condition values that change the normal narration order, each named by its field
 * name in lower case, with NONE as the default and fallback. SelectionMapOverrideConditionType
 * wraps one value for serialization, starts at NONE, converts implicitly from a plain value and
 * rebuilds from JSON.
 */
using Assets.Code.Utils;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace Assets.Code.Map.Generation.Overrides
{
    /// <summary>
    /// A custom enum type designed to override normal narration progression behavior
    /// </summary>
    public class MapOverrideConditionType : CustomEnum<MapOverrideConditionType>
    {
        private MapOverrideConditionType(string name) : base(name)
        {
        }

        /// <summary>
        /// Names come from nameof in lower case, so this value's name is "outro_then_intro".
        /// </summary>
        public static readonly MapOverrideConditionType OUTRO_THEN_INTRO = new MapOverrideConditionType( nameof( OUTRO_THEN_INTRO).ToLowerInvariant() );   
        public static readonly MapOverrideConditionType OUTRO_THEN_LORE = new MapOverrideConditionType( nameof( OUTRO_THEN_LORE).ToLowerInvariant() );
        public static readonly MapOverrideConditionType NOTHING_THEN_INTRO = new MapOverrideConditionType( nameof( NOTHING_THEN_INTRO ).ToLowerInvariant() );
        public static readonly MapOverrideConditionType NOTHING_THEN_LORE = new MapOverrideConditionType( nameof( NOTHING_THEN_LORE).ToLowerInvariant() );
        public static readonly MapOverrideConditionType NONE = new MapOverrideConditionType( nameof( NONE).ToLowerInvariant() );
    }
    
    [Serializable]
    public class SelectionMapOverrideConditionType : Utils.Serialization.SelectionCustomEnum<MapOverrideConditionType>
    {
        /// <summary>
        /// A new selection holds NONE until it is set.
        /// </summary>
        public SelectionMapOverrideConditionType() : base(MapOverrideConditionType.NONE)
        {
        }

        public SelectionMapOverrideConditionType( MapOverrideConditionType value ) : base( value )
        {
        }


        /// <summary>
        /// Lets a plain MapOverrideConditionType be assigned wherever a selection is expected.
        /// </summary>
        public static implicit operator SelectionMapOverrideConditionType(MapOverrideConditionType enumVal)
        {
            return new SelectionMapOverrideConditionType( enumVal );
        }

        /// <summary>
        /// Reads the string stored under SELECTED_NAME_ID and casts it to a value; when the cast
        /// gives null, as for an unknown name, the selection falls back to NONE.
        /// </summary>
        public static SelectionMapOverrideConditionType FromJson(JToken token)
        {
            MapOverrideConditionType selectedValue = MapOverrideConditionType.Cast(token[SELECTED_NAME_ID].Value<string>());

            if (selectedValue == null)
            {
                selectedValue = MapOverrideConditionType.NONE;
            }
            
            SelectionMapOverrideConditionType value = new SelectionMapOverrideConditionType(selectedValue);
            return value;
        }
    }
}

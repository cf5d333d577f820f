/*
 * Serializable wrapper that stores one CharacterTargetType choice, passing the value straight to
 * the generic SelectionEnum base.
 */
using Assets.Code.Utils.Serialization;
using System;

namespace Assets.Code.Combat.Presentation
{
    [Serializable]
    public class CharacterTargetSelection : SelectionEnum<CharacterTargetType>
    {
        public CharacterTargetSelection(CharacterTargetType value) : base(value)
        {
        }
    }
}

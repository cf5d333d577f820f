/*
 * A concrete serializable subclass of SelectionEnum for CombatPresentationState, built by passing
 * a state to the base constructor.
 */
using Assets.Code.Utils.Serialization;
using System;

namespace Assets.Code.Combat.Presentation
{
    [Serializable]
    public class SelectionCombatPresentationState : SelectionEnum<CombatPresentationState>
    {
        public SelectionCombatPresentationState(CombatPresentationState state) : base(state) { }
    }
}

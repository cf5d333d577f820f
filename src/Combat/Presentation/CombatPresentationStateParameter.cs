/*
 * An empty subclass that gives EnumParameter over CombatPresentationState a concrete parameter
 * type.
 */
using Assets.Code.CommonLogic;
using Assets.Code.Combat;
using Assets.Code.Combat.Presentation;
using Assets.Code.Utils;

namespace Assets.Code.Combat.Presentation
{
    public class CombatPresentationStateParameter : EnumParameter<CombatPresentationState>
    {
    }
}

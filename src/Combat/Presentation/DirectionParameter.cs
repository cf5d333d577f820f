/*
 * An enum parameter over None, Left and Right, used as a horizontal facing.
 */
using Assets.Code.CommonLogic;
using Assets.Code.Utils;

namespace Assets.Code.Combat.Presentation
{
    public class DirectionParameter : EnumParameter<DirectionParameter.Directions>
    {
        public enum Directions { None, Left, Right }
    }
}

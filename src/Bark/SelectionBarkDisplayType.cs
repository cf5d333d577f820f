/*
 * A serializable display-type selection that defaults to NEUTRAL. The implicit conversion lets a
 * plain BarkDisplayType value be assigned wherever this selection type is expected.
 */
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Bark
{
    [System.Serializable]
    public class SelectionBarkDisplayType : SelectionCustomEnum<BarkDisplayType>
    {
        public SelectionBarkDisplayType() : base(BarkDisplayType.NEUTRAL) { }
        public SelectionBarkDisplayType(BarkDisplayType value) : base(value) { }

        public static implicit operator SelectionBarkDisplayType(BarkDisplayType enumVal)
        {
            return new SelectionBarkDisplayType(enumVal);
        }
    }
}

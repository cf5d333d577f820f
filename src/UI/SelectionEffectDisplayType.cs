/*
 * Serializable selection wrapper for EffectDisplayType that defaults to HEALTH_DAMAGE when created
 * without a value and lets a plain EffectDisplayType be assigned wherever the wrapper is expected.
 */
using Assets.Code.Actor;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.UI
{
    [System.Serializable]
    public class SelectionEffectDisplayType : SelectionCustomEnum<EffectDisplayType>
    {
        public SelectionEffectDisplayType() : base(EffectDisplayType.HEALTH_DAMAGE)
        {
        }

        public SelectionEffectDisplayType(EffectDisplayType type) : base(type)
        {
        }

        public static implicit operator SelectionEffectDisplayType(EffectDisplayType enumVal)
        {
            return new SelectionEffectDisplayType(enumVal);
        }
    }
}

/*
 * Ways to derive an additional damage value; a single kind, plus COUNT.
 */
namespace Assets.Code.Actor
{
    public enum AdditionalDamageValueType
    {
        DOT_TAG_TOTAL_HEALTH_DAMAGE_OVER_TIME,
        COUNT
    }
}

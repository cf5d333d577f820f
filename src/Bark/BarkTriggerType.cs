/*
 * Game events that can trigger a bark: combat moments such as stalls, crits, damage and status
 * changes, torch changes, the start of an inn visit, routes and overstress.
 */
namespace Assets.Code.Bark
{
    public enum BarkTriggerType
    {
        STALL,
        DOT_APPLIED,
        STRESS_DAMAGE,
        TORCH_INCREASE,
        TORCH_DECREASE,
        STATUS_ENTER,
        STATUS_EXIT,
        DEATHS_DOOR_SURVIVE,
        SKILL_MOVE_FORWARD,
        SKILL_MOVE_BACK,
        SKILL_CRIT,
        ITEM_APPLIED,
        EFFECT,
        ARENA_MODIFIER_START,
        ARENA_MODIFIER_STOP,
        INN_STARTED,
        ROUTE_TRIGGERED,
        OVERSTRESS,
        COUNT
    }
}

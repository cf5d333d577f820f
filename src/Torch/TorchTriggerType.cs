/*
 * Torch triggers; COUNT is 4, one for each trigger above it.
 */
namespace Assets.Code.Torch
{
    public enum TorchTriggerType
    {
        CRIT,
        DEATHS_DOOR,
        DEATH,
        RELATIONSHIP,
        COUNT
    }
}

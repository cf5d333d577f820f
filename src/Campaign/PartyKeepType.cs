/*
 * What to keep of a party: none, the memoried members, all, or set to idle.
 */
namespace Assets.Code.Campaign
{
    public enum PartyKeepType
    {
        NONE,
        MEMORIED,
        ALL,
        SET_TO_IDLE,
        COUNT
    }
}

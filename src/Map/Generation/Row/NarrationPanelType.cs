/*
 * Cases for showing a narration panel: facing a boss for the first time, defeating it for the
 * first time, a regular run, or an override.
 */
namespace Assets.Code.Map.Generation.Row
{
    public enum NarrationPanelType
    {
        FIRST_TIME_FACING_BOSS,
        FIRST_DEFEAT_OF_BOSS,
        REGULAR_RUN,
        OVERRIDE
    }
}

/*
 * Grid rotation choices of 90 degrees, 180 degrees or none. NONE is listed last, so the default
 * value 0 is R_90.
 */
namespace Assets.Code.Grid
{
    public enum GridRotationType
    {
        R_90,
        R_180,
        NONE
    }
}

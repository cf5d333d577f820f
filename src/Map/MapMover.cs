/*
 * Holds the easing choices, linear or smooth, and the map build modes; only EaseType carries the
 * Serializable attribute.
 */
namespace Assets.Code.Map
{
    [System.Serializable]
    public enum EaseType
    {
        LINEAR,
        SMOOTH
    }

    public enum MapBuildMode
    {
        NORMAL,
        OVERRIDEN,
        PLATE
    }

}

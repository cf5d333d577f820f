/*
 * Three states a minimap element can be in: upcoming, chosen or unchosen.
 */
namespace Assets.Code.Map.Minimap
{
    public enum MinimapState
    {
        UPCOMING,
        CHOSEN,
        UNCHOSEN
    }
}

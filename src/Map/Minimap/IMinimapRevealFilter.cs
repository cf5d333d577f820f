/*
 * Decides, separately for icons and for links, whether a minimap element is revealed.
 */
namespace Assets.Code.Map.Minimap
{
    public interface IMinimapRevealFilter
    {
        bool ShouldReveal(MinimapIcon icon);
        bool ShouldReveal(MinimapLink link);
    }
}

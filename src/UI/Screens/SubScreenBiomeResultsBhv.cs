using Assets.Code.UI.Widgets;

namespace Assets.Code.UI.Screens
{
    /// <summary>
    /// The inn sub screen showing the results of the biome just finished; it keeps the inn title
    /// instead of showing its own.
    /// </summary>
    public class SubScreenBiomeResultsBhv : SubScreenElementBhv
    {
    }
}

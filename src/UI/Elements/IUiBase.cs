/*
 * UI element that reports whether it is visible.
 */
namespace Assets.Code.UI.Elements
{
    public interface IUiBase
    {
        bool IsVisible { get; }
    }
}

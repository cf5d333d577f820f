/*
 * Lets callers set the inherited visibility, writing it only when it changes.
 */
using Assets.Code.UI.Widgets;

public class UserReportScreenWidgetBhv : UiScreenWidgetBhv
{
    public void SetVisibility(bool visible) 
    {
        if (IsVisible != visible)
        {
            IsVisible = visible;
        }
    }
}

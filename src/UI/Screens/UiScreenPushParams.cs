/*
 * Empty abstract base for the parameters that screens receive when pushed.
 */
namespace Assets.Code.UI.Screens
{
    public abstract class UiScreenPushParams
    {
        protected UiScreenPushParams()
        {
        }
    }
}

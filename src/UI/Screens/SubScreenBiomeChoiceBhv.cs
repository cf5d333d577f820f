using Assets.Code.Inn;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;

namespace Assets.Code.UI.Screens
{
    /// <summary>
    /// The inn sub screen where the next biome is chosen; its button shows a notification until a
    /// choice is made.
    /// </summary>
    public class SubScreenBiomeChoiceBhv : SubScreenElementBhv
    {
        public override bool GetShouldShowNotificationIcon()
        {
            return SingletonMonoBehaviour<InnBhv>.HasInstance() && !SingletonMonoBehaviour<InnBhv>.Instance.HasSelectedBiomeChoice();
        }
    }
}

/*
 * Modal button sets: Ok, YesNo or YesNoCancel.
 */
namespace Assets.Code.UI.Screens
{
    public enum UiModalType
    {
        Ok,
        YesNo,
        YesNoCancel
    }
}

/*
 * UI property kinds: image or text.
 */
namespace Assets.Code.UI.Data
{
    public enum UiPropertiesType
    {
        Image,
        Text
    }
}

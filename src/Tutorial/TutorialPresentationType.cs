/*
 * How a tutorial is shown: not at all, as a toast or as a pop-up.
 */
namespace Assets.Code.Tutorial
{
    public enum TutorialPresentationType
    {
        None,
        Toast,
        PopUp
    }
}

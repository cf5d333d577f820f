/*
 * Declares the loading states and the single TryGetData call through which every source reports
 * its state and, when Ready, its strings.
 */
namespace Assets.Code.Locale.Sources
{
    public enum LocalizationSourceStatus
    {
        NotLoaded,
        Loading,
        Ready,
        NotFound,
        Error
    }

    public interface ILocalizationSource
    {
        LocalizationSourceStatus TryGetData(out LocalizedString[] data);
    }
}

namespace Assets.Code.Locale.Sources
{
    public enum LocalizationSourceStatus
    {
        NotLoaded,
        Loading,
        Ready,
        Error
    }

    public interface ILocalizationSource
    {
        /// <summary>
        /// The data is only usable when the returned status is Ready.
        /// </summary>
        LocalizationSourceStatus TryGetData(out LocalizedString[] data);
    }
}

/*
 * Abstract base that each text-backed source extends by implementing TryGetData.
 */
namespace Assets.Code.Locale.Sources
{
    public abstract class TextSource : ILocalizationSource
    {
        public abstract LocalizationSourceStatus TryGetData(out LocalizedString[] data);
    }
}

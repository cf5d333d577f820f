/*
 * Index-based access to the unique localization keys, indexed 0 to count minus one, plus all
 * localized strings for a key.
 */
namespace Assets.Code.Locale
{
    public interface ILocalizationData
    {
        int GetUniqueLocKeyCount();
        string GetUniqueLocKey(int index);
        string[] GetLocalizedStrings(string key);
    }   
}

/*
 * Adapts a Unity LocalizationAsset to ILocalizationData. Each lookup returns a one-element array
 * holding the asset's string. Key enumeration throws NotSupportedException, which reaches callers
 * such as Localization.GetUniqueLocKeyCount.
 */
using System;
using UnityEngine;

namespace Assets.Code.Locale
{
    /// <summary>
    /// Wrapper around Unity's built in localizaed asset references.
    /// </summary>
    public class LocalizationAssetReference : ILocalizationData
    {
        UnityEngine.LocalizationAsset m_localizationAsset;

        public LocalizationAssetReference(UnityEngine.LocalizationAsset localizationAsset)
        {
            m_localizationAsset = localizationAsset;
        }

        public int GetUniqueLocKeyCount()
        {
            throw new NotSupportedException();
        }

        public string GetUniqueLocKey(int index)
        {
            throw new NotSupportedException();
        }

        public string[] GetLocalizedStrings(string key)
        {
            return new [] { m_localizationAsset.GetLocalizedString(key) };
        }
    }
}

/*
 * Holds a serialized URL and a cached string array behind the source interface. TryGetData first
 * calls BeginLoadData, which sets the status to Loading. It then returns the cached array only
 * when the status is Ready, and null otherwise.
 */
using UnityEngine;

namespace Assets.Code.Locale.Sources
{
    public class WebSource : TextSource
    {
        [SerializeField]
        private string m_url;

        private LocalizedString[] m_data;

        private LocalizationSourceStatus m_status;

        public override LocalizationSourceStatus TryGetData(out LocalizedString[] data)
        {
            BeginLoadData();

            if (m_status == LocalizationSourceStatus.Ready)
            {
                data = m_data;
                return m_status;
            }

            data = null;
            return m_status;
        }

        private void BeginLoadData()
        {
            m_status = LocalizationSourceStatus.Loading;
        }
    }
}

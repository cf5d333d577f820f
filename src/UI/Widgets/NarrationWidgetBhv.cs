/*
 * Queues the configured narration when its screen starts opening and when it finishes closing,
 * with each hook switched on by its own flag.
 */
using Assets.Code.Audio.Narration;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.UI.Widgets
{
    /// <summary>
    /// Utilizes the <see cref="NarrationMgr"/> to play associated narration when certain things happen.
    /// </summary>
    public class NarrationWidgetBhv : UiScreenWidgetBhv
    {
        [SerializeField]
        private bool m_hasOnScreenOpenNarration;

        [SerializeField]
        private SelectionNarrationType m_onScreenOpenNarrationType;

        [SerializeField]
        private string[] m_onScreenOpenNarrationTags;

        [SerializeField]
        private bool m_hasOnScreenCloseNarration;

        [SerializeField]
        private SelectionNarrationType m_onScreenCloseNarrationType;

        [SerializeField]
        private string[] m_onScreenCloseNarrationTags;

        public override void OnScreenOpenStart()
        {
            base.OnScreenOpenStart();

            if (m_hasOnScreenOpenNarration)
            {
                // The tags are copied into a new list, or passed as null when the array is null or
                // empty; the selection type is cast to NarrationType by underlying value, so the
                // two enums must match value for value.
                IReadOnlyList<string> dynamicTags = !ArrayUtils.IsNullOrEmpty(m_onScreenOpenNarrationTags)
                    ? new List<string>(m_onScreenOpenNarrationTags)
                    : null;

                NarrationMgr.Instance.Queue((NarrationType)m_onScreenOpenNarrationType, dynamicTags);
            }
        }

        public override void OnScreenCloseCompleted()
        {
            base.OnScreenCloseCompleted();

            // Works like the open hook but runs after the base close handling and uses the close
            // settings.
            if (m_hasOnScreenCloseNarration)
            {
                IReadOnlyList<string> dynamicTags = !ArrayUtils.IsNullOrEmpty(m_onScreenCloseNarrationTags)
                    ? new List<string>(m_onScreenCloseNarrationTags)
                    : null;

                NarrationMgr.Instance.Queue((NarrationType)m_onScreenCloseNarrationType, dynamicTags);
            }
        }
    }
}

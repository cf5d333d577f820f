/*
 * Debug screen that lists every loaded event path containing "/vo/" in a paged list and queues the
 * matching narration entry when one is clicked. OnScreenOpenStart collects the names. The paged
 * list then calls OnItemPopulate and OnItemRecycle as rows are shown and reused.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets.Code.Audio.Banks;
using Assets.Code.Audio.Narration;
using Assets.Code.Data;
using Assets.Code.UI.Widgets;
using Object = UnityEngine.Object;

namespace Assets.Code.Audio
{
    public class DebugAudioPlayerWidgetBhv : UiScreenWidgetBhv
    {
        private const string DATA_CONTEXT_KEY_EVENT_NAME = "event_name";

        [SerializeField]
        private PagedListWidgetBhv m_pagedListWidgetBhv;

        private string[] m_eventNames;

        protected override void Awake()
        {
            base.Awake();
        }

        public override void OnScreenOpenStart()
        {
            base.OnScreenOpenStart();

            // The name list is rebuilt on every open, so it matches whatever banks are loaded at
            // that time.
            var loadedNames = new List<string>(AudioBankUtils.GetAllEventNames());
            loadedNames.RemoveAll((str) => !str.Contains("/vo/"));
            m_eventNames = loadedNames.ToArray();

            // The total is set from a post-start callback so that it is applied only after the
            // paged list has started.
            m_pagedListWidgetBhv.AddPostStartCallback(() => {
                m_pagedListWidgetBhv.SetTotalItemCount(m_eventNames.Length);
            });
        }

        /// <summary>
        /// Puts the event name in the row's data context for display and wires a click that looks
        /// up the narration entry by path and queues it. A missing entry logs an error and queues
        /// nothing.
        /// </summary>
        public void OnItemPopulate(GameObject go, int dataIndex)
        {
            var dataContext = go.GetComponent<DataContextBhv>();
            if (dataContext == null)
            {
                RedExternal.RedDebug.LogWarning(Utils.TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"Couldn't get {nameof(DataContextBhv)} for {nameof(DebugAudioPlayerWidgetBhv)} button.",
                    gameObject);
                return;
            }

            string upcomingName = m_eventNames[dataIndex];
            dataContext.SetStringValue(DATA_CONTEXT_KEY_EVENT_NAME, upcomingName);

            var itemBhv = go.GetComponent<UnityEngine.UI.Button>();
            // The listener is added on each populate, so OnItemRecycle must remove it or a reused
            // row would fire more than once.
            itemBhv.onClick.AddListener(() =>
            {
                string evtPath = m_eventNames[dataIndex];
                NarrationEntryDefinition definition = LibraryNarrationEntry.GetEntryByEventPath(evtPath);
                if (definition == null)
                {
                    Debug.LogError($"No {nameof(NarrationEntryDefinition)} exists for \"{evtPath}\".", gameObject);
                    return;
                }

                NarrationMgr narrationMgr = Utils.SingletonMonoBehaviour<NarrationMgr>.Instance;
                narrationMgr.QueueEntry(definition);
            });
        }

        /// <summary>
        /// Clears every click listener so the row can be safely populated again for another index.
        /// </summary>
        public void OnItemRecycle(GameObject go)
        {
            var itemBhv = go.GetComponent<UnityEngine.UI.Button>();
            itemBhv.onClick.RemoveAllListeners();
        }
    }
}

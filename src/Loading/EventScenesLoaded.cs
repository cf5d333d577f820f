using Assets.Code.Events;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace Assets.Code.Loading
{
    /// <summary>
    /// Triggered when a scene has finished loading and haven be marked as the active scene
    /// </summary>
    public class EventScenesLoaded : EventBase
    {
        /// <summary>
        /// Scenes that were loaded together in one request.
        /// </summary>
        public readonly IReadOnlyList<Scene> m_LoadedScenes;
        public readonly bool m_IsAdditiveLoad;

        private EventScenesLoaded(IReadOnlyList<Scene> loadedScenes, bool isAdditiveLoad)
        {
            m_LoadedScenes = loadedScenes;
            m_IsAdditiveLoad = isAdditiveLoad;
        }

        public static void Trigger(IReadOnlyList<Scene> loadedScenes, bool isAdditiveLoad)
        {
            EventManager.TriggerEvent(new EventScenesLoaded(loadedScenes, isAdditiveLoad));
        }
    }
}

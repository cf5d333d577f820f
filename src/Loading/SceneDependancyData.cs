/*
 * Asset describing which extra scenes to load alongside a requested scene. Each dependency entry
 * tests the requested scene against its load condition. Entries that pass contribute those of
 * their scenes that are not already loaded. The requested scene is placed at the front of the
 * result if it isn't in it yet.
 */
using Assets.Code.Utils.Attributes;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Code.Loading
{
    [CreateAssetMenu(menuName = "TalbeVik/Scene Dependancy Data")]
    public class SceneDependancyData : ScriptableObject
    {
        [System.Serializable]
        public class SceneDependency
        {
            public enum LoadConditions
            {
                LoadScenesTogether,
                LoadForAnyExcluding,
                LoadWhenConditionalIsLoaded
            }

            public LoadConditions loadCondition;

            [SerializeField]
            [SceneDropdown]
            List<string> m_scenesToLoad;
            [SerializeField]
            [SceneDropdown]
            List<string> m_conditionalScenes;

            public IReadOnlyList<string> GetScenesToLoad()
            {
                return m_scenesToLoad;
            }

            public IReadOnlyList<string> GetConditionalScenes()
            {
                return m_conditionalScenes;
            }

            /// <summary>
            /// Returns false whenever the application isn't playing, so in edit mode no dependency
            /// applies.
            /// </summary>
            public bool CheckConditions(string currentScene)
            {
                if(!Application.isPlaying)
                {
                    return false;
                }

                switch (loadCondition)
                {
                    // Passes when the current scene is itself one of the scenes this entry loads.
                    case LoadConditions.LoadScenesTogether:

                        for (int i = 0; i < m_scenesToLoad.Count; ++i)
                        {
                            if (m_scenesToLoad[i] == currentScene)
                            {
                                return true;
                            }
                        }
                        break;

                    case LoadConditions.LoadWhenConditionalIsLoaded:

                        // Every conditional scene must be already loaded or be the current scene,
                        // and one that is neither fails the entry. With conditionals A and B and
                        // current scene A, the entry passes only if B is loaded.
                        for(int i = 0; i < m_conditionalScenes.Count; ++i)
                        {
                            Scene sceneNeeded = SceneManager.GetSceneByName(m_conditionalScenes[i]);

                            // The listed name is compared directly, since GetSceneByName on a
                            // scene that is not loaded returns an invalid scene whose name may not match.
                            if(!sceneNeeded.isLoaded && m_conditionalScenes[i] != currentScene)
                            {
                                return false;
                            }
                        }

                        return true;
                    // Passes unless the current scene is among the excluded ones, matched against
                    // the listed scene names.
                    case LoadConditions.LoadForAnyExcluding:

                        for (int i = 0; i < m_conditionalScenes.Count; ++i)
                        {
                            if(m_conditionalScenes[i] == currentScene)
                            {
                                return false;
                            }
                        }

                        return true;

                    default:
                        Debug.LogErrorFormat("No logic for {0} implemented", loadCondition);
                        break;
                }

                return false;

            }
        }
        [SerializeField]
        List<SceneDependency> m_data;

        public string[] GetSceneDependenciesToLoad(string sceneName)
        {
            // The cached list is reused across calls and cleared first; ToArray below hands
            // callers their own copy.
            m_scenesToLoadCached.Clear();

            foreach (SceneDependency sceneDependancy in m_data)
            {
                if(sceneDependancy.CheckConditions(sceneName))
                {
                    IReadOnlyList<string> scenesToLoad = sceneDependancy.GetScenesToLoad();

                    for(int i = 0; i < scenesToLoad.Count; ++i)
                    {
                        Scene sceneToLoad = SceneManager.GetSceneByName(scenesToLoad[i]);
                        // Scenes already loaded are skipped, so only missing ones are requested.
                        if (!sceneToLoad.isLoaded)
                        {
                            m_scenesToLoadCached.Add(scenesToLoad[i]);
                        }
                    }

                }
            }

            // Example: requesting A with an entry set to load scenes together over A and B, both
            // unloaded, yields A, B. If A were already loaded it would be skipped above and
            // inserted here, giving the same A, B.
            if(!m_scenesToLoadCached.Contains(sceneName))
            {
                m_scenesToLoadCached.Insert(0, sceneName);
            }

            return m_scenesToLoadCached.ToArray();
        }

        private List<string> m_scenesToLoadCached = new List<string>();
    }
}

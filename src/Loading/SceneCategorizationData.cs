/*
 * Asset that assigns scenes to categories and derives a load priority for each scene. Lookup maps
 * are filled in OnEnable from the serialized list, so queries reflect what that list held when the
 * asset was enabled. Unknown scenes get SceneCategories.Unknown and the fallback priority.
 */
using Assets.Code.Utils.Attributes;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Loading
{
    [CreateAssetMenu(menuName = "TalbeVik/Scene Categorization Data")]
    public class SceneCategorizationData : ScriptableObject
    {
        [Serializable]
        public class SceneCategory
        {
            [SerializeField]
            private SceneCategories m_category = default(SceneCategories);
            [SerializeField]
            [SceneDropdown]
            private List<string> m_scenes = null;

            public SceneCategories category { get { return m_category; } }

            public System.Collections.Generic.IReadOnlyList<string> GetScenes()
            {
                return m_scenes;
            }
        }

        [SerializeField]
        private List<SceneCategory> m_data = new List<SceneCategory>();

        private Dictionary<string, SceneCategories> m_sceneToCategoryMap = new Dictionary<string, SceneCategories>();
        private Dictionary<string, int> m_sceneToPriorityMap = new Dictionary<string, int>();
        private int m_maxPriority = 0;

        private void OnEnable()
        {
            foreach (SceneCategory sceneCategory in m_data)
            {
                // Priorities start at the category's enum value times 100 and rise by one per
                // scene in listed order, so a category of value 2 with three scenes gives 200, 201
                // and 202. A scene listed twice keeps the later entry.
                int priority = ((int)sceneCategory.category) * 100;
                foreach (string scene in sceneCategory.GetScenes())
                {
                    m_sceneToCategoryMap[scene] = sceneCategory.category;
                    m_sceneToPriorityMap[scene] = priority++;
                }
                // After the loop this holds the value one past the last scene of the last category
                // in m_data, e.g. 203 above, and it serves as the priority for unlisted scenes.
                m_maxPriority = priority;
            }
        }

        public SceneCategories GetCategoryForScene(string sceneName)
        {
            if (m_sceneToCategoryMap.ContainsKey(sceneName))
            {
                return m_sceneToCategoryMap[sceneName];
            }

            return SceneCategories.Unknown;
        }

        public int GetPriorityForScene(string sceneName)
        {
            int priority = m_maxPriority;
            if(m_sceneToPriorityMap.ContainsKey(sceneName))
            {
                priority = m_sceneToPriorityMap[sceneName];
            }

            return priority;
        }
    }
}

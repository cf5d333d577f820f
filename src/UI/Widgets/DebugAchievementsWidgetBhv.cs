/*
 * Debug screen that lists each achievement with its id, progress, completion state and an unlock
 * button. On open, it returns every existing row to the pool and spawns one row per achievement
 * from AchievementsMgr, in the manager's order. Rows are addressed by their child index under the
 * scroll content, and within a row by fixed child slots: 0 name, 1 progress, 2 completion, 3
 * unlock button. The unlock button queues an unlock for the id shown in that row's name label,
 * then refreshes that row's completion text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Assets.Code.Achievements;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Library;
using Assets.Code.Profile;
using Assets.Code.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI.Widgets
{
    /// <summary>
    /// A snapshot of one row's achievement id and its completion state for the current profile,
    /// taken when the list is built.
    /// </summary>
    [Serializable]
    public class DebugAchievementDisplayInfo
    {
        public readonly string m_defId;
        public readonly bool m_isComplete;

        public DebugAchievementDisplayInfo(string defId, bool isComplete)
        {
            m_defId = defId;
            m_isComplete = isComplete;
        }
    }

    public class DebugAchievementsWidgetBhv : UiScreenWidgetBhv
    {
        [SerializeField] private ScrollRect m_scrollRect = null;
        [SerializeField] private GameObjectPoolBhv m_achievementPoolBhv = null;

        /// <summary>
        /// Rows are the children of the scroll content. Spacing is read from the content's
        /// VerticalLayoutGroup every time it is used.
        /// </summary>
        private RectTransform ListTransform => m_scrollRect.content;
        private float ListSpacing => ListTransform.GetComponent<VerticalLayoutGroup>().spacing;


        protected override void Awake()
        {
            base.Awake();
        }

        public override void OnScreenOpenStart()
        {
            base.OnScreenOpenStart();
            RecycleAllEntries();
            Populate();
        }

        private Transform GetAchievementTransform(int index)
        {
            // An out-of-range index logs and returns null. Callers use the result directly, so
            // every index passed in must name an existing row.
            if (index < 0 || index >= ListTransform.childCount)
            {
                Debug.LogError($"Debug achievement entry index \"{index}\" out of range.", gameObject);
                return null;
            }

            return ListTransform.GetChild(index);
        }

        /// <summary>
        /// childIndex selects a fixed slot in the row prefab, and the requested component must sit
        /// on that child.
        /// </summary>
        private T GetComponentAtAchievementChildIndex<T>(int achievementIndex, int childIndex)
        {
            return GetAchievementTransform(achievementIndex).GetChild(childIndex).GetComponent<T>();
        }

        private TextMeshProUGUI GetAchievementNameUGUI(int index)
        {
            return GetComponentAtAchievementChildIndex<TextMeshProUGUI>(index, 0);
        }

        private TextMeshProUGUI GetAchievementProgressUGUI(int index)
        {
            return GetComponentAtAchievementChildIndex<TextMeshProUGUI>(index, 1);
        }

        private TextMeshProUGUI GetAchievementIsCompleteUGUI(int index)
        {
            return GetComponentAtAchievementChildIndex<TextMeshProUGUI>(index, 2);
        }

        private Button GetAchievementUnlockButton(int index)
        {
            return GetComponentAtAchievementChildIndex<Button>(index, 3);
        }

        private void Populate()
        {
            ProfileInstance currentProfile = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile();
            IReadOnlyList<AchievementInstance> achievements = SingletonMonoBehaviour<AchievementsMgr>.Instance.Achievements;

            // achievementIndex doubles as the row index. This holds because all rows were recycled
            // just before, and each spawn adds the next child.
            for (int achievementIndex = 0; achievementIndex < achievements.Count; ++achievementIndex)
            {
                AchievementInstance achievement = achievements[achievementIndex];
                DebugAchievementDisplayInfo displayInfo = new DebugAchievementDisplayInfo(
                    defId: achievement.m_defId,
                    isComplete: achievement.IsAchievedLocally(currentProfile)
                );
                AddAchievement(achievementIndex, displayInfo);
            }
        }

        private void RecycleAllEntries()
        {
            // Walks backwards so that recycling, if it detaches a child, does not shift the
            // indexes still to be visited.
            for (int i = ListTransform.childCount - 1; i >= 0; --i)
            {
                Transform achievementTransform = ListTransform.GetChild(i);

                // Remove all listeners so we don't dupe on reopen.
                GetAchievementUnlockButton(i).onClick.RemoveAllListeners();
                m_achievementPoolBhv.Recycle(achievementTransform.gameObject);
            }
        }

        private void AddAchievement(int index, DebugAchievementDisplayInfo displayInfo)
        {
            // Spawn parents the new row under the list. The getters below then expect to find it
            // at child position index.
            m_achievementPoolBhv.Spawn(ListTransform);
            GetAchievementNameUGUI(index).text = displayInfo.m_defId;
            SetAchievementProgressText(index, displayInfo.m_defId);
            SetAchievementIsCompleteText(index, displayInfo.m_isComplete);
            // The lambda captures its own index parameter, so each row's button keeps its row
            // number. RecycleAllEntries removes these listeners before the next population.
            GetAchievementUnlockButton(index).onClick.AddListener(() => OnAchievementUnlockButtonClicked(index));
            ResizeListHeight();
        }

        private void SetAchievementProgressText(int index, string achievementDefId)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Progress: ");

            AchievementsMgr achievementsMgr = SingletonMonoBehaviour<AchievementsMgr>.Instance;
            AchievementDefinition achievementDef = SingletonMonoBehaviour<Library<string, AchievementDefinition>>.Instance.GetLibraryElement(achievementDefId);
            AchievementProgressType progressType = achievementDef.ProgressType;

            // NONE shows "n/a", INT shows a count such as 3/10, and FLOAT shows two decimals such
            // as 0.50/1.00. An unhandled type logs and leaves the progress label unchanged.
            if (progressType == AchievementProgressType.NONE)
            {
                sb.Append("n/a");
            }
            else if (progressType == AchievementProgressType.INT)
            {
                int progressInt = achievementsMgr.GetAchievementProgressInt(achievementDef);
                sb.Append($"{progressInt}/{achievementDef.TargetInt}");
            }
            else if (progressType == AchievementProgressType.FLOAT)
            {
                float progressFloat = achievementsMgr.GetAchievementProgressFloat(achievementDef);
                sb.Append($"{progressFloat:0.00}/{achievementDef.TargetFloat:0.00}");
            }
            else
            {
                Debug.LogError($"{nameof(SetAchievementProgressText)}() unhandled {nameof(AchievementProgressType)} \"{progressType}\".", gameObject);
                return;
            }

            GetAchievementProgressUGUI(index).text = sb.ToString();
        }

        private void SetAchievementIsCompleteText(int index, bool isComplete)
        {
            TextMeshProUGUI text = GetAchievementIsCompleteUGUI(index);

            if (isComplete)
            {
                text.text = "COMPLETE";
                text.color = Color.green;
            }
            else
            {
                text.text = "INCOMPLETE";
                text.color = Color.red;
            }
        }

        private void ResizeListHeight()
        {
            RectTransform listTransform = ListTransform;
            // The first row's height is used for every row. For example, rows 40 high with spacing
            // 10 and five rows give a height of (40 + 10) * 5 = 250. At least one row must exist,
            // which AddAchievement ensures by spawning before resizing.
            float entrySizeY = listTransform.GetChild(0).transform.As<RectTransform>().sizeDelta.y;
            listTransform.sizeDelta =
                new Vector2(listTransform.sizeDelta.x, (entrySizeY + ListSpacing) * listTransform.childCount);
        }

        private void OnAchievementUnlockButtonClicked(int index)
        {
            AchievementsMgr achievementsMgr = SingletonMonoBehaviour<AchievementsMgr>.Instance;
            // The id is read from the row's name label, which AddAchievement set to the definition
            // id.
            string defId = GetAchievementNameUGUI(index).text;
            achievementsMgr.QueueAchievementUnlock(defId);

            // Update complete display.
            ProfileInstance currentProfile = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile();
            // Completion is read right after queuing, so the row shows COMPLETE only if the queued
            // unlock already counts as achieved locally for the current profile.
            AchievementInstance achievementInstance = achievementsMgr.FindAchievementInstance(defId);
            SetAchievementIsCompleteText(index, achievementInstance.IsAchievedLocally(currentProfile));
        }
    }
}

using Assets.Code.Audio;
using Assets.Code.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    /// <summary>
    /// A tab group manager to assist with setting up tabbed menus. The TabGroupBhv controls the activation of the
    /// button that switches between pages and the page control of the pages themselves. A highlight/indicator
    /// canvas group may be specified (its alpha value will be either 1/0 to indicate if its associated
    /// tab page is open). A click sound is played when a tab that is not already open is selected.
    /// </summary>
    public class TabGroupBhv : MonoBehaviour
    {
        [Serializable]
        private class TabPageAssociation
        {
            public Button button;
            public GameObject page;
            public CanvasGroup highlightCanvasGroup;
            public UnityEvent callback;
        }

        [SerializeField, Tooltip("Sets association between tab pages and the buttons that make them visible")]
        private List<TabPageAssociation> m_tabs = null;

        private int m_activeIndex;
        public int Count { get; private set; }

        private void Start()
        {
            // All pages start hidden and the first tab opens. This needs at least one entry, or
            // m_tabs[0] throws.
            foreach (var tab in m_tabs) {
                tab.page.SetActive(false);
            }
            // The first tab is opened directly, without its callback or the click sound.
            SetTabActive(m_tabs[0], true);
            AddListeners();
            // Count is set only in Start, so it reads 0 until then.
            Count = m_tabs.Count;
        }

        private void AddListeners()
        {
            var i = 0;
            foreach (var tab in m_tabs) {
                // Each index is copied per pass so every listener keeps its own index, not the
                // final loop value.
                var index = i;
                tab.button?.onClick.AddListener(() => {
                    HandleTabButtonClick(index);
                });
                i++;
            }
        }

        /// <summary>
        /// Callback for specifying the active tab page when a tab button is pressed.
        /// </summary>
        public void HandleTabButtonClick(int buttonIndex)
        {
            for (var i = 0; i < m_tabs.Count; i++) {

                var tab = m_tabs[i];

                if (i == buttonIndex) {
                    // The sound plays only when the page is not yet open. The callback runs on
                    // every click, even for the open tab.
                    if (!tab.page.activeInHierarchy) {
                        SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.TabClick);
                    }
                    tab.callback?.Invoke();
                    SetTabActive(tab, true);
                }
                else {
                    SetTabActive(tab, false);
                }

            }                      
        }

        private void SetTabActive(TabPageAssociation tabPageAssociation, bool setActive)
        {
            if (setActive) {
                // IndexOf finds the first matching entry, so the same association listed twice
                // always resolves to its first index.
                m_activeIndex = m_tabs.IndexOf(tabPageAssociation);
            }

            tabPageAssociation.page?.SetActive(setActive);

            var highlightCanvasGroup = tabPageAssociation.highlightCanvasGroup;
            if (highlightCanvasGroup != null) {
                highlightCanvasGroup.alpha = setActive ? 1 : 0;
            }
        }

        /// <summary>
        /// Unlike the overload above, this sets the active index even when deactivating. The paging
        /// methods rely on that, then set it again.
        /// </summary>
        private void SetTabActive(int index, bool setActive)
        {
            m_activeIndex = index;
            var tabPageAssociation = m_tabs[index];

            tabPageAssociation.page?.SetActive(setActive);

            var highlightCanvasGroup = tabPageAssociation.highlightCanvasGroup;
            if (highlightCanvasGroup != null) {
                highlightCanvasGroup.alpha = setActive ? 1 : 0;
            }
        }

        public void SetNextTabActive()
        {
            // Paging wraps: past the last tab goes to the first. These paths skip the tab callback
            // and the click sound.
            SetTabActive(m_activeIndex, false);

            m_activeIndex++;
            if (m_activeIndex >= m_tabs.Count) {
                m_activeIndex = 0;
            }

            SetTabActive(m_activeIndex, true);
        }

        public void SetPrevTabActive()
        {
            // Going back from the first tab wraps to the last one.
            SetTabActive(m_activeIndex, false);

            m_activeIndex--;
            if (m_activeIndex < 0) {
                m_activeIndex = m_tabs.Count - 1;
            }

            SetTabActive(m_activeIndex, true);
        }
    }
}

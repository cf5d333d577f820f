/*
 * Lights up story chapter markers up to the current chapter: Init gives each earlier or current
 * chapter the active outline colour and a visible fill, and greys out the rest.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Assets.Code.UI.Widgets;

namespace Assets.Code.UI.Story
{
    public class HeroStoryChapterIndicatorBhv : UiScreenWidgetBhv
    {
        [SerializeField]
        private Color m_outlineInactiveColour;
        [SerializeField]
        private Color m_outlineActiveColour;

        [SerializeField]
        private List<Image> m_chapterOutlines;

        [SerializeField]
        private List<Image> m_chapterFills;

        /// <summary>
        /// Loops over m_chapterFills, so m_chapterOutlines needs at least as many entries. Example:
        /// with four chapters and chapterIndex 1, indices 0 and 1 are active and 2 and 3 are
        /// inactive; a negative index leaves every chapter inactive.
        /// </summary>
        public void Init(int chapterIndex)
        {
            for (int i = 0; i < m_chapterFills.Count; i++)
            {
                if (i <= chapterIndex)
                {
                    m_chapterOutlines[i].color = m_outlineActiveColour;
                    m_chapterFills[i].enabled = true;
                }
                else
                {
                    m_chapterOutlines[i].color = m_outlineInactiveColour;
                    m_chapterFills[i].enabled = false;
                }
            }
        }
    }
}

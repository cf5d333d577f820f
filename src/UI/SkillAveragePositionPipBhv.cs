/*
 * Shows a fill level by scaling every listed fill transform uniformly by the given fraction, so
 * 0.5 draws each one at half size and 0 shrinks them to nothing.
 */
using Assets.Code.UI.Elements;
using Assets.Code.UI.Widgets;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.UI
{
    public class SkillAveragePositionPipBhv : UiBaseBhv
    {
        [SerializeField]
        private List<RectTransform> m_fillTransforms = new List<RectTransform>();

        protected override void Awake()
        {
            base.Awake();
        }

        public void Populate(float fillPercent)
        {
            foreach (RectTransform fill in m_fillTransforms)
            {
                fill.localScale = Vector2.one * fillPercent;
            }
        }
    }
}

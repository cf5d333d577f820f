/*
 * Draws a skill's launch and target positions as two rows of icons, with link bars between
 * neighbouring icons. Init must run first: it builds the launch row at the container's position
 * and the target row to its right. In each group, the links come first among the children and the
 * icons follow. PopulateSkillPositionGroups then uses the skill's rank info to choose which rows
 * to show, sets each icon's sprite, colour and highlight child, and shows or hides each link. The
 * count helpers at the end work out a group's link count from its child count, so the icons can be
 * found after the links.
 */
using Assets.Code.Actor;
using Assets.Code.Skill;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.UI;

using Debug = RedExternal.RedDebug;

namespace Assets.Code.UI
{
    /// <summary>
    /// Visualizes the targeting shape for launch and target skill positions in a form somewhat resembling a bar chart.
    /// </summary>
    public class SkillPositionUiBhv : MonoBehaviour
    {
        /// <summary>
        /// m_skillPositionMaxIconCount sets both the icons per group and, one fewer, the links per
        /// group; the rank arrays are indexed against it.
        /// </summary>
        [Header("Combat Interface - Skill Info")]

        [SerializeField, Tooltip("Total number of skill position icons per group.")] 
        private int m_skillPositionMaxIconCount = 0;
        [SerializeField, Tooltip("Width of each skill position icon.")]
        private float m_skillPositionIconWidth = 0;
        [SerializeField, Tooltip("Height of each skill position icon.")]
        private float m_skillPositionIconHeight = 0;
        [SerializeField, Tooltip("Height of each skill position link.")]
        private float m_skillPositionLinkHeight = 0;
        [SerializeField, Tooltip("Spacing between each skill position icon (can be negative).")]
        private float m_skillPositionIconSpacing = 0;
        [SerializeField, Tooltip("Spacing between each skill position group (can be negative).")]
        private float m_skillPositionGroupSpacing = 0;
        [SerializeField, Tooltip("Color for empty skill position icon.")]
        private Color m_skillPositionIconColorEmpty = Color.white;
        [SerializeField, Tooltip("Color for launch skill position icon.")]
        private Color m_skillPositionIconColorLaunch = Color.white;
        [SerializeField, Tooltip("Color for target skill position icon.")]
        private Color m_skillPositionIconColorTarget = Color.white;
        [SerializeField, Tooltip("Color for friendly target skill position icon.")]
        private Color m_skillPositionIconColorFriendlyTarget = Color.white;
        [SerializeField, Tooltip("Prefab for each skill position icon group.")]
        private GameObject m_skillPositionGroupPrefab = null;
        [SerializeField, Tooltip("Prefab for each skill position icon.")]
        private GameObject m_skillPositionIconPrefab = null;
        [SerializeField, Tooltip("Prefab for filling the gap between skill position icons.")]
        private GameObject m_skillPositionLinkPrefab = null;
        [SerializeField, Tooltip("Icon for empty skill position.")]
        private Sprite m_skillPositionIconSpriteEmpty = null;
        [SerializeField, Tooltip("Icon for active skill position.")]
        private Sprite m_skillPositionIconSpriteActive = null;
        [SerializeField, Tooltip("Container for launch skill position icon groups.")]
        private GameObject m_skillPositionGroups = null;


        /// <summary>
        /// Both groups are null until Init builds them, and PopulateSkillPositionGroups
        /// dereferences both.
        /// </summary>
        private GameObject m_skillPositionGroupLaunch = null;
        private GameObject m_skillPositionGroupTarget = null;


        /// <summary>
        /// Creates only the groups that are still missing. The target row starts to the right of
        /// the shared origin by the width of the launch row's world-space child bounds plus the
        /// group spacing. If those bounds can't be read, an error is logged and no target row is
        /// made.
        /// </summary>
        public void Init()
        {
            var groupOrigin = (Vector2)m_skillPositionGroups.transform.position;

            if (m_skillPositionGroupLaunch == null) {
                m_skillPositionGroupLaunch = CreateSkillPositionGroup(groupOrigin, hasLinks: true);
            }

            if (m_skillPositionGroupTarget == null) {
                if (!((RectTransform)m_skillPositionGroupLaunch.transform).TryGetChildrenWorldBoundingBox(out var launchGroupTransformBounds)) {
                    UnityEngine.Debug.LogError("Could not get launchGroupTransform bounding box of children.", gameObject);
                    return;
                }
                var targetGroupOrigin = groupOrigin + new Vector2(launchGroupTransformBounds.width + m_skillPositionGroupSpacing, 0);
                m_skillPositionGroupTarget = CreateSkillPositionGroup(targetGroupOrigin, hasLinks: true);
            }
        }

        /// <summary>
        /// Creates a skill position icon group.
        /// </summary>
        /// <returns>The group GameObject that was created.</returns>
        private GameObject CreateSkillPositionGroup(Vector2 groupOrigin, bool hasLinks)
        {
            var groupGO = Instantiate(m_skillPositionGroupPrefab);
            groupGO.SetParent(m_skillPositionGroups, preserveWorldPosition: false);
            // The world position is set after parenting with preserveWorldPosition false;
            // assigning the Vector2 origin sets z to 0.
            groupGO.transform.position = groupOrigin;

            if (hasLinks) {
                // There is one link per gap between icons, so max−1 links, and none when max is 0
                // or 1. Links are created before icons, which puts them first among the group's
                // children.
                for (int i = (m_skillPositionMaxIconCount - 1), linkIndex = 0; linkIndex < i; linkIndex++) {
                    var skillLinkGO = Instantiate(m_skillPositionLinkPrefab);
                    skillLinkGO.SetParent(groupGO, preserveWorldPosition: false);
                    var skillLinkX = m_skillPositionIconWidth * 0.5f + ((m_skillPositionIconWidth + m_skillPositionIconSpacing) * linkIndex);
                    // skillLinkX cancels out, so every link is w+s wide and is centred half that
                    // width past skillLinkX. Example with w=40 and s=10, link 1: skillLinkX is
                    // 20+50=70, the width is 50 and the x is 95. That is halfway between 70 and
                    // 120, which are half an icon width past icons 1 (x 50) and 2 (x 100).
                    var skillLinkWidth = skillLinkX + m_skillPositionIconSpacing + m_skillPositionIconWidth - skillLinkX;
                    var skillLinkRectTransform = skillLinkGO.transform as RectTransform;
                    skillLinkRectTransform.sizeDelta = new Vector2(skillLinkWidth, m_skillPositionLinkHeight);
                    var skillLinkPosX = skillLinkX + skillLinkWidth * 0.5f;
                    skillLinkRectTransform.localPosition = new Vector2(skillLinkPosX, skillLinkRectTransform.localPosition.y);
                }
            }

            for (int i = 0, max = m_skillPositionMaxIconCount; i < max; i++) {
                var skillIconGO = Instantiate(m_skillPositionIconPrefab);
                skillIconGO.SetParent(groupGO, preserveWorldPosition: false);
                var skillIconRectTransform = skillIconGO.transform as RectTransform;
                // Icon i sits (w+s)·i from the group origin, so a negative spacing makes icons
                // overlap.
                var skillIconPosX = (m_skillPositionIconWidth + m_skillPositionIconSpacing) * i;
                skillIconRectTransform.localPosition = new Vector2(skillIconPosX, skillIconRectTransform.localPosition.y);
                skillIconRectTransform.sizeDelta = new Vector2(m_skillPositionIconWidth, m_skillPositionIconHeight);
            }

            return groupGO;
        }


        /// <summary>
        /// Populates the skill position icon groups based on the given skill.
        /// </summary>
        public void PopulateSkillPositionGroups(ActorDataSkill actorDataSkill)
        {
            // Move and pass skills show no positions, so both rows are hidden.
            if (actorDataSkill.IsMoveSkill || actorDataSkill.IsPassSkill) {
                m_skillPositionGroupTarget.SetActive(false);
                m_skillPositionGroupLaunch.SetActive(false);
                return;
            } else {
                m_skillPositionGroupTarget.SetActive(true);
                m_skillPositionGroupLaunch.SetActive(true);
            }

            // On failure both rows stay active but keep whatever they showed before.
            if (!SkillDescription.TryGetRankInfo(actorDataSkill, m_skillPositionMaxIconCount, 
                out bool isGroupFlipped, out bool[] launchPositionRankActiveData, 
                out bool[] targetPositionRankActiveData, out bool[] launchGroupLinkData)) {
                Debug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG, "Couldn't get rank info for skill.", gameObject);
                return;
            }

            var launchColor = m_skillPositionIconColorLaunch;
            // The launch row is always read from the end; only the target row follows
            // isGroupFlipped.
            var launchGroupFlipped = true;
            var targetGroupFlipped = isGroupFlipped;

            var targetColor = m_skillPositionIconColorTarget;

            if (ArrayUtils.Contains(targetPositionRankActiveData, true)) {
                // With a flipped target, the target row is hidden. The target ranks instead switch
                // on the highlight children of the launch icons, and the launch links take the
                // friendly-target colour.
                if (isGroupFlipped) {
                    m_skillPositionGroupTarget.SetActive(false);

                    // just populate launch
                    populateGroup(m_skillPositionGroupLaunch, launchPositionRankActiveData, launchColor, launchGroupFlipped, targetPositionRankActiveData);
                    populateGroupLinks(m_skillPositionGroupLaunch, launchGroupLinkData, m_skillPositionIconColorFriendlyTarget, launchGroupFlipped);
                }
                else {
                    m_skillPositionGroupTarget.SetActive(true);

                    // These all-false arrays mean no highlight child is shown and every launch
                    // link is hidden. The target row gets the link data, drawn in the target
                    // colour.
                    var highlightTargetRankActiveData = new bool[m_skillPositionMaxIconCount];
                    var launchGroupHighlightLinkData = new bool[m_skillPositionMaxIconCount - 1];

                    populateGroup(m_skillPositionGroupLaunch, launchPositionRankActiveData, launchColor, launchGroupFlipped, highlightTargetRankActiveData);
                    populateGroupLinks(m_skillPositionGroupLaunch, launchGroupHighlightLinkData, m_skillPositionIconColorFriendlyTarget, launchGroupFlipped);

                    populateGroup(m_skillPositionGroupTarget, targetPositionRankActiveData, targetColor, targetGroupFlipped, highlightTargetRankActiveData);
                    populateGroupLinks(m_skillPositionGroupTarget, launchGroupLinkData, targetColor, targetGroupFlipped);
                }
            }
            else {
                var highlightTargetRankActiveData = new bool[m_skillPositionMaxIconCount];

                // displays no target visuals, only launch
                populateGroup(m_skillPositionGroupLaunch, launchPositionRankActiveData, launchColor, launchGroupFlipped, highlightTargetRankActiveData);
                populateGroupLinks(m_skillPositionGroupLaunch, launchGroupLinkData, m_skillPositionIconColorFriendlyTarget, launchGroupFlipped);

                m_skillPositionGroupTarget.SetActive(false);
            }

            // Icons follow the links in child order, so the display index starts at the link
            // count. A flipped row reads ranks from the end: with 4 ranks, slot 0 reads rank 3.
            // activeRanks needs at least max entries, and highlightedRanks must contain every
            // index that is read.
            void populateGroup(GameObject groupGO, bool[] activeRanks, Color activeColor, bool flipped, bool[] highlightedRanks)
            {
                var linkCount = GetSkillPositionGroupLinkCount(groupGO);
                for (int displayIdx = linkCount, max = linkCount + m_skillPositionMaxIconCount; displayIdx < max; displayIdx++) {
                    var slotIdx = displayIdx - linkCount;

                    var rankActiveIndex = !flipped ?
                        slotIdx :
                        activeRanks.Length - 1 - slotIdx;

                    var rankIsActive = activeRanks[rankActiveIndex];

                    var iconGO = groupGO.transform.GetChild(displayIdx).gameObject;
                    Sprite activeIcon;
                    Color iconColor;
                    if (rankIsActive) {
                        activeIcon = m_skillPositionIconSpriteActive;
                        iconColor = activeColor;
                    }
                    else {
                        activeIcon = m_skillPositionIconSpriteEmpty;
                        iconColor = m_skillPositionIconColorEmpty;
                    }
                    
                    //short term solution to highlight the 'hit' rank visually
                    if (iconGO.transform.childCount > 0)
                    {
                        // Only icons that have a child get a highlight, and that first child is
                        // shown exactly when highlightedRanks is true at the same rank index.
                        if (highlightedRanks[rankActiveIndex])
                        {
                            iconGO.transform.GetChild(0).gameObject.SetActive(true);
                        }
                        else
                        {
                            iconGO.transform.GetChild(0).gameObject.SetActive(false);
                        }
                    }
                    

                    setIconAppearance(iconGO, activeIcon, iconColor);
                }
            }

            // Links are children 0 to linkCount−1. When flipped, childCount − 1 − iconCount −
            // displayIdx equals linkCount − 1 − displayIdx; with 4 icons and 3 links (7 children),
            // link 0 reads entry 2. A link is shown only when its entry is true, but its colour is
            // set either way.
            void populateGroupLinks(GameObject groupGO, bool[] activeRankMultiHits, Color linkColor, bool isFlipped)
            {
                var iconCount = GetSkillPositionGroupIconCount(groupGO);
                for (int displayIdx = 0, max = displayIdx + GetSkillPositionGroupLinkCount(groupGO); displayIdx < max; displayIdx++) {
                    var rankActiveIndex = !isFlipped ?
                        displayIdx :
                        groupGO.transform.childCount - 1 - iconCount - displayIdx;

                    var multiHit = activeRankMultiHits[rankActiveIndex];

                    var linkGO = groupGO.transform.GetChild(displayIdx).gameObject;
                    linkGO.SetActive(multiHit);

                    setLinkAppearance(linkGO, linkColor);
                }
            }

            void setIconAppearance(GameObject iconGO, Sprite icon, Color color)
            {
                var img = iconGO.GetComponent<Image>();
                img.sprite = icon;
                img.color = color;
            }

            void setLinkAppearance(GameObject linkGO, Color color)
            {
                linkGO.GetComponent<Image>().color = color;
            }
        }
        
        

        /// <summary>
        /// groupGO is ignored, because every group is built with the configured max icon count.
        /// </summary>
        private int GetSkillPositionGroupIconCount(GameObject groupGO)
        {
            return m_skillPositionMaxIconCount;
        }

        private bool SkillPositionGroupHasLinks(GameObject groupGO)
        {
            // A group has links exactly when it has more children than icons, which holds while
            // its children are the ones CreateSkillPositionGroup made.
            return groupGO.transform.childCount > m_skillPositionMaxIconCount;
        }

        private int GetSkillPositionGroupLinkCount(GameObject groupGO)
        {
            // Returns max−1 when links exist, otherwise 0; the local functions use it as the
            // offset into the child list.
            return SkillPositionGroupHasLinks(groupGO) ? GetSkillPositionGroupIconCount(groupGO) - 1 : 0;
        }
    }
}

/*
 * Lays out child ActorSpacingElements in a row along this transform's local depth axis, separated
 * by a configurable gap, and keeps them in place as elements, spacing or position change. Elements
 * report changes through OnElementDirty, which sets a dirty flag. LateUpdate then runs one
 * DoLayout; if only the anchor moved under a TeamLayoutOverrideBhv, it shifts the elements by that
 * delta instead. DoLayout sorts elements by rank, writes that order back to sibling indices and
 * places each active element in turn. Timeline control and the after-skill hook restore the
 * spacing and position captured in Start.
 */
using Assets.Code.Events;
using Assets.Code.Skill;
using Assets.Code.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Timeline;

namespace Assets.Code.Combat.Presentation
{
    [ExecuteInEditMode]
    [AddComponentMenu("TalbeVik/Combat/Actor Spacing Layout")]
    public class ActorSpacingLayout : MonoBehaviour, ILayoutOffset, ITimeControl, IOnSkillPresentation
    {
        /// <summary>
        /// Sets where the row is anchored. Front starts at the layout position; Center and Back
        /// move the start forward by half or all of the row's total length.
        /// </summary>
        public enum LayoutOrigin
        {
            Front,
            Center,
            Back
        }

        /// <summary>
        /// Per-source offsets summed by Offset. The y part moves the row start along world forward
        /// before it is converted to local space; the x part moves it along local forward
        /// afterwards.
        /// </summary>
        Dictionary<object, Vector2> m_RegisteredOffsets = new Dictionary<object, Vector2>();

        
        [Tooltip("Spacing between actors")]
        [SerializeField]
        float m_Spacing = 0.1f;
        [SerializeField]
        bool m_StaticSpacers = false;

        /// <summary>
        /// Set by element changes, offset changes and list rebuilds; LateUpdate clears it after
        /// running one DoLayout.
        /// </summary>
        bool m_IsDirty = true;

        /// <summary>
        /// While this is set, UpdateElements skips its rebuild, so the list is not replaced while
        /// it is being sorted and its members moved.
        /// </summary>
        bool m_IsEditingElements = false;

        bool m_IsTimeControlled = false;

        /// <summary>
        /// Anchor and spacing used by the last layout pass. LateUpdate compares against them to
        /// choose between a full layout, a pure shift or no work.
        /// </summary>
        Vector3 m_LastLayoutPosition = Vector3.one;
        float m_LastSpacing;

        /// <summary>
        /// Captured in Start and restored by ResetSpacing in play mode.
        /// </summary>
        Vector3 m_OriginalPosition = Vector3.zero;
        float m_OriginalSpacing;

        List<ActorSpacingElement> m_Elements = new List<ActorSpacingElement>();


        [SerializeField]
        LayoutOrigin m_layoutOrigin = LayoutOrigin.Front;

        LayoutArea m_LayoutArea = null;
        TeamLayout m_TeamLayout = null;

        [Header("Editor")]
        [SerializeField]
        Color m_GizmoColor = Color.yellow;
        /// <summary>
        /// When set, this supplies Spacing and the anchor position in place of this component's own
        /// values.
        /// </summary>
        TeamLayoutOverrideBhv m_Override;

        public Vector2 Offset
        {
            get
            {
                Vector2 newOffset = Vector2.zero;

                foreach(KeyValuePair<object, Vector2> pair in m_RegisteredOffsets)
                {
                    if(pair.Key != null)
                    {
                        newOffset += pair.Value;
                    }
                }

                return newOffset;
            }
        }

        public TeamLayout TeamLayout
        {
            get
            {
                if(m_TeamLayout == null)
                {
                    m_TeamLayout = GetComponentInParent<TeamLayout>();
                }

                return m_TeamLayout;
            }
        }

        public LayoutArea Area
        {
            get
            {
                // Built here on first use if Start has not run yet; InitializeArea creates it at
                // most once.
                if (m_LayoutArea == null)
                {
                    InitializeArea();
                }

                return m_LayoutArea;
            }
        }

        public float Spacing
        {
            get
            {
                if (m_Override != null)
                    return m_Override.Spacing;

                return m_Spacing;
            }
        }

        void OnEnable()
        {
            UpdateElements();
        }

        void Start()
        {
            // Captured before any runtime change so that ResetSpacing can return to the authored
            // values.
            m_OriginalSpacing = m_Spacing;
            m_OriginalPosition = transform.position;

            InitializeArea();
        }

        void LateUpdate()
        {
            GetCurrentLayoutValues(out float spacing, out Vector3 layoutPosition);

            // A change in spacing, including one coming from the override, forces a full layout
            // even when nothing else is dirty.
            if (spacing != m_LastSpacing)
                m_IsDirty = true;

            if (m_IsDirty)
            {
                DoLayout();
                m_IsDirty = false;
            }
            else if (layoutPosition.Equals(m_LastLayoutPosition) == false)
            {
                Vector3 positionDelta = layoutPosition - m_LastLayoutPosition;
                // Without an override the elements already move with this transform.
                if (m_Override != null)
                {
                    foreach (ActorSpacingElement element in m_Elements)
                    {
                        // The world-space delta is converted to this transform's space because
                        // element positions are local.
                        element.transform.localPosition += transform.InverseTransformVector(positionDelta);
                        element.PositionIsDirty = true;
                    }
                }
                // Updated after the loop, so the last position is refreshed even with no elements.
                m_LastLayoutPosition = layoutPosition;
            }
        }

        void OnTransformChildrenChanged()
        {
            UpdateElements();
        }

        void OnValidate()
        {
            UpdateElements();
        }

        public void OnDrawGizmosSelected()
        {
            Gizmos.color = m_GizmoColor;
            Vector3 size = new Vector3(1f, .1f, 1);
            foreach (ActorSpacingElement element in m_Elements)
            {
                if (element.isActiveAndEnabled)
                {
                    Gizmos.matrix = element.transform.localToWorldMatrix;
                    size.z = element.Width;
                    Gizmos.DrawWireCube(new Vector3(0, 0.05f, element.CenterOffset), size);
                }
            }
        }

        void InitializeArea()
        {
            if (m_LayoutArea == null)
            {
                m_LayoutArea = new LayoutArea(transform, m_StaticSpacers);
            }
        }

        void SortElementsByRank()
        {
            m_Elements.Sort(
                (ActorSpacingElement a, ActorSpacingElement b)
                =>
                {
                    int comparison = 0;
                    // Sort order: active elements before inactive ones; among equal ranks, dirty
                    // before clean; otherwise ascending rank.
                    if (a.isActiveAndEnabled != b.isActiveAndEnabled) //Enabled First
                        comparison = a.isActiveAndEnabled ? -1 : 1; 
                    else if (a.Rank == b.Rank)  
                    {
                        if (a.IsDirty != b.IsDirty)   //Dirty First
                            comparison = a.IsDirty ? -1 : 1;
                    }
                    else
                        comparison = a.Rank - b.Rank;       //Rank smallest first
                    return comparison;
                }
                );

            // Writing the sorted order back to sibling indices means elements without an explicit
            // rank keep this order next time, because their Rank is their sibling index.
            for (int i = 0; i < m_Elements.Count; i++)
            {
                m_Elements[i].transform.SetSiblingIndex(i);
            }
        }

        void ResetSpacing()
        {
            // Only in play mode, so edit-mode use never overwrites the authored spacing or moves
            // the object.
            if (Application.IsPlaying(gameObject))
            {
                m_Spacing = m_OriginalSpacing;
                transform.position = m_OriginalPosition;
            }
        }

        /// <summary>
        /// Call whenever an element changes in a way that affects spacing outside of the element
        /// (positioning inside the element isn't tracked as those elements are expected to be 
        /// exclusively controlled by the element itself)
        /// </summary>
        public void OnElementDirty(ActorSpacingElement element)
        {
            m_IsDirty = true;
            // An element not yet in the list, such as a newly parented child, triggers a rebuild
            // of the list from the children.
            if(m_Elements.Contains(element) == false)
            {
                UpdateElements();
            }
        }

        /// <summary>
        /// Reposition the team to apply spacing, sizes and offsets
        /// </summary>
        [ContextMenu("Do Layout")]
        public void DoLayout()
        {
            // Blocks list rebuilds while sibling indices change during the sort below.
            m_IsEditingElements = true;
            GetCurrentLayoutValues(out float spacing, out Vector3 layoutPosition);
            // Offset.y moves the start along world forward before the point is converted to local
            // space; Offset.x is then added along local forward.
            Vector3 localStart = layoutPosition + Vector3.forward * Offset.y;
            localStart = transform.InverseTransformPoint(localStart);

            Vector3 positionCounter = localStart + Vector3.forward * Offset.x;
            SortElementsByRank();
            foreach (ActorSpacingElement element in m_Elements)
            {
                if (element.isActiveAndEnabled)
                {
                    Vector3 lastPosition = element.transform.localPosition;

                    // Each element is centred half its width behind the counter. Example: spacing
                    // 0.1, two active elements of width 1, zero offsets, start z 0. The first is
                    // placed at z -0.5 and the counter moves to -1.1; the second is placed at -1.6
                    // and the counter moves to -2.7.
                    positionCounter.z -= element.CenterOffset + element.Width * 0.5f;

                    Vector3 newPosition = positionCounter;
                    // The element's own offset moves only that element; the counter ignores it, so
                    // its neighbours keep their places.
                    newPosition.z += element.Offset.x;
                    element.transform.localPosition = newPosition;
                    element.PositionIsDirty = true;

                    // Moves the counter past the second half-width plus the gap. CenterOffset is
                    // subtracted on both sides, so later elements move back by twice its value.
                    positionCounter.z -= element.CenterOffset + element.Width * 0.5f + spacing; ;
                    // Compared after the write, so OnLayout learns whether this pass actually
                    // moved the element.
                    element.OnLayout(lastPosition != element.transform.localPosition);
                }
            }

            m_LastSpacing = spacing;
            m_LastLayoutPosition = layoutPosition;
            m_IsEditingElements = false;
        }

        public ActorSpacingElement GetElementByIndex(int index)
        {
            // Returns null for an index at or past the count. The list is sorted first, so index 0
            // is the lowest-ranked active element.
            if(index >= m_Elements.Count)
            {
                return null;
            }

            // Saving and restoring the flag keeps it set when this is called during a layout pass
            // that is already editing.
            bool wasEditing = m_IsEditingElements;
            m_IsEditingElements = true;
            SortElementsByRank();
            m_IsEditingElements = wasEditing;
            return m_Elements[index];
        }

        public bool IsDirty => m_IsDirty;

        public void SetDirty()
        {
            m_IsDirty = true;
        }

        public void SetOverride(TeamLayoutOverrideBhv overrideBhv)
        {
            m_Override = overrideBhv;
        }

        void UpdateElements()
        {
            if (m_IsEditingElements == false)
            {
                // Includes inactive children and deeper descendants, so disabled elements stay in
                // the list and are sorted behind the active ones.
                ActorSpacingElement[] results = GetComponentsInChildren<ActorSpacingElement>(true);
                m_Elements = new List<ActorSpacingElement>(results);
                m_IsDirty = true;
            }
        }

        void GetCurrentLayoutValues(out float spacing, out Vector3 layoutPosition)
        {
            spacing = m_Spacing;
            layoutPosition = transform.position;

            if (m_Override != null)
            {
                spacing = m_Override.Spacing;
                layoutPosition = m_Override.transform.position;
            }

            // Front needs no adjustment because the row already extends backward from the anchor.
            if (m_layoutOrigin != LayoutOrigin.Front)
            {
                float totalSpacing = 0;
                foreach (ActorSpacingElement element in m_Elements)
                {
                    if (element.isActiveAndEnabled)
                    {
                        totalSpacing += element.Width;
                    }
                }

                // Adds this component's stored spacing, not the override's, once per gap, counting
                // every element including inactive ones. E.g. two active width-1 elements with
                // spacing 0.1 give 2.1.
                totalSpacing += m_Spacing * (m_Elements.Count - 1);

                switch (m_layoutOrigin)
                {
                    case LayoutOrigin.Center:
                        // Subtracting a negative half moves the anchor forward by half the length,
                        // e.g. 1.05, so the backward-running row ends centred on the layout
                        // position.
                        layoutPosition -= transform.forward.normalized * (totalSpacing * -0.5f);
                        break;

                    case LayoutOrigin.Back:
                        // Moves the anchor forward by the full length so that the row ends at the
                        // layout position.
                        layoutPosition += transform.forward.normalized * (totalSpacing * 1f);
                        break;
                }
            }
        }

        public void SetOffset(object source, Vector2 offset)
        {
            if (m_RegisteredOffsets.ContainsKey(source))
            {
                m_RegisteredOffsets[source] = offset;
            }
            else
            {
                m_RegisteredOffsets.Add(source, offset);
            }

            SetDirty();
        }

        public void RemoveOffset(object source)
        {
            m_RegisteredOffsets.Remove(source);
            SetDirty();
        }


        #region ITimeControl
        /// <summary>
        /// Time-driven updates need no work here; layout happens in LateUpdate.
        /// </summary>
        public void SetTime(double time)
        {

        }

        public void OnControlTimeStart()
        {
            // Lays out once when timeline control starts, so the elements begin from fresh
            // positions.
            if(isActiveAndEnabled)
                DoLayout();
            m_IsTimeControlled = true;
        }

        public void OnControlTimeStop()
        {
            ResetSpacing();
            m_IsTimeControlled = false;
        }
        #endregion

        #region ISkillPresentation
        public CombatPresentationRoutine BeforeSkillPresentation(IList<SkillPresentationData> skillPresentations)
        {
            return null;
        }

        public void StartSkillPresentation(IList<SkillPresentationData> skillPresentations, CombatPresentationBhv combatPresentation)
        {
            
        }

        public CombatPresentationRoutine AfterSkillPresentation(IList<SkillPresentationData> skillPresentations)
        {
            // Restores the spacing and position captured in Start once a skill presentation ends;
            // no follow-up routine is returned.
            ResetSpacing();
            return null;
        }
        #endregion
    }
}

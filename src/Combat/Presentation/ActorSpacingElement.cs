/*
 * Marks one child of an ActorSpacingLayout as a slot in its row. It stores a size, an optional
 * rank, an optional width override, a center offset and a set of per-source 2D offsets. When any
 * of these change while the object is active, it tells its parent layout. The parent is looked up
 * lazily from the transform's parent and forgotten when the parent changes. The layout reads
 * Width, Rank, CenterOffset and Offset to place the element, then calls OnLayout, which clears the
 * dirty flag and raises OnUpdate only if the position actually moved.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace Assets.Code.Combat.Presentation
{
    [ExecuteInEditMode]
    [AddComponentMenu("TalbeVik/Combat/Actor Spacing Element")]
    public class ActorSpacingElement : MonoBehaviour, ILayoutOffset
    {
        private ActorSpacingLayout m_ParentLayout;
        /// <summary>
        /// Starts true so a new element counts as needing layout; NotifyLayout and OnDisable set
        /// it, and only OnLayout clears it after the parent has placed the element.
        /// </summary>
        bool m_IsDirty = true;

        //Layout
        [SerializeField]
        int m_Size = 1;
        /// <summary>
        /// Null makes Rank fall back to the sibling index, which the layout's sort rewrites to
        /// match its list order.
        /// </summary>
        int? m_Rank = null;
        float? m_WidthOverride = null;
        [SerializeField]
        float m_CenterOffset;
        public bool PositionIsDirty { get; set; } = true;

        //Offset
        Dictionary<object, Vector2> m_RegisteredOffsets = new Dictionary<object, Vector2>();

        /// <summary>
        /// Inactive elements do not mark the layout dirty. OnDisable therefore notifies the layout
        /// directly, since the object is already inactive in the hierarchy.
        /// </summary>
        void NotifyLayout()
        {
            if (!gameObject.activeInHierarchy)
                return;

            m_IsDirty = true;
            ParentLayout?.OnElementDirty(this);
        }

        /// <summary>
        /// The layout calls this after placing the element; changed is true only when the local
        /// position differs from before, so OnUpdate listeners hear only about real moves.
        /// </summary>
        public void OnLayout(bool changed)
        {
            m_IsDirty = false;

            if(changed)
            {
                OnUpdate?.Invoke(this);
            }
        }

        /// <summary>
        /// Keeps one offset per source object: setting again from the same source replaces that
        /// value instead of adding a second one.
        /// </summary>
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

            NotifyLayout();
        }

        public void RemoveOffset(object source)
        {
            m_RegisteredOffsets.Remove(source);
            NotifyLayout();
        }

        /// <summary>
        /// Width uses this value until ClearSizeOverride. Without it, Width is Size plus Spacing
        /// for each inner gap, e.g. Size 2 with spacing 0.1 gives 2.1. Neither call notifies the
        /// layout.
        /// </summary>
        public void SetWidthOverride(float size)
        {
            m_WidthOverride = size;
        }

        public void ClearSizeOverride()
        {
            m_WidthOverride = null;
        }

        public event Action<ActorSpacingElement> OnUpdate;

        /// <summary>
        /// How much size does this element take up in the layout
        /// </summary>
        public float Width => m_WidthOverride ?? (m_Size * 1f) + (ParentLayout.Spacing * (m_Size - 1));

        public float CenterOffset
        {
            get => m_CenterOffset;
            set
            {
                m_CenterOffset = value;
                NotifyLayout();
            }
        }

        /// <summary>
        /// How much space in the layout this element takes up
        /// </summary>
        public int Size
        {
            get => m_Size;

            set
            {
                m_Size = value;
                NotifyLayout();
            }
        }

        public Vector2 Offset
        {
            get
            {
                Vector2 newOffset = Vector2.zero;

                // Sums every registered offset; the layout applies only the x part, along its
                // depth axis.
                foreach (KeyValuePair<object, Vector2> pair in m_RegisteredOffsets)
                {
                    if (pair.Key != null)
                    {
                        newOffset += pair.Value;
                    }
                }

                return newOffset;
            }
        }

        public int Rank
        {
            get => m_Rank ?? transform.GetSiblingIndex();
            set
            {
                // A set to the current value returns early, so it does not dirty the layout.
                if (m_Rank == value)
                {
                    return;
                }

                m_Rank = value;
                m_IsDirty = true;
                NotifyLayout();
            }
        }

        public int SortingOrder => transform.GetSiblingIndex();

        public ActorSpacingLayout ParentLayout
        {
            get
            {
                // Cached after the first lookup; OnTransformParentChanged clears the cache so a
                // reparented element finds its new layout.
                if(m_ParentLayout == null && transform.parent != null)
                    m_ParentLayout = transform.parent.GetComponent<ActorSpacingLayout>();

                return m_ParentLayout;
            }
        }

        public bool IsDirty => m_IsDirty;
        /// <summary>
        /// Reads the cached field rather than ParentLayout, so it does no lookup, and the parent
        /// part is false until ParentLayout has been read once.
        /// </summary>
        public bool IsDirtyOrParentDirty => m_IsDirty || (m_ParentLayout != null && m_ParentLayout.IsDirty);

        void OnEnable()
        {
            NotifyLayout();
        }

        void OnDisable()
        {
            // This lets the next layout pass sort the element behind the active ones and stop
            // placing it.
            m_IsDirty = true;
            ParentLayout?.OnElementDirty(this);
        }

        void OnDrawGizmosSelected()
        {
            if(m_ParentLayout != null)
            {
                m_ParentLayout.OnDrawGizmosSelected();
            }
        }

        void OnValidate()
        {
            NotifyLayout();
        }

        void OnTransformParentChanged()
        {
            m_ParentLayout = null;
        }
    }
}

/*
 * Orders overlapping combat actors by writing a per-actor depth offset into a "_DepthOffset" float
 * material property. Actors are kept in sorting groups keyed by group type and team, except
 * SkillZoom, which puts all teams in one group. SetOverride creates the group and the actor's
 * entry on first use and marks the group dirty; LateUpdate then re-sorts each dirty group and
 * hands out offsets by position. SetWeight scales how strongly each override applies.
 * ClearOverrides and RemoveOverride take the property override off the actor's material
 * behaviours. Because of ExecuteAlways, this also runs in edit mode, where OnValidate re-sorts
 * every group.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Object = UnityEngine.Object;

namespace Assets.Code.Combat.Presentation
{
    [ExecuteAlways]
    public class DepthSorterBhv : MonoBehaviour
    {
        public const string SHADER_PROPERTY_DEPTH_OFFSET = "_DepthOffset";

        /// <summary>
        /// Per-group-type tuning; the serialized m_DepthSeperation is the offset step between
        /// neighbours after sorting.
        /// </summary>
        [Serializable]
        public class SortingGroupSettings
        {
            public float DepthSeperation { get { return m_DepthSeperation; } }

            /// <summary>
            /// Not serialized, so it keeps whatever the constructor was given: true for in-line and
            /// character zoom, false for skill zoom.
            /// </summary>
            public bool UseInLineRank { get; private set; }

            [UnityEngine.SerializeField]
            private float           m_DepthSeperation = 0.6f;

            public SortingGroupSettings( bool useInLineRank )
            {
                UseInLineRank = useInLineRank;
            }
        }

        /// <summary>
        /// One actor's entry in a group; it owns the material property override that carries the
        /// actor's depth offset.
        /// </summary>
        private class SortingOverride
        {
            public CombatActorBhv               Actor { get; private set; }

            public Assets.Code.Rendering.MaterialPropertyBlocks.MaterialPropertyOverride      MatOverride { get; private set; }

            /// <summary>
            /// Higher values sort to the front of the list and so receive larger offsets.
            /// </summary>
            public int          SortingPriority { get; set; }

            private float       m_Weight;

            private UnityEngine.GameObject    m_SourceObject;
            private int                       m_SecondaryInstanceId;
            private uint                      m_OverridePriority;

            public float        Weight 
            { 
                get { return m_Weight;  }
                // Setting the weight pushes it straight to every MaterialPropertyBhv on the actor
                // without re-sorting.
                set
                {
                    m_Weight = value;
                    foreach( var bhv in Actor.MaterialPropertyBhvs )
                    {
                        bhv.SetOverrideWeight( MatOverride, m_SourceObject, m_Weight, m_SecondaryInstanceId );
                    }
                }
            }

            public SortingOverride( CombatActorBhv actor, int startingSortingPriority, float startingWeight,
                UnityEngine.GameObject sourceObject, int secondaryInstanceId, uint overridePriority )
            {
                Actor = actor;
                SortingPriority = startingSortingPriority;
                MatOverride = new Assets.Code.Rendering.MaterialPropertyBlocks.MaterialPropertyOverride( SHADER_PROPERTY_DEPTH_OFFSET, MaterialPropertyBhv.MaterialPropertyType.FLOAT );
                m_Weight = startingWeight;
                m_SourceObject = sourceObject;
                m_SecondaryInstanceId = secondaryInstanceId;
                m_OverridePriority = overridePriority;

                // Registers the override on the actor's material behaviours as soon as the entry
                // exists, at the starting weight.
                UpdateMaterialProperties();
            }

            /// <summary>
            /// Removes this override from every material behaviour of the actor; the owning group
            /// drops the entry afterwards.
            /// </summary>
            public void Clear()
            {
                foreach ( var bhv in Actor.MaterialPropertyBhvs )
                {
                    bhv.RemoveOverride( MatOverride, m_SourceObject, m_SecondaryInstanceId );
                }
            }

            public void UpdateMaterialProperties()
            {
                foreach ( var bhv in Actor.MaterialPropertyBhvs )
                {
                    bhv.AddOverride( MatOverride, m_OverridePriority, Weight, m_SourceObject, m_SecondaryInstanceId );
                }
            }
        }

        public enum SortingGroupType
        {
            InLine,
            SkillZoom,
            CharacterZoom,
        }

        /// <summary>
        /// Holds the overrides for one group type and team. Changes set m_Dirty so that LateUpdate
        /// re-sorts on the next frame.
        /// </summary>
        private class SortingGroup
        {
            private bool            m_Dirty;

            private List<SortingOverride> m_SortingOverrides = new List<SortingOverride>(5);

            private SortingGroupSettings m_Settings;

            /// <summary>
            /// Starts at full weight; new entries take the group's current weight, so a weight set
            /// earlier also applies to actors added later.
            /// </summary>
            private float           m_Weight = 1.0f;

            public readonly SortingGroupType m_GroupType;

            public readonly int     m_TeamIndex;

            private UnityEngine.GameObject    m_SourceObject;

            public SortingGroup( SortingGroupSettings settings, SortingGroupType groupType, int teamIndex, UnityEngine.GameObject sourceObject )
            {
                m_Settings = settings;
                m_GroupType = groupType;
                m_TeamIndex = teamIndex;
                m_SourceObject = sourceObject;
            }

            public void ClearOverrides()
            {
                foreach ( var sortingOverride in m_SortingOverrides )
                {
                    sortingOverride.Clear();
                }
                // Entries are removed only after their material overrides are cleared; the group
                // stays dirty so it is re-sorted even when empty.
                m_SortingOverrides.Clear();
                m_Dirty = true;
            }

            public void RemoveOverride(CombatActorBhv actor)
            {
                var overrideIndex = m_SortingOverrides.FindIndex( o => o.Actor == actor );

                if ( overrideIndex != -1 )
                {
                    // Removes the material override before dropping the entry, as ClearOverrides
                    // also does for each entry.
                    m_SortingOverrides[overrideIndex].Clear();
                    m_SortingOverrides.RemoveAt( overrideIndex );
                }

                m_Dirty = true;
            }

            public void SetOverride(CombatActorBhv actor, int priority)
            {
                var overrideData = m_SortingOverrides.Find( o => o.Actor == actor );

                if ( overrideData != null )
                {
                    // Setting a priority again for an actor already in the group only changes the
                    // priority; no second override is added.
                    overrideData.SortingPriority = priority;
                }
                else
                {
                    // Group type plus one is passed as both the secondary instance id and the
                    // override priority: 1 for InLine, 2 for SkillZoom, 3 for CharacterZoom.
                    var overridePriority = (int)(m_GroupType) + 1;
                    m_SortingOverrides.Add( new SortingOverride( actor, priority, m_Weight, m_SourceObject, overridePriority, (uint)overridePriority ) );
                }

                m_Dirty = true;
            }

            public void SetWeight(float weight)
            {
                m_Weight = weight;
                foreach( var overrideItem in m_SortingOverrides )
                {
                    overrideItem.Weight = weight;
                }
            }

            /// <summary>
            /// Sorts by descending SortingPriority; ties fall back to ascending team rank in line,
            /// or to current rank when UseInLineRank is false.
            /// </summary>
            public void Sort()
            {
                m_SortingOverrides.Sort( (a, b) => 
                { 
                    if( a.SortingPriority == b.SortingPriority )
                    {
                        if ( m_Settings.UseInLineRank )
                        {
                            return a.Actor.ActorTeamRank.CompareTo( b.Actor.ActorTeamRank );
                        }
                        else
                        {
                            return a.Actor.CurrentRank.CompareTo( b.Actor.CurrentRank );
                        }
                    }
                    else
                    {
                        return b.SortingPriority.CompareTo( a.SortingPriority );
                    }
                } );

                var lastIndex = m_SortingOverrides.Count - 1;
                for ( int i = 0; i <= lastIndex; ++i )
                {
                    // Offsets count down from the front: with three entries and a 0.6 step, the
                    // entries get 1.2, 0.6 and then -0.01 for the last.
                    float depthWeight = (lastIndex - i) * m_Settings.DepthSeperation;
                    if ( depthWeight > 0 )
                    {
                        m_SortingOverrides[i].MatOverride.Float = depthWeight;
                    }
                    else
                    {
                        // Reached for the last entry, and for every entry when the step is zero or
                        // negative.
                        m_SortingOverrides[i].MatOverride.Float = -0.01f;
                    }
                }

                m_Dirty = false;
            }

            public bool IsDirty { get { return m_Dirty; } }
        }

        [UnityEngine.SerializeField]
        private SortingGroupSettings m_InLineSortingSettings = new SortingGroupSettings( true );

        [UnityEngine.SerializeField]
        private SortingGroupSettings m_SkillZoomSettings = new SortingGroupSettings( false );

        [UnityEngine.SerializeField]
        private SortingGroupSettings m_CharacterZoomSettings = new SortingGroupSettings( true );

        /// <summary>
        /// Filled only by TryGetSortingGroup with creation allowed; groups are never removed, only
        /// emptied.
        /// </summary>
        private List<SortingGroup> m_SortingGroups = new List<SortingGroup>();

        public void ClearOverrides( SortingGroupType sortingGroupType )
        {
            foreach ( var sortingGroup in m_SortingGroups )
            {
                if ( sortingGroup.m_GroupType == sortingGroupType )
                {
                    sortingGroup.ClearOverrides();
                }
            }
        }

        public void SetOverride( SortingGroupType sortingGroupType, CombatActorBhv actor, int priority )
        {
            // The only public entry point that may create a group; Sort and RemoveOverride leave
            // missing groups alone.
            if( TryGetSortingGroup( sortingGroupType, actor.ActorTeamIndex, true, out var group ) )
            {
                group.SetOverride( actor, priority );
            }
        }

        /// <summary>
        /// Applies to every team's group of that type at once; it does not mark groups dirty, since
        /// weights do not change order.
        /// </summary>
        public void SetWeight( SortingGroupType sortingGroupType, float weight )
        {
            foreach( var sortingGroup in m_SortingGroups )
            {
                if (sortingGroup.m_GroupType == sortingGroupType)
                {
                    sortingGroup.SetWeight( weight );
                }
            }
        }

        public void Sort(SortingGroupType sortingGroupType, CombatActorBhv actor)
        {
            if( TryGetSortingGroup( sortingGroupType, actor.ActorTeamIndex, false, out var group ) )
            {
                group.Sort();
            }
        }

        public void RemoveOverride( SortingGroupType sortingGroupType, CombatActorBhv actor )
        {
            if( TryGetSortingGroup(sortingGroupType, actor.ActorTeamIndex, false, out var group ) )
            {
                group.RemoveOverride( actor );
            }
        }

        private bool TryGetSortingGroup(SortingGroupType sortingGroupType, int teamIndex, bool createIfNotFound, out SortingGroup sortingGroup)
        {
            // SkillZoom lookups always use team -1, so actors from both teams share one SkillZoom
            // group.
            if ( sortingGroupType == SortingGroupType.SkillZoom )
            {
                teamIndex = -1;
            }

            sortingGroup = m_SortingGroups.Find( g => g.m_GroupType == sortingGroupType && g.m_TeamIndex == teamIndex );
            if ( sortingGroup == null && createIfNotFound )
            {
                SortingGroupSettings settings = null;
                switch ( sortingGroupType )
                {
                    case SortingGroupType.SkillZoom:
                        settings = m_SkillZoomSettings;
                        break;
                    case SortingGroupType.CharacterZoom:
                        settings = m_CharacterZoomSettings; 
                        break;
                    case SortingGroupType.InLine:
                        settings = m_InLineSortingSettings;
                        break;
                }

                sortingGroup = new SortingGroup(settings, sortingGroupType, teamIndex, gameObject);

                if ( sortingGroupType == SortingGroupType.InLine )
                {
                    // New in-line groups are set to full weight before their first override is
                    // added.
                    sortingGroup.SetWeight( 1.0f );
                }

                m_SortingGroups.Add( sortingGroup );
            }

            return sortingGroup != null;
        }

        /// <summary>
        /// Sorting once per frame in LateUpdate batches all of the frame's SetOverride and
        /// RemoveOverride calls into one pass per group.
        /// </summary>
        private void LateUpdate()
        {
            foreach( var group in m_SortingGroups )
            {
                if(group.IsDirty)
                {
                    group.Sort();
                }
            }
        }

        /// <summary>
        /// Inspector edits, such as a new depth separation, are reapplied to every group
        /// immediately.
        /// </summary>
        private void OnValidate()
        {
            foreach ( var group in m_SortingGroups )
            {
                group.Sort();
            }
        }
    }
}

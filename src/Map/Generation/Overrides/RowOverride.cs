/*
 * Describes the override for one generated row: a list of node overrides plus optional spacing
 * settings. Spacing values use -1 to mean not set, and each Has check tests for values of 0 or
 * more before the matching getter or roll is used. The row forwards every spacing query to its
 * RowSpacingOverride.
 */
using Assets.Code.Math;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using Assets.Code.Map.Generation.Node;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.Serialization;
using RangeI = Assets.Code.Math.RangeI;

namespace Assets.Code.Map.Generation.Overrides
{
    /// <summary>
    /// Defines a row override and a group of nodes. A row can have a normal node only or can have multiple intersection nodes and multiple major node only placements.
    /// </summary>
    [Serializable]
    public class RowOverride
    {
        /// <summary>
        /// Leaves both fields at their initializers: an empty node list and spacing with every
        /// value unset.
        /// </summary>
        private RowOverride()
        {
        }
        /// <summary>
        /// Builds one node override from the type and 0, and keeps the default, all-unset spacing.
        /// </summary>
        public RowOverride(NodeType nodeType)
        {
            m_nodes.Add(new NodeOverride(nodeType, 0));
        }
        
        /// <summary>
        /// Builds one node override with the given connections and replaces the default spacing
        /// with the one given.
        /// </summary>
        public RowOverride(NodeType nodeType, List<ConnectionOverride> connections, RowSpacingOverride spacingOverride)
        {
            m_nodes.Add(new NodeOverride(nodeType, connections));
            m_rowSpacing = spacingOverride;
        }
        
        /// <summary>
        /// Field initializers run before constructor bodies, so this list exists when the
        /// constructors add to it.
        /// </summary>
        [SerializeField] List< NodeOverride > m_nodes = new List< NodeOverride >();
        [SerializeField] RowSpacingOverride m_rowSpacing = new RowSpacingOverride();

        /// <summary>
        /// Returns the same count as GetNumberOfNodes.
        /// </summary>
        public int GetNumberOfNodeOverrides()
        {
            return m_nodes.Count;
        }

        public NodeOverride GetNodeOverride(int nodeIndex)
        {
            return m_nodes[nodeIndex];
        }

        public IReadOnlyList<NodeOverride> GetNodeOverrides()
        {
            return m_nodes;
        }
        public int GetNumberOfNodes()
        {
            return m_nodes.Count;
        }

        /// <summary>
        /// Builds a new list on each call, in the same order as the node overrides, so changing it
        /// does not change the row.
        /// </summary>
        public IReadOnlyList<NodeType> GetNodeTypes()
        {
            List<NodeType> nodeTypes = new List<NodeType>();
            foreach (NodeOverride nodeOverride in m_nodes)
            {
                nodeTypes.Add(nodeOverride.GetNodeType());
            }
            
            return nodeTypes;
        }
        
        public bool HasAdditionalNodeSlotsOverride()
        {
            return m_rowSpacing.HasAdditionalNodeSlotsOverride();
        }

        public int GetAdditionalNodeSlotsOverride()
        {
            return m_rowSpacing.GetAdditionalNodeSlotsOverride();
        }
        
        public bool HasAdditionalLaneSlotsOverride()
        {
            return m_rowSpacing.HasAdditionalLaneSlotsOverride();
        }

        public int GetAdditionalLaneSlotsOverride()
        {
            return m_rowSpacing.GetAdditionalLaneSlotsOverride();
        }
        
        public bool HasMinHeightOfRowsOverride()
        {
            return m_rowSpacing.HasMinHeightOfRowsOverride();
        }
        public int GetMinHeightOfRowsOverride()
        {
            return m_rowSpacing.GetMinHeightOfRowsOverride();
        }
        
        public bool HasLaneBufferOverride()
        {
            return m_rowSpacing.HasLaneBufferOverride();
        }
        public RangeI GetLaneBufferOverride()
        {
            return m_rowSpacing.GetLaneBufferOverride();
        }
        
        public bool HasDistBeforeRowOverride()
        {
            return m_rowSpacing.HasDistBeforeRowOverride();
        }
        
        public RangeI GetDistBeforeRowOverride()
        {
            return m_rowSpacing.GetDistBeforeRowOverride();
        }
        
        /// <summary>
        /// Draws from the range without checking the -1 sentinel, so call it only after
        /// HasDistBeforeRowOverride returns true.
        /// </summary>
        public int RollDistBeforeRow( IRandomIdentifierContainer randomIdentifier )
        {
            return m_rowSpacing.GetDistBeforeRowOverride().GetRandomValue( randomIdentifier );
        }
        
        public bool HasDistAfterRowOverride()
        {
            return m_rowSpacing.HasDistAfterRowOverride();
        }
        
        public RangeI GetDistAfterRowOverride()
        {
            return m_rowSpacing.GetDistAfterRowOverride();
        }
        
        /// <summary>
        /// Like RollDistBeforeRow, call this only after HasDistAfterRowOverride returns true.
        /// </summary>
        public int RollDistAfterRow( IRandomIdentifierContainer randomIdentifier )
        {
            return m_rowSpacing.GetDistAfterRowOverride().GetRandomValue( randomIdentifier );
        }
    }
    
    /// <summary>
    /// Allows modification of how row spacing should be defined.
    /// </summary>
    [Serializable]
    public class RowSpacingOverride
    {
        /// <summary>
        /// An int setting counts as set when it is 0 or more, so 0 is a real override and -1 keeps
        /// normal generation. The inspector limits it to -1 to 20.
        /// </summary>
        [Utils.Attributes.InspectorHelpBox("Setting the value of these to -1 will default to normal generation values")]
        [Range(-1, 20)] [SerializeField] private int m_additionalNodeSlots = -1;
        [Range(-1, 20)] [SerializeField] private int m_additionalLaneSlots = -1;
        [Range(-1, 100)] [SerializeField] private int m_minHeightOfRows = -1;
        /// <summary>
        /// A range counts as set only when both ends are 0 or more. For example, (2, -1) stays
        /// unset and (0, 0) is set.
        /// </summary>
        [SerializeField] private RangeI m_distBeforeRow = new RangeI(-1, -1);
        [Utils.Attributes.InspectorHelpBox("This value should always be at least 4 in biomes with intersections")]
        [SerializeField] private RangeI m_distAfterRow = new RangeI(-1, -1);
        [SerializeField] private RangeI m_laneBuffer = new RangeI(-1, -1);

        public bool HasAdditionalNodeSlotsOverride()
        {
            return m_additionalNodeSlots >= 0;
        }

        public int GetAdditionalNodeSlotsOverride()
        {
            return m_additionalNodeSlots;
        }
        
        public bool HasAdditionalLaneSlotsOverride()
        {
            return m_additionalLaneSlots >= 0;
        }

        public int GetAdditionalLaneSlotsOverride()
        {
            return m_additionalLaneSlots;
        }
        
        public bool HasMinHeightOfRowsOverride()
        {
            return m_minHeightOfRows >= 0;
        }

        public int GetMinHeightOfRowsOverride()
        {
            return m_minHeightOfRows;
        }
        
        public bool HasLaneBufferOverride()
        {
            // Both ends must be 0 or more, the same rule as the other range checks.
            return m_laneBuffer.m_min >= 0 && m_laneBuffer.m_max >= 0;
        }

        public RangeI GetLaneBufferOverride()
        {
            return m_laneBuffer;
        }

        public bool HasDistBeforeRowOverride()
        {
            return m_distBeforeRow.m_min >= 0 && m_distBeforeRow.m_max >= 0;
        }
        
        public RangeI GetDistBeforeRowOverride()
        {
            return m_distBeforeRow;
        }
        
        public bool HasDistAfterRowOverride()
        {
            return m_distAfterRow.m_min >= 0 && m_distAfterRow.m_max >= 0;
        }
        
        public RangeI GetDistAfterRowOverride()
        {
            return m_distAfterRow;
        }
    }
}

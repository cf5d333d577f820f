/*
 * Minimap view of one biome row scaffold. The constructor lays out one icon per node, centred on x
 * = 0 with random jitter, and marks some as doomed. LinkTo then creates one link per scaffold node
 * link toward the next row's icons. Later lookups match scaffold links by index, so LinkTo must
 * have run first. Chosen and revealed state is set per index and saved to JSON as parallel lists.
 */
using System.Collections.Generic;
using Assets.Code.Game;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Generation.Row;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Assets.Code.Map.Minimap
{
    public class MinimapRow
    {
        private float m_yPos;
        private MinimapMgrBhv m_minimapRef;
        private BiomeRowScaffold m_row;
        private List<MinimapLink> m_links = new List<MinimapLink>();
        private List<MinimapIcon> m_icons = new List<MinimapIcon>();

        public MinimapRow( MinimapMgrBhv minimapRef, BiomeRowScaffold row, float yPos, BiomeType biomeType )
        {
            m_minimapRef = minimapRef;
            m_row = row;
            m_yPos = yPos;
            float columnSpace = minimapRef.GetColumnSpace();
            IReadOnlyList<NodeInstance> nodes = row.GetNodeInstances();
            // Starting at -(n + 1) * space / 2 and stepping by space before each icon centres the
            // row. For 3 nodes with a spacing of 10 the start is -20, giving icons at -10, 0 and
            // 10.
            var tempVec = new Vector2( -( nodes.Count + 1 ) * columnSpace * 0.5f,
                                       yPos );
            foreach (NodeInstance nodeData in nodes)
            {
                // Setting position and index
                tempVec.x += columnSpace;
                bool shouldShowAsDoomed = false;
                // The doom check is given the row index plus one.
                int curIndex = row.GetRowIndex() + 1;

                // Nodes in START or END biomes, INN and GATE nodes, and rows built without a run
                // instance are never shown as doomed.
                if (!(biomeType.m_SubType == BiomeSubType.START || biomeType.m_SubType == BiomeSubType.END)
                    && nodeData.NodeType != NodeType.INN
                    && nodeData.NodeType != NodeType.GATE
                    && SingletonMonoBehaviour<RunBhv>.HasInstance( false )
                    && SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetDoesNodeCountApplyNodeDoomEffects( curIndex ))
                {
                    shouldShowAsDoomed = true;
                }

                var icon = new MinimapIcon( minimapRef,
                                            nodeData,
                                            tempVec + Vector2Utils.CreateRandomPolar( minimapRef.GetIconOffsetRadius(),
                                                                                      RandomIdentifier.AESTHETIC ),
                                            shouldShowAsDoomed );
                m_icons.Add( icon );
            }
        }

        public void Update( float elapsedTime )
        {
            foreach (var link in m_links)
            {
                link.Update( elapsedTime );
            }
            foreach (var icon in m_icons)
            {
                icon.Update( elapsedTime );
            }
        }

        /// <summary>
        /// Returns the minimap link at the same index as the matching scaffold link, or null when
        /// none matches. This relies on LinkTo having built m_links in scaffold order.
        /// </summary>
        public MinimapLink GetLink( MapObjectNode from, MapObjectNode to )
        {
            IReadOnlyList<NodeLink> links = m_row.GetNodeLinks();
            int i = 0;
            foreach (var link in links)
            {
                if (link.IsLink( from, to ))
                {
                    return m_links[i];
                }
                ++i;
            }
            return null;
        }

        /// <summary>
        /// Each call appends one link per scaffold link, so it must run only once per row. The
        /// start and end indices select icons in this row and in endRow.
        /// </summary>
        public void LinkTo( MinimapRow endRow )
        {
            foreach (var nodeLink in m_row.GetNodeLinks())
            {
                m_links.Add( new MinimapLink( m_icons[nodeLink.m_startIndex],
                                              endRow.m_icons[nodeLink.m_endIndex],
                                              m_minimapRef, nodeLink.Route ) );
            }
        }

        public IReadOnlyList<MinimapIcon> GetMinimapIcons()
        {
            return m_icons;
        }

        public List<MinimapLink> GetLinks()
        {
            return m_links;
        }

        public float GetYPosition()
        {
            return m_yPos;
        }

        /// <summary>
        /// Only icons are moved here; the links keep their positions until RefreshLinkPositions
        /// runs.
        /// </summary>
        public void SetNodeYPosition( float yPos )
        {
            m_yPos = yPos;
            foreach(var minimapIcon in m_icons)
            {
                minimapIcon.SetYPosition( m_yPos );
            }
        }

        public MinimapLink GetChosenLink()
        {
            foreach (var link in m_links)
            {
                if (link.IsChosen())
                {
                    return link;
                }
            }
            return null;
        }

        // To do when scaffold is moved/scaled
        public void RefreshLinkPositions()
        {
            foreach (var link in m_links)
            {
                link.RefreshPosition();
            }
        }

        public Vector2 GetNodePosition( int index )
        {
            return m_icons[index].GetPosition();
        }

        public Vector2 GetPositionOnLink( int index, float ratio )
        {
            return m_links[index].GetPositionAt( ratio );
        }

        /// <summary>
        /// Any index outside the range leaves every icon unchosen; the same holds for links in
        /// SetLinkAsChosen.
        /// </summary>
        public void SetNodeAsChosen( int index )
        {
            int size = m_icons.Count;
            for (int i = 0; i < size; ++i)
            {
                if (i == index)
                {
                    m_icons[i].SetAsChosen();
                }
                else
                {
                    m_icons[i].SetAsUnchosen();
                }
            }
        }

        public void SetLinkAsChosen( int index )
        {
            int size = m_links.Count;
            for (int i = 0; i < size; ++i)
            {
                if (i == index)
                {
                    m_links[i].SetAsChosenAndReveal();
                }
                else
                {
                    m_links[i].SetAsUnchosen();
                }
            }
        }

        /// <summary>
        /// Clears each link and icon and then empties both lists, so index-based calls cannot be
        /// used on this row afterwards.
        /// </summary>
        public void Clear()
        {
            foreach (var link in m_links)
            {
                link.Clear();
            }
            m_links.Clear();
            foreach (var icon in m_icons)
            {
                icon.Clear();
            }
            m_icons.Clear();
        }

        public JToken SaveToJson()
        {
            var saveData = new MinimapRowSaveData( this );
            return saveData.ToJson();
        }

        public void ReloadFromJson( JToken data )
        {
            var saveData = data.FromJson<MinimapRowSaveData>();
            saveData.ApplyTo( this );
        }

        /// <summary>
        /// Holds four lists in parallel with the row's links and icons, by index. They only apply
        /// to a row rebuilt from the same scaffold and linked again.
        /// </summary>
        private class MinimapRowSaveData
        {
            public List<MinimapState> m_linkChosenState = new List<MinimapState>();
            public List<bool> m_linkRevealedStatus = new List<bool>();
            public List<MinimapState> m_iconChosenState = new List<MinimapState>();
            public List<bool> m_iconRevealedStatus = new List<bool>();

            private MinimapRowSaveData()
            {}

            public MinimapRowSaveData( MinimapRow row )
            {
                int size;

                size = row.m_links.Count;
                for (int i = 0; i < size; ++i)
                {
                    var link = row.m_links[i];
                    m_linkRevealedStatus.Add( link.IsRevealed() );
                    m_linkChosenState.Add( link.GetChosenState() );
                }

                size = row.m_icons.Count;
                for (int i = 0; i < size; ++i)
                {
                    var icon = row.m_icons[i];
                    m_iconRevealedStatus.Add( icon.IsRevealed() );
                    m_iconChosenState.Add( icon.GetChosenState() );
                }
            }

            /// <summary>
            /// Assumes the row has at least as many links and icons as were saved. Items saved as
            /// revealed are revealed without animation, and chosen states other than CHOSEN or
            /// UNCHOSEN are left unchanged.
            /// </summary>
            public void ApplyTo( MinimapRow row )
            {
                int size;

                size = m_linkChosenState.Count;
                for (int i = 0; i < size; ++i)
                {
                    MinimapLink link = row.m_links[i];
                    if (m_linkRevealedStatus[i])
                    {
                        link.Reveal( false );
                    }
                    MinimapState state = m_linkChosenState[i];
                    switch (state)
                    {
                        case MinimapState.CHOSEN:
                            link.SetAsChosen( false );
                            break;
                        case MinimapState.UNCHOSEN:
                            link.SetAsUnchosen();
                            break;
                    }
                }

                size = m_iconRevealedStatus.Count;
                for (int i = 0; i < size; ++i)
                {
                    MinimapIcon icon = row.m_icons[i];
                    if (m_iconRevealedStatus[i])
                    {
                        icon.Reveal( MinimapIcon.RevealMode.IMMEDIATE_NO_ANIM );
                    }
                    MinimapState state = m_iconChosenState[i];
                    switch (state)
                    {
                        case MinimapState.CHOSEN:
                            icon.SetAsChosen();
                            break;
                        case MinimapState.UNCHOSEN:
                            icon.SetAsUnchosen();
                            break;
                    }
                }
            }
        }
    }
}

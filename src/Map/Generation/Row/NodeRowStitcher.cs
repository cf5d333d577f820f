/*
 * Connects two neighbouring rows of map nodes. GenerateLinks picks a random set of non-crossing
 * links until every node in both rows has at least one, and returns them sorted. StitchLinksToLane
 * then spreads a list of links over the lanes in order, giving each link its lane and telling each
 * chosen lane which link position it carries.
 */
using System.Collections.Generic;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Generation.Route;
using Assets.Code.Math;
using Assets.Code.Utils;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Code.Map.Generation.Row
{
    public static class NodeRowStitcher
    {
        public static void StitchLinksToLane(IReadOnlyList<NodeLink> links, IReadOnlyList<Lane> lanes, IRandomIdentifierContainer randomIdentifier)
        {
            var laneCount = lanes.Count;
            var linkCount = links.Count;
            var laneIndexes = new List<int>();
            // Each link gets a block of quotient lanes, and the remainder counts the spare lanes
            // to hand out as gaps; for example, 5 lanes and 2 links give quotient 2 and remainder
            // 1.
            var quotient = laneCount / linkCount;
            var remainder = laneCount - quotient * linkCount;
            int baseInt = 0;
            int randomInt;
            foreach (var link in links)
            {
                // Picks a lane inside the current block, which starts at baseInt, so lane indexes
                // rise with link order.
                randomInt = baseInt + RandomContainer.UpTo(randomIdentifier, quotient);
                laneIndexes.Add(randomInt);
                baseInt += quotient;

                //more lanes than links
                if (remainder > 0)
                {
                    // Moves the next block forward by a random gap of at least one spare lane; in
                    // the example, a gap of 1 takes baseInt from 2 to 3 and leaves remainder 0.
                    randomInt = RandomContainer.UpTo(randomIdentifier, remainder);
                    randomInt++;
                    baseInt += randomInt;
                    remainder -= randomInt;
                }
            }
            for (int i = 0; i < links.Count; i++)
            {
                links[i].SetLane(lanes[laneIndexes[i]]);
                lanes[laneIndexes[i]].SetIndex(i);
            }
        }
        public static List<NodeLink> GenerateLinks(int prevNodeCount, int nextNodeCount, BiomeData biomeData, int rowIndex, int qtyOfRows, IRandomIdentifierContainer randomIdentifier)
        {
            // Holds one slot per node, with previous-row nodes first and next-row nodes offset by
            // prevNodeCount.
            List<List<NodeLink>> nodeLinks = new List<List<NodeLink>>();// List of connecting links for each node
            int totalNodeCount = prevNodeCount + nextNodeCount;
            for (int i = 0; i < totalNodeCount; i++)
            {
                nodeLinks.Add(new List<NodeLink>());
            }

            List<NodeLink> selectedLinks = new List<NodeLink>(); // Final selected connections
            NodeLink prevLink = null;
            List<NodeLink> potentialLinks = new List<NodeLink>(); // All possible connections
            for (int prevIdx = 0; prevIdx < prevNodeCount; prevIdx++)
            {
                for (int nextIdx = 0; nextIdx < nextNodeCount; nextIdx++)
                {
                    // Every previous/next pair becomes a candidate, and each one is given the
                    // candidate built just before it.
                    var link = new NodeLink(prevIdx, nextIdx, biomeData, prevLink, rowIndex, qtyOfRows, randomIdentifier);
                    potentialLinks.Add(link);
                    prevLink = link;
                }
            }

            // Runs until every node on both rows has at least one selected link.
            while (HasUnlinkedNode(nodeLinks))
            {
                NodeLink link = potentialLinks.PopRandomValueWithLastSwap(randomIdentifier);
                // A popped candidate that crosses an already selected link is dropped from the
                // pool for good, and another one is drawn.
                while (!CanAddLink(link, selectedLinks))
                {
                    link = potentialLinks.PopRandomValueWithLastSwap(randomIdentifier);
                }

                selectedLinks.Add(link);
                nodeLinks[link.m_startIndex].Add(link);
                // The end index is shifted by prevNodeCount so that it counts toward the next-row
                // node's slot.
                nodeLinks[prevNodeCount + link.m_endIndex].Add(link);
            }
            // Sorts with NodeLink's own ordering, which is the order the caller gets back.
            selectedLinks.Sort();
            return selectedLinks;
        }

        // Check if new link crosses any existing links
        private static bool CanAddLink(NodeLink link, List<NodeLink> m_links)
        {
            for (int i = 0; i < m_links.Count; i++)
            {
                // Returns false at the first crossing, so one clash is enough to reject the link.
                if (link.IsCrossing(m_links[i]))
                    return false;
            }
            return true;
        }

        // Check if any node is still unconnected
        private static bool HasUnlinkedNode(List<List<NodeLink>> m_nodeLinks)
        {
            foreach (var t in m_nodeLinks)
            {
                if (t.Count == 0)
                    return true;
            }
            return false;
        }
    }

}

/*
 * Holds the tunable settings for road intersections: merge, separation, highlight and preview
 * distances, plus a forward range and step. It exposes them through getters and converts the
 * preview distance from tiles to world units. Initialize must run before the icon lookups, because
 * it builds the node-type icon tables from the resource database. CreateIntersectionEvent spawns
 * the intersection prefab and makes sure it ends up in the driving scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

using Assets.Code.Map.Generation.Node;
using Assets.Code.Math;
using Range = Assets.Code.Math.Range;
using Assets.Code.Game;
using Assets.Code.Utils;

namespace Assets.Code.Map.Generation.Row
{
    [Serializable]
    public class RoadIntersectionData
    {
        [SerializeField]
        private GameObject m_intersectionEvent = null;

        [SerializeField]
        private Vector3 m_previewOffset = new Vector3(0, 1.5f, 0); // world coords

        [SerializeField]
        private float m_mergeDist = 0.5f;

        [SerializeField]
        private float m_bundleMergeDist = 0.5f;

        [SerializeField]
        private float m_highlightClosestPathDist = 4.0f;

        [SerializeField]
        private float m_bundleSeperationDist = 2.0f;

        [SerializeField]
        private float m_singleLanePreviewDistInTiles = 3.0f;

        [SerializeField]
        private float m_seperationDist = 5.0f;

        [SerializeField]
        private Range m_moveForwardRange = new Range(5.0f, 20.0f);

        [SerializeField]
        private float m_moveForwardIncrement = 1.0f;


        [HeaderAttribute("UI")]
        private Dictionary<NodeType, Sprite> m_NodeIcons;
        private Dictionary<NodeType, Sprite> m_NodeBackgroundIcons;


        /// <summary>
        /// Recreates both tables on each call, so a repeat call reflects the current resource
        /// database rather than keeping older entries. Node types with no resource entry are left
        /// out of both tables.
        /// </summary>
        public void Initialize()
        {
            m_NodeIcons = new Dictionary<NodeType, Sprite>();
            m_NodeBackgroundIcons = new Dictionary<NodeType, Sprite>();

            var nodeTypes = CustomEnum<NodeType>.GetInstances();
            foreach (var nodeType in nodeTypes)
            {
                var nodeResourceType = Singleton<ResourceDatabaseNodeType>.Instance.TryGetResource(nodeType);
                if (nodeResourceType != null)
                {
                    if(nodeResourceType.m_Icon != null)
                    {
                        m_NodeIcons[nodeType] = nodeResourceType.m_Icon;
                    }
                    if(nodeResourceType.m_BackgroundIcon != null)
                    {
                        m_NodeBackgroundIcons[nodeType] = nodeResourceType.m_BackgroundIcon;
                    }
                }
            }
        }

        public GameObject CreateIntersectionEvent(Vector3 pos)
        {
            var intersectionEvent = GameObject.Instantiate(m_intersectionEvent, pos, Quaternion.identity);

            // Instantiate places the object in the active scene, so when another scene is active
            // the object is moved into the driving scene explicitly.
            if (GameModeType.DRIVING.IsActiveScene() == false)
            {
                SceneManager.MoveGameObjectToScene(intersectionEvent, GameModeType.DRIVING.GetScene());
            }

            return intersectionEvent;
        }

        // Getter
        public float GetBundleMergeDist()
        {
            return m_bundleMergeDist;
        }

        // Getter
        public float GetIntersectionMergeDist()
        {
            return m_mergeDist;
        }

        // Getter
        public float GetIntersectionHighlightClosestChoiceDist()
        {
            return m_highlightClosestPathDist;
        }

        // Getter
        public float GetBundleSeperationDist()
        {
            return m_bundleSeperationDist;
        }

        // Getter
        public float GetSingleLanePreviewDist()
        {
            // Converts tiles to world distance: the default 3 tiles become 3 × TILE_SIZE.
            return m_singleLanePreviewDistInTiles * GameConstants.TILE_SIZE;
        }

        // Getter
        public float GetSeperationDist()
        {
            return m_seperationDist;
        }

        // Getter
        public Range GetMoveForwardRange()
        {
            return m_moveForwardRange;
        }

        // Getter
        public float GetMoveForwardDistIncrement()
        {
            return m_moveForwardIncrement;
        }

        /// <summary>
        /// Only valid after Initialize, since both tables are null until it runs.
        /// </summary>
        public Sprite GetNodeIcon(NodeType type)
        {
            return DictionaryUtils.TryGetValue(m_NodeIcons, type);
        }

        public Sprite GetNodeBackground(NodeType type)
        {
            return DictionaryUtils.TryGetValue(m_NodeBackgroundIcons, type);
        }
    }
}

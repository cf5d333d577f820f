/*
 * Holds the inspector-assigned prefabs, sprites and colours the minimap is built from, and hands
 * out instances parented under a given minimap transform. Node icons come from single prefabs.
 * Links and route-type icons come from lists of variants, and each call picks one through
 * GetRandomValue with RandomIdentifier.AESTHETIC. Init must run before any route-type lookup,
 * because it copies the per-type lists into a table indexed by RouteType.EnumValue. Node
 * backgrounds and their tint are looked up per NodeType in the ResourceDatabaseNodeType singleton,
 * with serialized defaults as fallback.
 */
using System.Collections.Generic;
using Assets.Code.Game;
using Assets.Code.Map.Generation;
using Assets.Code.Utils;
using Assets.Code.Map.Generation.Route;
using Assets.Code.Map.Generation.Node;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Map.Minimap
{
    [System.Serializable]
    public class MinimapIconData
    {
        [Header("Node Icon Prefabs")] 
        [SerializeField] private GameObject m_unknownIcon;
        [SerializeField] private GameObject m_knownIcon;
        [SerializeField] private GameObject m_candleIcon;
        [SerializeField] private GameObject m_doomIcon;

        [Header("Connection Prefabs")] 
        [SerializeField] private List<GameObject> m_connectionLines;
        [SerializeField] private List<GameObject> m_dangerousLines;
        
        [Header("Route Type Prefabs")] 
        [SerializeField] private List<GameObject> m_routeTypeSafeIcons;
        [SerializeField] private List<GameObject> m_routeTypeRoughPatchIcons;
        [SerializeField] private List<GameObject> m_routeTypeHazardIcons;
        [SerializeField] private List<GameObject> m_routeTypeCombatIcons;
        [SerializeField] private List<GameObject> m_routeTypeOblivionTearIcons;
        [SerializeField] private List<GameObject> m_routeTypeUnknownIcon;

        [Header("Backgrounds")]
        [SerializeField] private Sprite m_defaultNodeBackground;
        [SerializeField] private Color m_defaultNodeBackgroundColor;
        
        // List of lists, indexed by route type
        private List<List<GameObject>> m_routeTypeSprites = ListUtils.Create<List<GameObject>>(RouteType.SIZE.EnumValue, null);

        /// <summary>
        /// Fills the route-type table for COMBAT, SAFE, ROUGH_PATCH, HAZARD and OBLIVION_TEAR. The
        /// unknown-route variants stay outside the table and are read directly by
        /// CreateUnknownRouteTypeIcon and GetRouteTypeImage.
        /// </summary>
        public void Init()
        {
            m_routeTypeSprites[RouteType.COMBAT.EnumValue] = m_routeTypeCombatIcons;
            m_routeTypeSprites[RouteType.SAFE.EnumValue] = m_routeTypeSafeIcons;
            m_routeTypeSprites[RouteType.ROUGH_PATCH.EnumValue] = m_routeTypeRoughPatchIcons;
            m_routeTypeSprites[RouteType.HAZARD.EnumValue] = m_routeTypeHazardIcons;
            m_routeTypeSprites[RouteType.OBLIVION_TEAR.EnumValue] = m_routeTypeOblivionTearIcons;
        }

        public GameObject CreateIcon(NodeType type, Transform minimapTransform)
        { 
            return Object.Instantiate(m_knownIcon, minimapTransform);
        }

        public GameObject CreateUnknownIcon(Transform minimapTransform)
        {
            return Object.Instantiate(m_unknownIcon, minimapTransform);
        }
        
        public GameObject CreateKnownIcon(Transform minimapTransform)
        {
            return Object.Instantiate(m_knownIcon, minimapTransform);
        }
        
        /// <summary>
        /// Indexes the Init-filled table by the route type's EnumValue, so Init must have run
        /// first; RouteType.SIZE is special-cased only in GetRouteTypeImage.
        /// </summary>
        public GameObject CreateRouteTypeIcon(Transform minimapTransform, RouteType routeType)
        {
            return Object.Instantiate(m_routeTypeSprites[routeType.EnumValue].GetRandomValue(RandomIdentifier.AESTHETIC), minimapTransform);
        }

        /// <summary>
        /// Returns the Image on child 1 of a randomly picked prefab without instantiating anything.
        /// RouteType.SIZE selects from the unknown-route variants, and every other type goes
        /// through the table.
        /// </summary>
        public Image GetRouteTypeImage(RouteType routeType)
        {
            if (routeType == RouteType.SIZE)
                return m_routeTypeUnknownIcon.GetRandomValue(RandomIdentifier.AESTHETIC).transform.GetChild(1).GetComponent<Image>();
            return m_routeTypeSprites[routeType.EnumValue].GetRandomValue(RandomIdentifier.AESTHETIC).transform.GetChild(1).GetComponent<Image>();
        }
        
        public GameObject CreateUnknownRouteTypeIcon(Transform minimapTransform)
        {
            return Object.Instantiate(m_routeTypeUnknownIcon.GetRandomValue(RandomIdentifier.AESTHETIC), minimapTransform);
        }

        /// <summary>
        /// Draws one of the connection-line variants; CreateUnknownLink draws from the
        /// dangerous-line list instead.
        /// </summary>
        public GameObject CreateLink(Transform minimapTransform)
        {
            return Object.Instantiate(m_connectionLines.GetRandomValue(RandomIdentifier.AESTHETIC), minimapTransform);
        }
        
        public GameObject CreateUnknownLink(Transform minimapTransform)
        {
            return Object.Instantiate(m_dangerousLines.GetRandomValue(RandomIdentifier.AESTHETIC), minimapTransform);
        }

        public GameObject CreateCandleIcon(Transform minimapTransform)
        {
            return Object.Instantiate(m_candleIcon, minimapTransform);
        }

        public GameObject CreateDoomIcon(Transform minimapTransform)
        {
            return Object.Instantiate(m_doomIcon, minimapTransform);
        }
        
        /// <summary>
        /// Uses the node type's m_BackgroundIcon when a database entry exists and that sprite is
        /// set; a missing entry and a null sprite both fall back to m_defaultNodeBackground.
        /// </summary>
        public Sprite GetNodeMinimapBackground(NodeType nodeType)
        {
            var resourceNodeType = Singleton<ResourceDatabaseNodeType>.Instance.TryGetResource(nodeType);
            Sprite toReturn = null;
            if (resourceNodeType != null)
            {
                toReturn = resourceNodeType.m_BackgroundIcon;
            }

            if (toReturn == null)
            {
                return m_defaultNodeBackground;
            }

            return toReturn;
        }
        
        /// <summary>
        /// The tint is white only when the node type has a database entry with
        /// m_ColorMinimapBackgroundIconWhite set; otherwise the serialized default colour is
        /// returned.
        /// </summary>
        public Color GetNodeMinimapBackgroundColor(NodeType nodeType)
        {
            var toReturn = m_defaultNodeBackgroundColor;
            var resourceNodeType = Singleton<ResourceDatabaseNodeType>.Instance.TryGetResource(nodeType);
            if (resourceNodeType != null && resourceNodeType.m_ColorMinimapBackgroundIconWhite)
            {
                return Color.white;
            }

            return toReturn;
        }
    }
}

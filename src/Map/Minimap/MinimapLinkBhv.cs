/*
 * Component on a minimap link prefab that exposes a serialized anchor for the threat icon and an
 * Image for the route-type icon.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Map.Minimap
{
    public class MinimapLinkBhv: MonoBehaviour
    {
        [SerializeField] private Transform m_threatIconLocation;
        [SerializeField] private Image m_routeTypeIcon;

        public Vector3 GetThreatIconLocation()
        {
            return m_threatIconLocation.transform.localPosition;
        }
        
        public Transform GetThreatIconLocationTransform()
        {
            return m_threatIconLocation.transform;
        }
        
        /// <summary>
        /// A null sprite only disables the Image, so the previous sprite stays assigned while it is
        /// hidden.
        /// </summary>
        public void SetRouteTypeIcon(Sprite routeTypeIcon)
        {
            if (routeTypeIcon != null)
            {
                m_routeTypeIcon.sprite = routeTypeIcon;
                m_routeTypeIcon.enabled = true;
            }
            else
            {
                m_routeTypeIcon.enabled = false;
            }
        }
    }
}

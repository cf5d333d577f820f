/*
 * Each frame, sends this component's curvature settings to global shader properties, so any shader
 * reading those names uses them. Start caches the property IDs and picks an origin; Update then
 * writes the origin position, scaled curvature, X/Z scale and squared flat distance. OnDisable
 * zeroes origin and curvature.
 */
using Assets.Code.Math;
using UnityEngine;

namespace Assets.Code.Map
{
    [ExecuteInEditMode]
    public class MapCurvatureBhv : MonoBehaviour
    {
        [SerializeField]
        private Transform m_curveOrigin;
        [SerializeField]
        private float m_curvature;
        [SerializeField]
        private float m_flatDist;
        [Range(0, 10), SerializeField]
        private float m_scaleX = 1;
        [Range(0, 10), SerializeField]
        private float m_scaleZ = 1;
        private Vector2 m_scale = Vector2.zero;
        private int m_curveOriginId;
        private int m_curvatureId;
        private int m_scaleId;
        private int m_flatDistSqrdId;

        private void Start()
        {
            m_curveOriginId = Shader.PropertyToID("m_curveOrigin");
            m_curvatureId = Shader.PropertyToID("m_curvature");
            m_scaleId = Shader.PropertyToID("m_scale");
            m_flatDistSqrdId = Shader.PropertyToID("m_flatDistSqrd");

            // Without this fallback, Update would dereference a null origin every frame.
            if (m_curveOrigin == null)
            {
                Debug.Log("Map Curvature needs an origin transform");
                m_curveOrigin = transform;
            }
        }

        private void Update()
        {
            m_scale.x = m_scaleX;
            m_scale.y = m_scaleZ;
            Shader.SetGlobalVector(m_curveOriginId, m_curveOrigin.position);
            // The inspector value is shrunk here, so 5 reaches shaders as 0.00005.
            Shader.SetGlobalFloat(m_curvatureId, m_curvature * 0.00001f);
            Shader.SetGlobalVector(m_scaleId, m_scale);
            // Sent squared, so a flat distance of 20 arrives as 400.
            Shader.SetGlobalFloat(m_flatDistSqrdId, m_flatDist.Squared());
        }

        private void OnDisable()
        {
            // Only origin and curvature are reset; scale and flat distance keep their last values.
            Shader.SetGlobalVector(m_curveOriginId, Vector3.zero);
            Shader.SetGlobalFloat(m_curvatureId, 0.0f);
        }
    }
}

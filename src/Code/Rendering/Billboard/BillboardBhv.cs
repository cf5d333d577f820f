/*
 * Drives a looping animated billboard from a normalized progress value in [0,1). The value
 * advances each Update or is set from a Timeline clip through SetTime, and RefreshBillboard uses
 * it to sample a color gradient and optional per-axis size curves. Awake caches the renderer's
 * material and the filter's mesh, clears rotation, compensates the parents' scale and looks up the
 * main camera. OnDestroy releases the cached material and mesh.
 */
using UnityEngine;
using UnityEngine.Timeline;

namespace Code.Rendering.Billboard
{
    [ExecuteAlways, RequireComponent(typeof(MeshRenderer)), RequireComponent(typeof(MeshFilter))]
    public class BillboardBhv : MonoBehaviour, ITimeControl
    {
        /// <summary>
        /// View re-orients the object against the camera's forward axis every Update; Local keeps
        /// the identity local rotation that ResetTransform set.
        /// </summary>
        private enum BillboardAlignment { View, Local }

        [Header("Size animation")]
        [Tooltip("Starting size of the particle in world space units")]
        [SerializeField] private Vector3 m_StartingSize = Vector3.one;
        [SerializeField] private bool enableSizeCurveX = false;
        [SerializeField] private AnimationCurve sizeCurveX;
        [SerializeField] private bool enableSizeCurveY = false;
        [SerializeField] private AnimationCurve sizeCurveY;
        [SerializeField] private bool enableSizeCurveZ = false;
        [SerializeField] private AnimationCurve sizeCurveZ;
        
        [Header("Color animation")]
        [SerializeField] private Gradient colorCurve;
        [Tooltip("Set the color on the vertices of the mesh instead of the color of the material")]
        [SerializeField] private bool useVertexColor;
        [Tooltip("If the project's Color Space is Linear, color (written in gamma) must be converted to linear space before blending. This is what Apply Active Color Space does in Unity's particle systems.")]
        [SerializeField] private bool convertColorsToLinear = false;
        
        [Header("Placement")]
        [SerializeField] private BillboardAlignment billboardAlignment;

        [Header("Timing")]
        [Min(0.01f)]
        [SerializeField] private float loopTimeSeconds = 5f;
        private float m_CurrentProgress;
        private float m_LoopTimeReciprocal;

        private MeshRenderer m_Renderer;
        private Mesh m_BillboardMesh;
        private Color[] m_vertexColors;
        private Material m_Material;
        /// <summary>
        /// This is the local scale that yields m_StartingSize in world units under the current
        /// parents; the size curves multiply it per axis.
        /// </summary>
        private Vector3 m_StartingScale = Vector3.one;
        private Transform m_CameraTransform;
        private bool m_IsCameraTransformSet;

        public void SetTime(double time)
        {
            // Wraps Timeline time into one loop and normalizes it: with loopTimeSeconds 5, time 7
            // gives 2 * 0.2 = 0.4.
            m_CurrentProgress = (float)(time % loopTimeSeconds) * m_LoopTimeReciprocal;
            RefreshBillboard();
        }

        public void OnControlTimeStart() { }
        public void OnControlTimeStop() { }
        
        private void Awake()
        {
            Setup();
        }

        private void OnDestroy()
        {
            if (Application.isPlaying)
            {
                // Destroy is used while playing; in edit mode, where ExecuteAlways also runs this
                // component, DestroyImmediate is needed instead.
                if (m_Material != null) Destroy(m_Material);
                if (m_BillboardMesh != null) Destroy(m_BillboardMesh);
            }
            else
            {
                if (m_Material != null) DestroyImmediate(m_Material);
                if (m_BillboardMesh != null) DestroyImmediate(m_BillboardMesh);
            }
        }
        
        private void Setup()
        {
            m_Renderer = GetComponent<MeshRenderer>();
            var meshFilter = GetComponent<MeshFilter>();
            // renderer.material and filter.mesh return instances that belong to this object, which
            // is why OnDestroy destroys them.
            m_Material = m_Renderer.material;
            m_BillboardMesh = GetComponent<MeshFilter>().mesh;
            // The array is sized once from the vertex count, so RefreshBillboard can refill it
            // without allocating.
            m_vertexColors = new Color[m_BillboardMesh.vertexCount];
            m_LoopTimeReciprocal = 1f / (loopTimeSeconds);
            ResetTransform();
            TrySetCameraTransform();
        }
        
        private void ResetTransform()
        {
            // remove the entity's scale
            transform.localScale = Vector3.one;
            // remove any rotation
            transform.localRotation = Quaternion.identity;

            //get global scale (unsued scale) in this instances inspector
            Vector3 globalScale = transform.lossyScale;
            // Rotation and local scale were reset first, so lossyScale now reflects only the
            // parents; dividing by it lands on the requested world size, e.g. starting size 1
            // under a parent scaled 2 gives 0.5.
            m_StartingScale.x = (m_StartingSize.x / globalScale.x);
            m_StartingScale.y = (m_StartingSize.y / globalScale.y);
            m_StartingScale.z = (m_StartingSize.z / globalScale.z);
            
            // scale in local space to compensate for parent matrix
            transform.localScale = m_StartingScale;
        }
        
        private void UseMainCamera()
        {
            m_CameraTransform = Camera.main ? Camera.main.transform : null;
        }
        
        private bool TrySetCameraTransform()
        {
            UseMainCamera();
            m_IsCameraTransformSet = m_CameraTransform != null;
            return m_IsCameraTransformSet;
        }
        
        private void Update()
        {
            // always look toward the camera if this is view rotation
            if (billboardAlignment == BillboardAlignment.View)
            {
                // Only retries finding the main camera while none is held; once found it is
                // kept until that camera is destroyed.
                if (m_CameraTransform == null && TrySetCameraTransform() == false)
                {
                    // While View mode has no main camera, the frame ends here, so progress neither
                    // advances nor refreshes.
                    return;
                }
                // The target is one unit behind the object along the camera's forward axis, so the
                // object's forward points opposite the view direction and stays parallel to the
                // camera plane.
                transform.LookAt(transform.position - m_CameraTransform.forward, m_CameraTransform.up);
            }

            // Wraps to [0,1): with a 5 second loop and a 0.1 s frame, each frame adds 0.02.
            m_CurrentProgress = (m_CurrentProgress + Time.deltaTime * m_LoopTimeReciprocal) % 1;
            
            // update rendering properties
            RefreshBillboard();
        }
        
        private void RefreshBillboard()
        {
            Color color = colorCurve.Evaluate(m_CurrentProgress);
            if (convertColorsToLinear)
            {
                color = color.linear;
            }

            if (useVertexColor)
            {
                for (int i = 0; i < m_vertexColors.Length; i++)
                {
                    m_vertexColors[i] = color;
                }
                m_BillboardMesh.SetColors(m_vertexColors);
            }
            else
            {
                m_Material.color = color;
            }
            
            // Starting from the current local scale means any axis without an enabled curve keeps
            // its previous value, normally m_StartingScale.
            Vector3 newScale = transform.localScale;
            
            if (enableSizeCurveX)
                newScale.x = m_StartingScale.x * sizeCurveX.Evaluate(m_CurrentProgress);
            if (enableSizeCurveY)
                newScale.y = m_StartingScale.y * sizeCurveY.Evaluate(m_CurrentProgress);
            if (enableSizeCurveZ)
                newScale.z = m_StartingScale.z * sizeCurveZ.Evaluate(m_CurrentProgress);

            transform.localScale = newScale;
        }
    }
}

/*
 * Blends a second cubemap into the main camera's sky by putting a Skybox component with a copied
 * sky material on Camera.main while the blend is above zero. Before each frame renders, the
 * pipeline callback compares the blend with the last value it applied, and it changes the material
 * only when that value has moved. A blend of zero removes the override again. Enabling clears the
 * cached value so the next frame reapplies it, and disabling unsubscribes and removes the
 * override. The component also runs in edit mode, but it does not subscribe while its object is
 * open in prefab editing.
 */
namespace Assets.Code.Rendering {
    using UnityEngine;
    using UnityEngine.Rendering;
    using Utils;

    [ExecuteAlways]
    public class BlendSkyboxLayerBhv : MonoBehaviour {
        private const string kPropertyName_Cube2Blend = "_CubeBlend";
        private const string kPropertyName_Cube2Tex = "_Cube2";
        private const string kPropertyName_Cube2Color = "_Cube2Color";
        private const string kShaderName_DefaultSkybox = "TalbeVik/Skybox/StarMieSkybox";

        [SerializeField]
        private Texture m_Cubemap;
        [SerializeField]
        private Color m_CubeColor = Color.white;
        [SerializeField]
        [Range(0f, 1f)]
        private float m_Blend;

        private int m_PropertyId_Cube2Blend;
        private int m_PropertyId_Cube2Color;
        private Skybox m_SkyboxOverrideBhv;
        /// <summary>
        /// Starts at float.MaxValue, which the 0 to 1 blend can never equal, so the first frame
        /// after enabling always applies the blend.
        /// </summary>
        private float m_LastBlendValue = float.MaxValue;

        private void Awake() {
            this.m_PropertyId_Cube2Blend = Shader.PropertyToID(BlendSkyboxLayerBhv.kPropertyName_Cube2Blend);
            this.m_PropertyId_Cube2Color = Shader.PropertyToID(BlendSkyboxLayerBhv.kPropertyName_Cube2Color);
        }

        private void OnEnable() {
            if (this.gameObject.IsGameObjectInPrefabEditingScene()) {
                return;
            }

            RenderPipelineManager.beginFrameRendering +=
                this.RenderPipelineManagerOnbeginFrameRendering;

            // Clears the cached value so a re-enabled component reapplies the blend even when the
            // value did not change while it was disabled.
            this.m_LastBlendValue = float.MaxValue;
        }

        private void OnDisable() {
            RenderPipelineManager.beginFrameRendering -=
                this.RenderPipelineManagerOnbeginFrameRendering;

            if (Camera.main == null) {
                return;
            }

            this.RemoveSkyboxOverride(Camera.main);
        }

        private void AddSkyboxOverride(Camera camera) {
            this.m_SkyboxOverrideBhv = camera.gameObject.AddOrGetComponent<Skybox>();
            // DontSave keeps this added component out of saved scenes.
            this.m_SkyboxOverrideBhv.hideFlags = HideFlags.DontSave;

            var existingSkybox = RenderSettings.skybox;
            Material newSkybox;

            if (existingSkybox != null) {
                // Copying the material keeps per-frame color and blend writes off the shared
                // RenderSettings material.
                newSkybox = new Material(existingSkybox);
            }
            else {
                newSkybox = new Material(Shader.Find(BlendSkyboxLayerBhv.kShaderName_DefaultSkybox));
            }

            // The copy takes the source's name plus a suffix, so a source named "Sky" gives
            // "Sky(Instance)".
            newSkybox.name = (existingSkybox != null ? existingSkybox.name : newSkybox.name) + "(Instance)";

            newSkybox.SetTexture(BlendSkyboxLayerBhv.kPropertyName_Cube2Tex, this.m_Cubemap);

            this.m_SkyboxOverrideBhv.material = newSkybox;
        }

        private void RemoveSkyboxOverride(Camera camera) {
            if (this.m_SkyboxOverrideBhv == null) {
                return;
            }

            // Destroy is not allowed in edit mode, so DestroyImmediate is used when the game is
            // not playing.
            if (Application.isPlaying) {
                Destroy(this.m_SkyboxOverrideBhv);
            }
            else {
                DestroyImmediate(this.m_SkyboxOverrideBhv);
            }

            this.m_SkyboxOverrideBhv = null;
        }

        private void OnValidate() {
            // Inspector edits push the texture and color straight into the live override. Blend
            // changes are left for the frame callback to pick up.
            if (this.m_SkyboxOverrideBhv == null) {
                return;
            }

            this.m_SkyboxOverrideBhv.material.SetTexture(BlendSkyboxLayerBhv.kPropertyName_Cube2Tex, this.m_Cubemap);
            this.m_SkyboxOverrideBhv.material.SetColor(BlendSkyboxLayerBhv.kPropertyName_Cube2Color, this.m_CubeColor);
        }

        private void RenderPipelineManagerOnbeginFrameRendering(
            ScriptableRenderContext scriptableRenderContext,
            Camera[] cameras) {

            if (Camera.main == null) {
                return;
            }

            // Only a changed blend passes this check, so a color change alone reaches the material
            // only through OnValidate.
            if (this.m_Blend == this.m_LastBlendValue) {
                return;
            }

            if (this.m_Blend > 0f) {
                if (this.m_SkyboxOverrideBhv == null) {
                    this.AddSkyboxOverride(Camera.main);
                }

                this.m_SkyboxOverrideBhv.material.SetColor(
                    this.m_PropertyId_Cube2Color,
                    this.m_CubeColor);

                this.m_SkyboxOverrideBhv.material.SetFloat(this.m_PropertyId_Cube2Blend, this.m_Blend);
            }
            else if (this.m_SkyboxOverrideBhv != null) {
                this.RemoveSkyboxOverride(Camera.main);
            }

            this.m_LastBlendValue = this.m_Blend;
        }
    }
}

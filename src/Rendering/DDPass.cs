using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace Assets.Code.Rendering
{
    /// <summary>
    /// Base of the game's full screen passes: owns the settings and a material made from the
    /// subclass's shader, and only runs once both exist.
    /// </summary>
    public abstract class DDPass<TSettings> : ScriptableRenderPass where TSettings : class
    {
        private Material m_Material;

        protected DDPass(RenderPassEvent renderPassEvent, TSettings settings, string tag)
        {
            this.renderPassEvent = renderPassEvent;
            Settings = settings;
        }

        public TSettings Settings { get; set; }
        public abstract string ShaderPath { get; }

        protected Material Material
        {
            get
            {
                if (m_Material == null)
                {
                    Shader shader = Shader.Find(ShaderPath);
                    if (shader != null)
                    {
                        m_Material = new Material(shader);
                    }
                }
                return m_Material;
            }
        }

        protected virtual bool Ready => Settings != null && Material != null;

        protected abstract void SetProps();
    }
}

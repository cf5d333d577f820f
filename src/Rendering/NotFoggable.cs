/*
 * Keeps a static list of enabled components whose renderer and shared material were found on
 * enable, and Draw records each visible one into a given command buffer with that material.
 * Components lacking either are never listed.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.Rendering;
namespace Assets.Code.Rendering
{
    [ExecuteAlways, RequireComponent(typeof(Renderer))]
    public class NotFoggable : MonoBehaviour
    {
        /// <summary>
        /// Shared by all instances; entries are added in OnEnable and removed in OnDisable.
        /// </summary>
        private static List<NotFoggable> renderers = new List<NotFoggable>();
        public static IReadOnlyList<NotFoggable> Renderers => renderers;

        public Renderer Renderer{ get; private set; }
        public Material Material{ get; private set; }

        private void OnEnable()
        {
            Renderer = GetComponent<Renderer>();

            if(Renderer != null)
            {
                // Captured once, so a later material change takes effect only after re-enabling.
                Material = Renderer.sharedMaterial;
            }

            if(!renderers.Contains(this))
            {
                if(Renderer != null && Material != null)
                {
                    renderers.Add(this);
                }
            }
        }

        private void OnDisable()
        {
            if(renderers.Contains(this))
            {
                renderers.Remove(this);
            }
        }

        public static void Draw(CommandBuffer buffer)
        {
            foreach(var renderer in Renderers)
            {
                // isVisible skips renderers that no camera currently sees.
                if(renderer.Renderer.isVisible)
                    buffer.DrawRenderer(renderer.Renderer, renderer.Material);
            }
        }
    }
}

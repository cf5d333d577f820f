using UnityEngine;

namespace Assets.Code.Rendering
{
    /// <summary>
    /// Marks an int field as an index into the render pipeline's list of renderers.
    /// </summary>
    public class RendererIndexAttribute : PropertyAttribute
    {
    }
}

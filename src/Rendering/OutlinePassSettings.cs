using System;

namespace Assets.Code.Rendering
{
    /// <summary>
    /// One set of outline pass values; the outline feature keeps one per screen resolution.
    /// </summary>
    [Serializable]
    public class OutlinePassSettings
    {
    }
}

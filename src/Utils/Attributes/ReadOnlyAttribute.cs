using UnityEngine;

namespace Assets.Code.Utils.Attributes
{
    /// <summary>
    /// Makes field visible in play mode, but readonly
    /// </summary>
    public class ReadOnlyAttribute : PropertyAttribute
    {
        public ReadOnlyAttribute()
        {
        }
    }
}

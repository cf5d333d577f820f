/*
 * Marker property attribute with no data or constructor arguments.
 */
using UnityEngine;

namespace Assets.Code.Utils.Attributes
{
    public class TagAttribute : PropertyAttribute
    {
        public TagAttribute()
        {

        }
    }
}

/*
 * Marker attribute for fields and properties. It may be applied more than once to the same member
 * and holds no data.
 */
using System;

namespace Assets.Code.Utils.Serialization
{
    [AttributeUsage(AttributeTargets.Property 
                    | AttributeTargets.Field, 
        AllowMultiple = true)]
    public class DontSerializeToJsonAttribute : Attribute
    {
        public DontSerializeToJsonAttribute() {}
    }
}

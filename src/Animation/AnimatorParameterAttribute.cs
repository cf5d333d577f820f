/*
 * Tags a serialized field with an animator parameter type, which the constructor stores in a
 * read-only property.
 */
using UnityEngine;

namespace Assets.Code.Animation
{
    public class AnimatorParameterAttribute : PropertyAttribute
    {
        public AnimatorControllerParameterType parameterType { get; private set; }

        public AnimatorParameterAttribute(AnimatorControllerParameterType parameterType)
        {
            this.parameterType = parameterType;
        }
    }
}

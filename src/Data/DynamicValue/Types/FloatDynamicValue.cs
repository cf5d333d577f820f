using System;

namespace Assets.Code.Data.DynamicValue.Types
{
    /// <summary>
    /// A dynamic value containing a float or a ScriptableFloatParameter
    /// </summary>
	[Serializable]
    public class FloatDynamicValue : DynamicValue<float, ScriptableFloatParameter>
    {
    }
}

using System;

namespace Assets.Code.Data.DynamicValue.Types
{
    /// <summary>
    /// A dynamic value containing an int or a ScriptableIntParameter
    /// </summary>
	[Serializable]
    public class IntDynamicValue : DynamicValue<int, ScriptableIntParameter>
    {
    }
}

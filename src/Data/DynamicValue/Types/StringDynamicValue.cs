using System;

namespace Assets.Code.Data.DynamicValue.Types
{
    /// <summary>
    /// A dynamic value containing a string or a ScriptableStringParameter
    /// </summary>
	[Serializable]
    public class StringDynamicValue : DynamicValue<string, ScriptableStringParameter>
    {
	}
}

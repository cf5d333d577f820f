using System;

namespace Assets.Code.Data.DynamicValue.Types
{
    /// <summary>
    /// A dynamic value containing a bool or a ScriptableBoolParameter
    /// </summary>
	[Serializable]
    public class BoolDynamicValue : DynamicValue<bool, ScriptableBoolParameter>
    {
    }
}

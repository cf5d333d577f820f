using System;
using UnityEngine;

namespace Assets.Code.Data.DynamicValue.Types
{
	/// <summary>
	/// A dynamic value containing a Transform or a ScriptableTransformParameter
	/// </summary>
	[Serializable]
	public class TransformDynamicValue : DynamicValue<Transform, ScriptableTransformParameter>
	{
	}
}

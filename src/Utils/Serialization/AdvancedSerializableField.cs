using System;
using UnityEngine;

namespace Assets.Code.Utils.Serialization
{
    [Serializable]
    public class AdvancedSerializableField
    {
		/// <summary>
		/// This function can be used to create a safe copy of  an object.
		/// </summary>
		public virtual AdvancedSerializableField GetDeserializedObject(bool keepSerializedData)
		{
			// The default returns this same instance and not a copy, so callers share state with
			// the serialized field.
			return this;
		}

		public virtual void DoSerialize()
		{

		}
    }
}

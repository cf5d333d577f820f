/*
 * Wraps one serialized value of type T, set at construction and read through GetValue, as an
 * AdvancedSerializableField that the serialization walk visits.
 */
using UnityEngine;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Utils
{
	[System.Serializable]
	public class UpdatedValue<T> : AdvancedSerializableField
	{
		[SerializeField]
		private T m_value;

		public UpdatedValue(T startValue)
		{
			this.m_value = startValue;
		}

		public T GetValue()
		{
			return m_value;
		}

		public void Update(float elapsedTime)
		{

		}
	}
}

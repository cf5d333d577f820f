/*
 * ScriptableObject base that routes Unity's serialization callbacks to AdvancedSerializationUtils.
 * Every OnAfterDeserialize deserializes, keeping serialized data only in edit mode, and every
 * OnBeforeSerialize serializes, deserializing first when a subclass opts in. Unlike the
 * MonoBehaviour variant, no flag limits these to one run.
 */
using UnityEngine;

namespace Assets.Code.Utils.Serialization
{
	public class AdvancedScriptableObject : ScriptableObject, ISerializationCallbackReceiver
	{
		bool m_DidChangeInEditMode = false;

		public virtual void OnEnteredEditModeValidate()
		{ }

		public virtual void OnExitingEditModeValidate()
		{ }

		public virtual void OnEnteredPlayModeValidate()
		{ }

		public virtual void OnExitingPlayModeValidate()
		{ }

		public virtual void OnValidate()
		{
			if (EditorApplicationUtils.IN_EDIT_MODE)
			{
				m_DidChangeInEditMode = true;
			}
		}

		/// <summary>
		/// Override in derived class as needed.
		/// </summary>
		protected virtual bool DeserializeOnEditorSerializeStep()
		{
			return false;
		}

		public virtual void OnBeforeSerialize()
		{
			if (DeserializeOnEditorSerializeStep())
			{
				AdvancedSerializationUtils.Deserialize(this, true);
			}

			AdvancedSerializationUtils.Serialize(this);
		}

		public virtual void OnAfterDeserialize()
		{
			AdvancedSerializationUtils.Deserialize(this, EditorApplicationUtils.IN_EDIT_MODE);
		}
	}
}

/*
 * MonoBehaviour base that hands Unity's serialization callbacks to AdvancedSerializationUtils.
 * OnAfterDeserialize deserializes once per instance outside edit mode and on every call in edit
 * mode. OnBeforeSerialize always serializes, and first deserializes once when a subclass opts in.
 */
using UnityEngine;

namespace Assets.Code.Utils.Serialization
{
    public class AdvancedMonoBehaviour : MonoBehaviour, ISerializationCallbackReceiver
    {
        bool m_deserialized = false;

		/// <summary>
		/// Override in derived class as needed.
		/// </summary>
		protected virtual bool DeserializeOnEditorSerializeStep()
		{
			return false;
		}

        public virtual void OnBeforeSerialize()
        {
			var scene = gameObject.scene;
			// When the object is not in a valid, named scene, the flag is cleared so the opt-in
			// deserialize step runs again.
			if (!gameObject.scene.IsValid() || gameObject.scene.name == null)
			{
				m_deserialized = false;
			}

			if (!m_deserialized && DeserializeOnEditorSerializeStep())
            {
                AdvancedSerializationUtils.Deserialize(this, true);
                m_deserialized = true;
            }

            AdvancedSerializationUtils.Serialize(this);
        }

        public virtual void OnAfterDeserialize()
        {
            if (!m_deserialized || EditorApplicationUtils.IN_EDIT_MODE)
            {
				AdvancedSerializationUtils.Deserialize(this, EditorApplicationUtils.IN_EDIT_MODE);
                m_deserialized = true;
            }
        }
    }
}

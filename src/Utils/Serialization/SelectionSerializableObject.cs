/*
 * Base for serializable selections that store the chosen item's name in m_selectedName. Subclasses
 * supply the list of valid names by overriding GetSelectionNames and may hook Unity's
 * serialization callbacks, which do nothing here.
 */
using Assets.Code.Utils.Interfaces;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Utils.Serialization
{
    [Serializable]
    public class SelectionSerializableObject :
		ISerializationCallbackReceiver
    {
		/// <summary>
		/// Returns the name of the selected object
		/// </summary>
		public string GetSelectedName()
		{
			return m_selectedName;
		}
		
        public virtual List<String> GetSelectionNames()
        {
            // Fails loudly with the concrete type's name when a subclass omits its override.
            throw new NotImplementedException(GetType().FullName + " must implement GetSelectionNames()");
        }
		
		public virtual void OnBeforeSerialize() { }
		public virtual void	OnAfterDeserialize() { }

		[SerializeField] protected String m_selectedName = "";
    }
}

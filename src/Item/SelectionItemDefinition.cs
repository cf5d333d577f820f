using Assets.Code.Library;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using UnityEngine;

namespace Assets.Code.Item
{
    /// <summary>
    /// This is a basic item selection for UI elements and such that also can have the option
    /// to set null, instead of a specific item. 
    /// </summary>
    [System.Serializable]
    public class SelectionItemDefinition
    {
        /// <summary>
        /// Stores only the item name; the definition is looked up on demand from the item library.
        /// </summary>
        [SearchableText(typeof(LibraryItem), 30)]
        [SerializeField] private string m_selectedName = "";

        /// <summary>
        /// Cached selection of the item. Clear this if the selection is updated.
        /// </summary>
        private ItemDefinition m_definition;

        /// <summary>
        /// Get the item at the current selection.
        /// </summary>
        public ItemDefinition GetSelection()
        {
            // A failed lookup is not cached, so an unmatched name is looked up again on every
            // call.
            if (this.m_definition == null)
            {
                this.m_definition = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(this.m_selectedName);
            }

            return this.m_definition;
        }
        
        /// <summary>
        /// Returns the name of the element that is selected.
        /// </summary>
        /// <returns>The name of the element that is selected.</returns>
        public override string ToString()
        {
            return this.m_selectedName;
        }
    }
}

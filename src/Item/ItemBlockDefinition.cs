using System.Collections.Generic;
using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.Utils;

namespace Assets.Code.Item
{
    public class ItemBlockDefinition : ILibraryElement<string>
    {
        #region Fields and Properties

        public readonly string m_Id;
        public List<string> m_ItemIds;

        #endregion

        #region Constructors

        public ItemBlockDefinition()
        {
            // The list exists before CSV parsing runs, so parsing can append to it and an empty
            // block still has a non-null list.
            m_ItemIds = new List<string>();
        }

        public ItemBlockDefinition(string id, string csvText) : this()
        {
            m_Id = id;
            // Parses the text into this object, with m_Id identifying the source. m_Id is
            // readonly, so it must be assigned here before parsing, and it stays null on the
            // parameterless path.
            CsvUtils.ParseText(csvText, m_Id, this, true, null);
        }

        #endregion

        #region ILibraryElement Interface Implementation

        public bool IsKeyEqual(string key)
        {
            // Keys are compared with exact, case-sensitive string equality.
            return m_Id == key;
        }

        public string GetKey()
        {
            return m_Id;
        }

        public bool Validate()
        {
            // Always passes, because item ids can only be checked once the item library is loaded.
            return true;
        }

        #endregion

        #region Post Library Load Processing

        /// <summary>
        /// Some of our validation must occur after the item library has loaded.
        /// One such check is to verify that each item definition id we've stored is actually
        /// registered in the library.
        /// </summary>
        public void PostItemLibraryLoadValidate()
        {
            var itemLibrary = Library<string, ItemDefinition>.Instance;

            foreach (var item in m_ItemIds)
            {
                // Each unknown id is logged separately and stays in the list. Duplicate bad ids
                // produce one log entry apiece.
                if (itemLibrary.GetLibraryElement(item) == null)
                {
                    ValidationCheckUtils.LogValidationFail(string.Format("ItemBlock: [{0}] has " +
                        "invalid item id [{1}]", this.m_Id, item));
                }
            }
        }

        #endregion
    }
}

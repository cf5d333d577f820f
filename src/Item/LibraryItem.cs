using System.Collections.Generic;
using System.Linq;
using Assets.Code.Library;
using Assets.Code.Resource;
using Assets.Code.Utils;

namespace Assets.Code.Item
{
    /// <summary>
    /// Loads every item definition from the text resource database and builds de-duplicated indexes
    /// of type ids, tags and skill ids.
    /// </summary>
    public class LibraryItem : Library<string, ItemDefinition>
    {
        public ResourceDatabaseText m_resourceDatabase;

        private List<string> m_AllTypeAndSubTypeIds;

        private List<string> m_AllTags;

        private List<string> m_AllItemSkillIds;

        ////////////////////////////////////////////////////////////////////////////////

        #region Protected Methods

        protected override void InitInternal()
        {
            // Lists are rebuilt on every init, so a second init does not accumulate entries from
            // the previous one.
            this.m_AllTypeAndSubTypeIds = new List<string>();
            this.m_AllTags = new List<string>();
            this.m_AllItemSkillIds = new List<string>();

            // This actually creates the data.
            int count = this.m_resourceDatabase.GetNumberOfResources();
            for (int i = 0; i < count; ++i)
            {
                ResourceText resource = this.m_resourceDatabase.GetResourceAtIndex(i);
                ItemDefinition itemDef = new ItemDefinition(resource.m_Name, resource.m_Data);
                this.AddLibraryElement(itemDef);

                // Keep track of all type and subtype Ids.
                //
                this.m_AllTypeAndSubTypeIds.Add(itemDef.GetTypeAndSubTypeId());

                // Keep track of all tags.
                //
                this.m_AllTags.AddRange(itemDef.m_tags);

                // Keep track of all item skill Ids.
                //
                var actorDataSkill = itemDef.GetActorDataSkill();
                // Items without an actor skill add nothing to the skill index.
                if (actorDataSkill != null)
                {
                    this.m_AllItemSkillIds.Add(actorDataSkill.Id);
                }
            }

            // Duplicates are removed only after all items are read; each list keeps first-seen
            // order, e.g. tags a,b,a,c become a,b,c.
            this.m_AllTypeAndSubTypeIds = this.m_AllTypeAndSubTypeIds.Distinct().ToList();
            this.m_AllTags = this.m_AllTags.Distinct().ToList();
            this.m_AllItemSkillIds = this.m_AllItemSkillIds.Distinct().ToList();
        }

        protected override void DestroyInternal()
        {
            // Null checks allow destroy to run before init or twice in a row.
            if (this.m_AllTags != null)
            {
                this.m_AllTags.Clear();
                this.m_AllTags = null;
            }

            if (this.m_AllItemSkillIds != null)
            {
                this.m_AllItemSkillIds.Clear();
                this.m_AllItemSkillIds = null;
            }
        }
        #endregion Protected Methods

        ////////////////////////////////////////////////////////////////////////////////

        #region Public Methods

        public override IResourceDatabase GetResourceDatabase()
        {
            return this.m_resourceDatabase;
        }

        /// <summary>
        /// Gets a list of item Ids that have the provided unlock Id. Useful for finding items that belong to a card battle within an encounter.
        /// </summary>
        /// <param name="unlockId">The unlock Id to search for. Generally this is referred to as the "CardBattleId".</param>
        /// <returns>list of item Ids that have the provided unlock Id</returns>
        public IReadOnlyList<string> GetItemIdsForUnlockId(string unlockId)
        {
            // Does a full scan of the library on every call; an unlock id no item uses yields an
            // empty list.
            return GetLibraryElementKeys(
                (ItemDefinition itemDefinition) =>
                {
                    return itemDefinition.GetUnlockId() == unlockId;
                });
        }

        public static LibraryItem LibraryItemInstance
        {
            // Null if the registered item library singleton is not a LibraryItem.
            get { return SingletonMonoBehaviour<Library<string, ItemDefinition>>.s_instance as LibraryItem; }
        }

        /// <summary>
        /// Gets a list of all the type and subtype Ids within the library. 
        /// </summary>
        public IReadOnlyList<string> AllTypeAndSubTypeIds
        {
            // Null before init and, for tags and skill ids, after destroy.
            get { return this.m_AllTypeAndSubTypeIds; }
        }

        /// <summary>
        /// Gets a list of all the tags within the library. 
        /// </summary>
        public IReadOnlyList<string> AllTags
        {
            get { return this.m_AllTags; }
        }

        /// <summary>
        /// Gets a list of all the item skill Ids within the library. 
        /// </summary>
        public IReadOnlyList<string> AllItemSkillIds
        {
            get { return this.m_AllItemSkillIds; }
        }
        #endregion Public Methods
    }
}

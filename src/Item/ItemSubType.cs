using Assets.Code.Audio;
using Assets.Code.Library;
using Assets.Code.Utils;
using FMODUnity;

namespace Assets.Code.Item
{
    /// <summary>
    /// Subtypes that can exist within a main item type (to provide extra item behavior).
    /// </summary>
    public class ItemSubType : ILibraryElement<string>
    {
        /// <summary>
        /// Key used by the subtype library; set from the resource name, not from the parsed text.
        /// </summary>
        public readonly string m_Id;
        public readonly int m_SortPriority;

        /// <summary>
        /// The item's minimum required count before a generic loot narration is added. -1 if doesn't have narration.
        /// </summary>
        public readonly int m_MinRequiredCountLootNarrationIndex = -1;

        /// <summary>
        /// Optional ID for narration event when a subtype item is looted by the player. Item can override.
        /// </summary>
        public readonly string m_LootNarrationTag;

        /// <summary>
        /// Optional trinket equip SFX event path to override the default.
        /// </summary>
        private string m_TrinketEquipSfxOverrideEventPath;
        /// <summary>
        /// Resolved lazily from the override path or the default and then cached; a null reference
        /// means not yet resolved.
        /// </summary>
        private EventReference m_TrinketEquipSfxEventRef;

        /// <summary>
        /// The id is assigned before parsing, so parsed text can fill other fields but the key is
        /// always the resource name.
        /// </summary>
        public ItemSubType(string parseId, string csvText)
        {
            this.m_Id = parseId;
            CsvUtils.ParseText(csvText, parseId, this, true, null);
        }

        public bool IsKeyEqual(string key)
        {
            return this.m_Id == key;
        }

        public string GetKey()
        {
            return this.m_Id;
        }

        /// <summary>
        /// Subtypes have no checks of their own, so every parsed subtype is accepted.
        /// </summary>
        public bool Validate()
        {
            return true;
        }

        /// <summary>
        /// The SFX event override (or default) to use when equipping a trinket item. 
        /// </summary>
        public EventReference TrinketEquipSfxEventRef
        {
            get
            {
                // Resolution runs only once; after the first call the cached reference is
                // returned, so later changes to the path are not picked up.
                if (this.m_TrinketEquipSfxEventRef.IsNull)
                {
                    // An empty path counts the same as a missing one and falls back to the default
                    // trinket equip event.
                    if (!string.IsNullOrEmpty(this.m_TrinketEquipSfxOverrideEventPath))
                    {
                        this.m_TrinketEquipSfxEventRef = AudioEventUtils.MakeEventReference(this.m_TrinketEquipSfxOverrideEventPath);
                    }
                    else
                    {
                        this.m_TrinketEquipSfxEventRef = AudioPathsBhv.TrinketEquip;
                    }
                }

                return this.m_TrinketEquipSfxEventRef;
            }
        }

    } // End of ItemSubType
}

using Assets.Code.Cost;

namespace Assets.Code.Item
{
    public interface IItemDefinitionFilter
    {
        /// <summary>
        /// Return true if the item definition passes the filter.
        /// </summary>
        bool IsValid(ItemDefinition itemDefinition);
    }

    // WARNING: DO NOT ADD ANYTHING TO THIS INTERFACE UNLESS SPECIFICALLY TOLD TO BY A PROGRAMMER!
    // This interface is meant to be somewhat ephemeral, during the flexibility of relationship and item overhauls.
    //
    //  Any tightly bound representation of an item instance should be performed with ItemIdInstanceAdapter instead.
    //  It will interpret what the ids actually mean as an item, and return for you.
    public interface IReadOnlyItemInstance
    {
        /// <summary>
        /// Qty, purchased qty and max qty are separate counts; IsMaxed tests against the max.
        /// </summary>
        int GetQty();
        int GetPurchasedQty();
        int GetMaxQty();
        bool IsMaxed();

        ItemType GetItemType();
        ItemDefinition GetItemDefinition();

        /// <summary>
        /// Is compares with a definition, while IsSame compares with another instance.
        /// </summary>
        bool Is(ItemDefinition itemDef);
        bool IsSame(IReadOnlyItemInstance other);
        bool IsStackable();
        bool IsCombinable();
        bool IsConsumable();
        bool IsNew();

        /// <summary>
        /// Roll returns a score that may differ from call to call.
        /// </summary>
        int RollRunEndGameScore();
        int RollDiscardGameScore();

        int GetDurationAmount();
        string GetName();

        /// <summary>
        /// The only mutating member of this read-only interface.
        /// </summary>
        void SetName(string name);

        /// <summary>
        /// Check the Has flags before reading the cost definitions.
        /// </summary>
        bool HasBuyCost { get; }
        bool HasSellCost { get; }
        CostDefinition BuyCostDefinition { get; }
        CostDefinition SellCostDefinition { get; }
    }
}

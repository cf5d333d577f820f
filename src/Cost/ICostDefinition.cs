/*
 * Describes a price made of a run value, a profile value and an item quantity, each scaled by a
 * multiplier. The Has flags say which of these parts apply, and the inherited
 * IItemDefinitionFilter decides which item definitions count.
 */
using Assets.Code.Item;
using Assets.Code.Profile;
using Assets.Code.Run;

namespace Assets.Code.Cost
{
    public interface ICostDefinition : IItemDefinitionFilter
    {
        float GetRunValue(float multiplier);
        float GetProfileValueValue(float multiplier = 1f);
        int GetItemQty(float multiplier);

        bool HasRunValueCost { get; }
        bool HasItemCost { get; }
        bool HasProfileValueCost { get; }

        RunValueType RunValueType { get; }
        ProfileValueType ProfileValueType { get; }

        string ItemId { get; }
        string ItemTag { get; }
    }
}

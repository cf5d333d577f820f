/*
 * Defines the vocabulary a condition is built from: which actors it looks at, what data it is
 * calculated from, and how its number is compared. IConditionDefinition combines the actor and
 * number enums with a ConditionType, an id, a string and a number. An evaluator reads these values
 * from it without being able to change them.
 */
using UnityEngine;

namespace Assets.Code.Condition
{
    public enum ConditionActorType
    {
        NONE,
        PERFORMER,
        TARGET,
        BOTH,
        PARTY,
        MONSTERS,
        PERFORMER_TARGET_DIFFERENCE,
        TARGET_PERFORMER_DIFFERENCE,
        PERFORMER_NEIGHBOR_FRONT,
        PERFORMER_NEIGHBOR_BACK,
        TARGET_NEIGHBOR_FRONT,
        TARGET_NEIGHBOR_BACK,

        /// <summary>
        /// Sentinel whose value is the member count, 12; new actor types go above it so it keeps
        /// that value.
        /// </summary>
        COUNT,
    }

    public enum ConditionCalculationType
    {
        ALWAYS,
        ACTOR,
        CAMPAIGN,
        RUN,
        PROFILE,
        SKILL,
        ITEM,
        NODE,
        BATTLE,
        RESIST,
        ROSTER_STATUS,
        RELATIONSHIP,
        OVERSTRESS,
        MULTIPLE,

        /// <summary>
        /// Sentinel equal to 14, the number of calculation types; it must stay last.
        /// </summary>
        COUNT,
    }

    public enum ConditionNumberType
    {
        EQUAL,
        LESS_THAN,
        LESS_THAN_OR_EQUAL,
        GREATER_THAN,
        GREATER_THAN_OR_EQUAL,
        MULTIPLE,
        PARAMETER,
        BOOL,

        /// <summary>
        /// Sentinel equal to 8, the number of comparison types; it must stay last.
        /// </summary>
        COUNT
    }

    public interface IConditionDefinition
    {
        string Id { get; }
        ConditionType ConditionType { get; }
        ConditionActorType ConditionActorType { get; }
        ConditionActorType SourceConditionActorType { get; }
        string ConditionString { get; }
        /// <summary>
        /// The number the condition is compared against, read together with ConditionNumberType.
        /// </summary>
        float ConditionNumber { get; }
        ConditionNumberType ConditionNumberType { get; }
        // The Condition is asking about the target vs the performer.
        bool ConditionMetTarget { get; }
        bool IsInverse { get; }
        // Should the condition's components HUD element be shown when it's active
        bool IsVisible { get; }
    }
}

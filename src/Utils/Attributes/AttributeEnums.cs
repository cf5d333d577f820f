/*
 * Two enums: how something is disabled, either read-only or not drawn, and which comparison to
 * apply.
 */
namespace Assets.Code.Utils.Attributes
{
    /// <summary>
    /// Neither enum has a member for 0, so a default value matches no named member.
    /// </summary>
    public enum DisablingType
    {
        READ_ONLY = 2,
        DONT_DRAW = 3
    }


    public enum ComparisonType
    {
        EQUALS = 1,
        NOT_EQUAL = 2,
        GREATER_THAN = 3,
        SMALLER_THAN = 4,
        SMALLER_OR_EQUAL = 5,
        GREATER_OR_EQUAL = 6,
        EMPTY = 7
    }
}

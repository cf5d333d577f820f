using System;

namespace Assets.Code.Token
{
    // I don't like where this is but moving Token.cs into the same folder would cause a nameclash with properties/default/token
    public enum TokenConsumeType
    {
        /// <summary>
        /// COUNT stays last, so its value (4) equals the number of consume types.
        /// </summary>
        INSTANT,
        DELAYED,
        UNTRACKED,
        PREVIOUS_RESULT,
        COUNT
    }

    /**
     * Used for tokens that may be eaten up during a combat encounter.
     * Defines how it should be consumed between performer and target.
     **/
    [Serializable]
    public enum TokenConsumeInSkillType
    {
        // try to use token on target first then if none there attempt to consume
        // from performer
        TARGET_THEN_PERFORMER,
        // Token checks are made on both performer and target and consumed if found. Always.
        BOTH_ALWAYS,
        /// <summary>
        /// COUNT (2) equals the number of consume modes, and inserting a member before it shifts
        /// the serialized values.
        /// </summary>
        COUNT
    }
}

/*
 * Tag strings that mark buffs and debuffs, plus tags for buff and debuff pop text.
 */
namespace Assets.Code.Buff
{
    public static class CommonBuffTags
    {
        public const string TAG_BUFF = "buff";
        public const string TAG_DEBUFF = "debuff";
        public const string TAG_BUFF_POP_TEXT = "buff_pop_text";
        public const string TAG_DEBUFF_POP_TEXT = "debuff_pop_text";
    }
}

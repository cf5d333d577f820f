/*
 * String keys under which the altar's UI templates read values from a data context. The templates
 * and the code filling the context must use the same constant.
 */
namespace Assets.Code.UI
{
    /// <summary>
    /// Data context keys shared by the altar's UI templates.
    /// </summary>
    public static class TextTemplateKeys
    {
        public const string ACTOR_NAME = "actor_name";
        public const string ACTOR_SPRITE = "actor_sprite";
        public const string ITEM_ICON = "item_icon";
        public const string LOCKED_ICON = "locked_icon";
        public const string MEMORY_LOCKED = "memory_locked";
        public const string MEMORY_SELECTABLE = "memory_selectable";
        public const string STAT_NAME = "stat_name";
        public const string STAT_SPRITE = "stat_sprite";
    }
}

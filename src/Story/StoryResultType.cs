namespace Assets.Code.Story
{
    public enum StoryResultType
    {
        /// <summary>
        /// NONE is 0, and COUNT is 4, the number of members before it.
        /// </summary>
        NONE,
        // Everything below has a following Result Handler object
        DRIVING,
        COMBAT,
        UI,
        // If this becomes the first enum, change above comment
        COUNT
    }
}

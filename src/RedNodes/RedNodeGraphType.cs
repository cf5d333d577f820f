namespace Assets.Code.RedNodes
{
    // The TalbeVik Graph library does not like these being defined on the asset. Crashes constantly
    public enum RedNodeGraphType
    {
        /// <summary>
        /// NONE is the zero value, so it is the default for an unset graph type.
        /// </summary>
        NONE,
        STORY,
        BANTER,
        AI
    }
}

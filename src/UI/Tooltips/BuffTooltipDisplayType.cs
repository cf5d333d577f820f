namespace Assets.Code.UI.Tooltips
{
    /// <summary>
    /// Individual is 0, so it is the default.
    /// </summary>
    public enum BuffTooltipDisplayType
    {
        /// <summary>
        /// All status tooltips are displayed individually
        /// </summary>
        Individual,

        /// <summary>
        /// All living status based tooltips are combined into single tootip
        /// </summary>
        Combined
    }
}

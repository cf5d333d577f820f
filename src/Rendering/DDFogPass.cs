namespace Assets.Code.Rendering
{
    /// <summary>
    /// The fog pass. Outside play mode it renders only while edit-mode rendering is enabled.
    /// </summary>
    public static class DDFogPass
    {
        public static bool EditModeEnabled { get; set; }
    }
}

namespace Assets.Code.Actor
{
    public enum ActorArtSize
    {
        /// <summary>
        /// The default size, used when neither Short nor Large applies.
        /// </summary>
        Medium,
        // art width is short
        Short,
        // art is 2x2 spaces and 2x height on screen, should be reserved for bosses
        Large
    }
}

namespace Assets.Code.Actor
{
    /// <summary>
    /// Purely so that both <see cref="ResourceActor" /> and <see cref="ResourceActorArt" /> can share an implementation of .name
    /// </summary>
    public interface INamedResourceActor
    {
        /// <summary>
        /// Lower-case so that the name property Unity objects already have can satisfy it.
        /// </summary>
        string name { get; }
    }
}

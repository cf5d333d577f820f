namespace Assets.Code.Actor
{
    /// <summary>
    /// Purely so that both <see cref="ResourceActor" /> and <see cref="ResourceActorArt" /> can share an implementation of .BaseResourceActor
    /// </summary>
    public interface IResourceActorAccessor : INamedResourceActor
    {
        /// <summary>
        /// Lets both ResourceActor and ResourceActorArt reach the base actor resource.
        /// </summary>
        ResourceActor BaseResourceActor { get; }
    }
}

namespace Assets.Code.Library
{
    /// <summary>
    /// Used to determine the keys of the resources, for example with Inks, the key is an ink id (inkId)
    /// </summary>
    public interface ILibraryElement<libraryElementKey>
    {
        /// <summary>
        /// Keys are of a generic type, for example an ink id.
        /// </summary>
        bool IsKeyEqual(libraryElementKey key);
        libraryElementKey GetKey();
        bool Validate();
    }

}

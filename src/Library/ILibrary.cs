/*
 * A library exposes its resource database and the number of elements it holds.
 */
using Assets.Code.Resource;

namespace Assets.Code.Library
{
    public interface ILibrary
    {
        IResourceDatabase GetResourceDatabase();
        int GetNumberOfLibraryElements();
    }
}

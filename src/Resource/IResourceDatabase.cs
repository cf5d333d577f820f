/*
 * Lists resource names by index, gives their count and names the resource type.
 */
namespace Assets.Code.Resource
{
    public interface IResourceDatabase
    {
        public int GetNumberOfResources();
        public string GetResourceNameAtIndex(int index, bool includeTypeIfPossible);
        public string GetResourceTypeName();
    }
}

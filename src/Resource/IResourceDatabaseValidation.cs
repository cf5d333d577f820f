/*
 * Checks whether a resource name is valid and names the resource type.
 */
namespace Assets.Code.Resource
{
    public interface IResourceDatabaseValidation
    {
        public bool GetIsValid(string checkResourceName, bool includeTypeIfPossible);
        public string GetResourceTypeName();
    }
}

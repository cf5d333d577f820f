/*
 * Holds one string constant for code that refers to Addressables names.
 */
namespace Assets.Code.Resource
{
	public class ResourceConstants
	{
		//Addressables names
		public const string ASSET_DATABASE_LABEL_RESOURCE_DATABASE_UPDATE = "ResourceDatabaseUpdate";
	}
}

/*
 * Asset menu entry for creating a database of inn resource assets.
 */
using UnityEngine;
using Assets.Code.Resource;

namespace Assets.Code.Inn
{
   [CreateAssetMenu(fileName = "InnDatabase", menuName = "TalbeVik/ResourceDatabase/Inn")]
   public class ResourceDatabaseInns : ResourceDatabaseObject<ResourceInns>
   {
   }
}

using UnityEngine;

using Assets.Code.Resource;

namespace Assets.Code.Dot
{
	//-------------------------------------------------------------------------------------------------
	[CreateAssetMenu(fileName = "DotDatabase", menuName = "Game Studio/ResourceDatabase/Dots")]
	public class ResourceDatabaseDots : ResourceDatabaseObject<ResourceDot>
	{
	}
}

/*
 * Asset collection of battle modifier resources that reuses the generic resource database
 * behaviour with no additions.
 */
using UnityEngine;

namespace Assets.Code.Combat.BattleModifier
{
	[CreateAssetMenu( fileName = "BattleModifierDatabase", menuName = "Oakvale Games/ResourceDatabase/BattleModifier" )]
	public class ResourceDatabaseBattleModifier : Resource.ResourceDatabaseObject<ResourceBattleModifier>
	{

	}
}

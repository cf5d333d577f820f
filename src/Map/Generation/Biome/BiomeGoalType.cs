/*
 * Kinds of biome goals, based on an equipped item, a run value, a visited node, or a battle's
 * source or tag; COUNT equals 8.
 */
namespace Assets.Code.Map.Generation.Biome
{
	public enum BiomeGoalType
	{
		STAGE_COACH_ITEM_EQUIPPED,
		RUN_VALUE,
		NODE_VISITED,
		BATTLE_STARTED_SOURCE,
		BATTLE_FINISHED_SOURCE,
		BATTLE_STARTED_TAG,
		BATTLE_FINISHED_TAG,
		CONCLUD_COLLAIDOR,
		COUNT
	}
}

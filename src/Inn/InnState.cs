/*
 * Inn states in declared order from INACTIVE to END; COUNT equals 14 and must stay last.
 */
namespace Assets.Code.Inn
{
	public enum InnState
	{
		INACTIVE,
		PRELOAD,
		START,
        LOAD,
        SCORE,
		EFFECTS,
        ADD_QUIRKS,
		WAIT_TO_CLOSE_RESULTS,
		LOOT_INN_EXCLUSIVE,
		LOOT_BIOME_GOAL,
		LOOT_INN_COMBINED,
		SAVE,
		WAIT_ON_PLAYER,
		END,
		COUNT
	}
}

/*
 * Stage coach skin prefab variants; COUNT equals 8, the number of variants, and must stay last.
 */
namespace Assets.Code.Game.StageCoach
{
	public enum StageCoachSkinPrefabType
	{
		COMBAT_ARENA,
		DRIVING,
		COMBAT_RESULTS,
		GAME_RESULTS_VICTORY,
		INN_WAINWRIGHT,
		GAME_RESULTS_DEFEAT,
		EMBARK,
		COMBAT_REPAIR,
		COUNT,
	}
}

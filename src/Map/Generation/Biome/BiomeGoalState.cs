/*
 * Biome goal states; INACTIVE is the default value 0, and COUNT equals 4.
 */
namespace Assets.Code.Map.Generation.Biome
{
	public enum BiomeGoalState
	{
		INACTIVE,
		IN_PROGRESS,
		COMPLETED,
		FAILED,
		COUNT
	}
}

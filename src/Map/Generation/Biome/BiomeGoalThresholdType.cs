/*
 * Strict and inclusive comparisons for a biome goal threshold; COUNT equals 4 and stays last.
 */
namespace Assets.Code.Map.Generation.Biome
{
	public enum BiomeGoalThresholdType
    {
        LESS_THAN,
        LESS_THAN_OR_EQUAL,
        GREATER_THAN,
        GREATER_THAN_OR_EQUAL,
        COUNT
    }
}

/*
 * Biome variations listed by biome name, though the groups are not contiguous. NONE sits at 24,
 * with two mountain entries after it at 25 and 26. The default value 0 is CAVE_STANDARD, not NONE.
 * Adding new members at the end keeps the existing values, while inserting one shifts every member
 * after it.
 */
namespace Assets.Code.Map.Generation.Biome
{
	public enum BiomeVariationType
	{
		CAVE_STANDARD,
		CITY_STANDARD,
		CITY_SEWERS,
		COAST_STANDARD,
		FARM_STANDARD,
		FARM_CROPS,
		FOREST_STANDARD,
		FOREST_BRAMBLES,
        MOUNTAIN_STANDARD,
        MOUNTAIN_TREES_DENSE,
        MOUNTAIN_CATHEDRAL,
        MOUNTAIN_CANYON,
        MOUNTAIN_PLAINS,
        MOUNTAIN_ROCKY,
        VALLEY_STANDARD,
		VALLEY_ALIVE,
		VALLEY_DEAD,
		VALLEY_INKFIRE,
		VALLEY_INKFIRE_NP_INTRO_MID,
		VALLEY_INKFIRE_NP_OUTRO,
		VALLEY_POST_INKFIRE,
		MOUNTAIN_TREES_SPARSE,
		MOUNTAIN_TREES_STANDARD,
		MOUNTAIN_SNOW,
		NONE,
		MOUNTAIN_BODY_NP_01,
        MOUNTAIN_BODY_NP_02
	}

}

/*
 * The scopes GAME, BIOME and ROW; SIZE equals 3, the member count, and stays last.
 */
namespace Assets.Code.Map.Generation
{
	public enum Scope
	{
		GAME,
		BIOME,
		ROW,
		SIZE
	}
}

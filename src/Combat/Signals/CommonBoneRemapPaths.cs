/*
 * Holds a shared string key for bone remap paths, here a single head-hit entry.
 */
namespace Assets.Code.Combat.Signals
{
	public static class CommonBoneRemapPaths
	{
		public const string Hit_Head = "hit_head";
	}
}

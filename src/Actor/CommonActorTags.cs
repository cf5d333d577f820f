namespace Assets.Code.Actor
{
	/// <summary>
	/// The tag values are case-sensitive strings, so "Shadow" is capitalised while the others are
	/// not.
	/// </summary>
	public static class CommonActorTags
	{
		public const string TAG_CORPSE = "corpse";
		public const string TAG_SPACER = "spacer"; // literally just an "empty" actor (dud)
		public const string TAG_SHADOW = "Shadow"; // should not be used as a tag, but prevent reused effects by "cancelling"
	}
}

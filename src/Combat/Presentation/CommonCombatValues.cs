using Assets.Code.Actor;

namespace Assets.Code.Combat.Presentation
{
	/// <summary>
	/// These are shared sort and zoom ranks. A lower zoom-in rank puts a performer closer to the
	/// front.
	/// </summary>
	public static class CommonCombatValues
	{
		public const int DEPTH_SORTER_CURRENT_PERFORMER_PRIORITY = 10;
		public const int DEPTH_SORTER_ACT_OUT_PERFORMER_PRIORITY = 15;
		public const int DEPTH_SORTER_GUARDED_PRIORITY = -100;

		public const int ZOOM_IN_RANK_FORCED_BACK = 100;
		public const int ZOOM_IN_RANK_FORCED_FRONT = -100;
		public const int ZOOM_IN_RANK_PERFORMER_BASE = -80;

		/// <summary>
		///	Given all required data computes at zoomInRank value for a performer at the specified line rank and performerIndex.
		///	positionOverrideType is used to offset the base zoomInRank to force position to either front or back.
		/// </summary>
		public static int CalculateZoomInRankForPerformer(int performerIndex, int inLineRank, ResourceZoomInSkill.ZoomInPositionOverrideType positionOverrideType)
		{
			// performers are sorted closest -> larger numbers
			var zoomInRank = inLineRank;
			// performers going to be ordered by performerIndex within the same inLineRank
			zoomInRank += performerIndex * 4;

			switch (positionOverrideType)
			{
				// The ±100 offsets exceed any normal rank, so forced performers always sort behind
				// or in front of the rest. For example, rank 14 forced front becomes -86.
				case ResourceZoomInSkill.ZoomInPositionOverrideType.ForceBack:
					zoomInRank += ZOOM_IN_RANK_FORCED_BACK;
				break;
				case ResourceZoomInSkill.ZoomInPositionOverrideType.ForceFront:
					zoomInRank += ZOOM_IN_RANK_FORCED_FRONT;
				break;
			}
			return zoomInRank;
		}

		/// <summary>
		///	Helper function to include computing a zoomInRank for a conjoined performer, including offsetting the order based on the conjoined actor index relative to the one playing out the skill
		/// </summary>
		public static int CalculateZoomInRankForPerformerConjoinedActor(int performerIndex, int inLineRank, int conjoinedOffset, ResourceZoomInSkill.ZoomInPositionOverrideType positionOverrideType = ResourceZoomInSkill.ZoomInPositionOverrideType.None)
		{
			// conjoinedOffset is added after the override offset, so it is meant to stay small,
			// between 0 and 3, to keep performers in the same order.
			return CalculateZoomInRankForPerformer(performerIndex, inLineRank, positionOverrideType) + conjoinedOffset;
		}
	}
}

namespace Assets.Code.Combat.Summon
{
	public enum SummonLocationType
	{
		FRONT,
		BACK,
		RANDOM,
		/// <summary>
		/// COUNT is the number of real locations, so new members go before it.
		/// </summary>
		COUNT //Must be last
	}
}

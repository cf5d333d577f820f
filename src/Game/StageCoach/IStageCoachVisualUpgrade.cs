namespace Assets.Code.Game.StageCoach
{
	/// <summary>
	/// Interface for items data that can affect StageCoach visuals
	/// </summary>
	public interface IStageCoachVisualUpgrade
	{
		/// <summary>
		/// Called when the item is equipped, to update the coach visuals.
		/// </summary>
		void OnEquipped();
	}
}

/*
 * Sides where a stage coach visual upgrade can go; COUNT equals 4 and stays last.
 */
namespace Assets.Code.Game.StageCoach
{
	public enum StageCoachVisualUpgradeLocation
	{
		BACK,
		FRONT,
		LEFT,
		RIGHT,
		COUNT
	}
}

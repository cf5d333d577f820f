/*
 * Variants of exit bark for a node; None is the default value 0.
 */
namespace Assets.Code.Map.Generation
{
	public enum NodeExitBarkType
	{
		None,
		Basic,
		SuccessFailure,
		HeroSpecificMaybeSuccessFailure,
	}
}

/*
 * Declares an empty rules interface that asks its implementers for no members.
 */
namespace Assets.Code.Rules
{
	public interface IRules
	{
	}
}

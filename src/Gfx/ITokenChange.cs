/*
 * Notified when a token id is added, removed, or replaced by another id in one step.
 */
namespace Assets.Code.Gfx
{
	public interface ITokenChange
	{
		void OnTokenAdded(string tokenId);
		void OnTokenRemoved(string tokenId);
		void OnTokenReplaced(string addedTokenId, string replacedTokenId);
	}
}

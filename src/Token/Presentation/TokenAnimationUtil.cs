/*
 * Builds animator bool parameter names by prefixing a token id with "token_". For example, id
 * "guard" gives "token_guard".
 */
using Assets.Code.Utils.Attributes;

using System.Text;
using Assets.Code.Skill;

namespace Assets.Code.Token.Presentation
{
	public static class TokenAnimationUtil
	{
		public const string PREFIX_TOKEN				= "token_";

		/// <summary>
		/// One builder is created lazily, reused and cleared on each call. ToString returns a new
		/// string, so earlier results do not change.
		/// </summary>
		private static StringBuilder s_StringBuild;
		public static string GetAnimatorTokenBoolName( string tokenId)
		{
			if ( s_StringBuild == null )
			{
				s_StringBuild = new StringBuilder(40);
			}
			s_StringBuild.Clear();
			s_StringBuild.Append( PREFIX_TOKEN);
			s_StringBuild.Append( tokenId);

			return s_StringBuild.ToString();
		}
	}

}

/*
 * Resolves token-ignore ids from the cells of a CSV row, after its key cell, through the
 * token-ignore library. Each definition found is appended to the caller's list.
 */
using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.Utils;

using System;
using System.Collections.Generic;

namespace Assets.Code.Token
{
	public class TokenParse
	{
		public const string CSV_KEY_TOKEN_IGNORES					= "token_ignores";
		public const string CSV_KEY_MULTI_HIT_SHARED_TOKEN_IGNORES	= "multi_hit_shared_token_ignores";
	
		public static bool ParseTextIntoTokenIgnores( string[] cells, Type type, string id, List<TokenIgnoreDefinition> destinationTokenIgnores )
		{
			bool hasParsedTokens = false;
			// For cells [key, a, b] where only b exists, b is added, a is reported, and the method
			// returns true. A repeated id is added again. A row with no known ids returns false.
			for ( int i = 1; i < cells.Length; i++ ) // index 0 is key and already parsed
			{
				string tokenIgnoreId = cells[i];
				TokenIgnoreDefinition tokenIgnoreDefinition = SingletonMonoBehaviour<Library<string, TokenIgnoreDefinition>>.Instance.GetLibraryElement(tokenIgnoreId);
				if ( tokenIgnoreDefinition != null )
				{
					destinationTokenIgnores.Add( tokenIgnoreDefinition );
					hasParsedTokens = true;
				}
				else if( !TextBasedEditorPrefs.GetBool( TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION))
				{
					ValidationCheckUtils.LogValidationFail(string.Format("{0}: {1} has missing tokenIgnore with id: {2}", type.Name, id, tokenIgnoreId));
				}
			}
			return hasParsedTokens;
		}
	}
}

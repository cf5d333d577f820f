/*
 * Builds and checks localization keys for a party name from its members' actor class ids.
 * GetLocKey joins the ids in reverse order with underscores under a fixed prefix. Exists asks
 * Localization whether any values are registered for a key.
 */
using System.Text;
using Assets.Code.Locale;
using Assets.Code.Run;
using Assets.Code.Utils;
using RedExternal;

namespace Assets.Code.Campaign
{
    public static class RosterPartyName
    {
        public static bool Exists( string locKey )
        {
            return Singleton<Localization>.Instance.GetLocKeyValueCount( locKey ) > 0;
        }

        /// <summary>
        /// Returns null and logs a warning when the array is null or empty. Example: ids
        /// {"a","b","c"} are walked from last to first, giving "party_name_c_b_a", so the order of
        /// the ids changes the key.
        /// </summary>
        public static string GetLocKey( string[] actorClassIds )
        {
            if ( actorClassIds.IsNullOrEmpty() )
            {
                RedDebug.LogWarning( TextBasedEditorPrefsBaseType.GAME_TAG, "No actor class IDs for party name." );

                return null;
            }

            var stringBuilder = new StringBuilder();

            for ( int charIndex = actorClassIds.Length - 1; charIndex >= 0; --charIndex )
            {
                // Adds a separator before every id except the first one appended, so the key never
                // begins or ends with an underscore.
                if ( stringBuilder.Length > 0 )
                {
                    stringBuilder.Append( "_" );
                }

                stringBuilder.Append( actorClassIds[ charIndex ] );
            }

            return string.Format( "party_name_{0}", stringBuilder.ToString() );
        }
    }
}

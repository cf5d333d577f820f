/*
 * Builds the display text for an unlock from localisation and from the objects registered against
 * it in the unlock library.
 */
using System.Linq;
using System.Text;
using Assets.Code.Locale;
using Assets.Code.Utils;

namespace Assets.Code.Unlock
{
    public static class UnlockDescription
    {
        public static string GetDescriptionString(UnlockDefinition unlockDef)
        {
            string unlockOverride = Singleton<Localization>.Instance.TryGetString("unlock_" + unlockDef.m_Id + "_override", false);
            // A non-empty override string replaces everything else, including the track text added
            // below.
            if (!string.IsNullOrEmpty(unlockOverride))
            {
                return unlockOverride;
            }

            var sb = new StringBuilder();
            
            // Each non-empty description goes on its own line. With registered descriptions A and
            // B and additional text C, the result is A, B and C on three lines.
            foreach(IUnlockable unlockable in LibraryUnlock.LibraryUnlockInstance.GetUnlockables(unlockDef.m_Id))
            {
                string desc = unlockable.GetContentDescription();
                if(!string.IsNullOrEmpty(desc))
                {
                    if (sb.Length > 0)
                        sb.AppendLine();
                    sb.Append(desc);
                }
            }

            string trackAdditionalDesc = Singleton<Localization>.Instance.TryGetString("upgrade_track_" + unlockDef.m_Id + "_additional_desc", false);
            if (!string.IsNullOrEmpty(trackAdditionalDesc))
            {
                if (sb.Length > 0)
                    sb.AppendLine();
                sb.Append(trackAdditionalDesc);
            }

            return sb.ToString();
        }
    }
}

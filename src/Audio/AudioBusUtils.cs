/*
 * Returns an FMOD Studio bus's path, or null with a logged warning when the bus fails validation
 * or its path can't be read.
 */
using Assets.Code.Utils;
using FMOD.Studio;
using RedExternal;

namespace Assets.Code.Audio
{
    public static class AudioBusUtils
    {
        public static string GetBusName(Bus bus)
        {
            if (!AudioValidationUtils.ValidateBus(bus, out string err))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, "Invalid Bus (" + err + ").");
                return null;
            }

            // The path is read only after validation passes, and any result other than OK returns
            // null rather than a partial path.
            FMOD.RESULT result = bus.getPath(out string path);
            if (result != FMOD.RESULT.OK)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, string.Format("Couldn't get {0} path ({1}).", "Bus", result));
                return null;
            }

            return path;
        }
    }
}

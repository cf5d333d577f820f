/*
 * Converts volume types to FMOD VCA paths and GUIDs and routes volume changes to the AudioMgr
 * singleton. Each public setter forwards to TrySetVolume with its own volume type. Failures are
 * logged as warnings and never thrown.
 */
using FMOD;
using FMOD.Studio;
using UnityEngine;
using RedExternal;
using Assets.Code.Utils;

namespace Assets.Code.Audio
{
    public static class AudioVolumeUtils
    {
        /// <summary>
        /// The range is inclusive, so 0 and 1 pass while 1.2 or -0.1 fail.
        /// </summary>
        public static bool IsValidVolume(float percent)
        {
            return ((percent >= 0f) && (percent <= 1f));
        }

        /// <summary>
        /// The enum member name is used as is, so Master maps to "vca:/Master".
        /// </summary>
        public static string GetVcaPath(AudioVolumeType volumeType)
        {
            string vcaName = volumeType.ToString();
            return $"{AudioPathUtils.VCA_PREFIX}{vcaName}";
        }

        /// <summary>
        /// Returns an all-zero GUID and logs a warning when the path cannot be resolved.
        /// </summary>
        public static GUID GetVcaGuid(string vcaPath)
        {
            RESULT result = AudioSystemUtils.StudioSystem.lookupID(vcaPath, out GUID guid);
            if (result != RESULT.OK)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"Couldn't get VCA GUID from path \"{vcaPath}\" ({result}).");
                return new GUID();
            }

            return guid;
        }

        private static void TrySetVolume(AudioVolumeType volumeType, float percent)
        {
            // Passing false to HasInstance means a missing manager gives only a warning, for
            // example during teardown.
            if (!SingletonMonoBehaviour<AudioMgr>.HasInstance(false))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"No {nameof(AudioMgr)} available for setting {volumeType} volume.");
                return;
            }

            AudioMgr audioMgr = SingletonMonoBehaviour<AudioMgr>.Instance;
            if (!audioMgr.SetVolume(volumeType, percent))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    $"Couldn't set {volumeType} volume to {percent}.");
            }
        }

        public static void SetMasterVolume(float percent)
        {
            TrySetVolume(AudioVolumeType.Master, percent);
        }

        public static void SetMusicVolume(float percent)
        {
            TrySetVolume(AudioVolumeType.Music, percent);
        }

        public static void SetSfxVolume(float percent)
        {
            TrySetVolume(AudioVolumeType.SFX, percent);
        }

        public static void SetVoVolume(float percent)
        {
            TrySetVolume(AudioVolumeType.VO, percent);
        }
    }
}

/*
 * Gives access to the FMOD Studio and Core systems held by FMODUnity's RuntimeManager and queries
 * the active output driver's name and sample rate. It also manages a separate Studio system for
 * unit tests, stored in a static handle. CreateUnitTestContext sets that system up and can load
 * every base game and DLC bank. ReleaseUnitTestContext unloads those banks and releases the
 * system. The driver queries chain through a private helper: get the active driver index from the
 * Core system, then read its info.
 */
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;
using Assets.Code.Audio.Banks;
using Assets.Code.Utils;

namespace Assets.Code.Audio
{
    public static class AudioSystemUtils
    {
        public static readonly int TargetSampleRate = 44100;

        /// <summary>
        /// Play mode is used as a proxy for whether RuntimeManager's systems can be touched.
        /// </summary>
        public static bool IsRuntimeManagerAvailable
        {
            // RuntimeManager.StudioSystem has no way to check for initialization status, but if we're in play mode
            // then we can reasonably safe-guard against it to avoid throwing an exceptions if the system is unavailable.
            get { return Application.isPlaying; }
        }

        public static FMOD.Studio.System StudioSystem { get { return FMODUnity.RuntimeManager.StudioSystem; } }
        /// <summary>
        /// Fetches the Core system afresh on every access. On failure it logs an error and returns
        /// a default handle, so later calls made on it report errors instead of acting.
        /// </summary>
        public static FMOD.System CoreSystem
        {
            get
            {
                FMOD.System coreSystem;
                FMOD.RESULT result = StudioSystem.getCoreSystem(out coreSystem);
                if (result != FMOD.RESULT.OK)
                {
                    Debug.LogError("Couldn't get core System from StudioSystem.");
                    return default(FMOD.System);
                }

                return coreSystem;
            }
        }

        /// <summary>
        /// Kept apart from RuntimeManager's system so tests can create and tear it down on their
        /// own. An invalid handle means that no test context exists.
        /// </summary>
        private static FMOD.Studio.System s_unitTestStudioSystem;

        /// <summary>
        /// Any existing test system is released first, so a repeated call never leaves two systems
        /// open. A create or initialize failure logs an error and returns early.
        /// </summary>
        public static void CreateUnitTestContext(bool shouldLoadBanks)
        {
            if (s_unitTestStudioSystem.isValid())
            {
                ReleaseUnitTestContext();
            }

            FMOD.RESULT result = FMOD.Studio.System.create(out s_unitTestStudioSystem);
            if (result != FMOD.RESULT.OK)
            {
                Debug.LogError($"{nameof(CreateUnitTestContext)}() failed ({result}).");
                return;
            }

            // The first argument is FMOD's maximum channel count, which is kept small because
            // tests only need the system for lookups and loading.
            result = s_unitTestStudioSystem.initialize(2, FMOD.Studio.INITFLAGS.NORMAL,
                FMOD.INITFLAGS.NORMAL, System.IntPtr.Zero);
            if (result != FMOD.RESULT.OK)
            {
                Debug.LogError($"{nameof(CreateUnitTestContext)}() couldn't initialize {nameof(s_unitTestStudioSystem)} ({result}).");
                return;
            }

            if (shouldLoadBanks)
            {
                var bankFilenames = new List<string>();
                bankFilenames.AddRange(AudioBankUtils.GetBaseGameBankFilenames());
                bankFilenames.AddRange(AudioBankUtils.GetDlcBankFilenames());
                // A failure to load one bank is logged and the loop moves on, so the other banks
                // still load.
                foreach (var filename in bankFilenames)
                {
                    result = s_unitTestStudioSystem.loadBankFile(filename, FMOD.Studio.LOAD_BANK_FLAGS.NORMAL, out var _);
                    if (result != FMOD.RESULT.OK)
                    {
                        Debug.LogError($"{nameof(CreateUnitTestContext)}() couldn't load bank \"{filename}\" ({result}).");
                    }
                }
            }
        }

        /// <summary>
        /// Banks are unloaded before the system is released. The handle is cleared at the end so
        /// isValid reports false and the next CreateUnitTestContext does not try to release it
        /// again.
        /// </summary>
        public static void ReleaseUnitTestContext()
        {
            FMOD.RESULT result;
            if (s_unitTestStudioSystem.isValid())
            {
                result = s_unitTestStudioSystem.getBankList(out var banks);
                if (result != FMOD.RESULT.OK)
                {
                    Debug.LogError($"{nameof(ReleaseUnitTestContext)}() couldn't get bank list to release ({result}).");
                }

                // Guards against a null bank array when getBankList fails.
                if (!banks.IsNullOrEmpty())
                {
                    foreach (Bank bank in banks)
                    {
                        result = bank.unload();
                        if (result != FMOD.RESULT.OK)
                        {
                            Debug.LogError($"{nameof(ReleaseUnitTestContext)}() couldn't free bank ({result}).");
                        }
                    }
                }
            }

            result = s_unitTestStudioSystem.release();
            if (result != FMOD.RESULT.OK)
            {
                Debug.LogError($"{nameof(ReleaseUnitTestContext)}() failed ({result}).");
            }

            s_unitTestStudioSystem.clearHandle();
        }

        /// <summary>
        /// On failure it sets driverID to 0 and returns false, so callers must check the return
        /// value before using the id.
        /// </summary>
        private static bool TryGetActiveDriver(out int driverID)
        {
            FMOD.RESULT result = CoreSystem.getDriver(out driverID);
            if (result != FMOD.RESULT.OK)
            {
                Debug.LogWarning($"Couldn't get FMOD driver ({result}).");
                driverID = 0;
                return false;
            }

            return true;
        }

        public static bool TryGetActiveDriverName(out string driverName)
        {
            if (!TryGetActiveDriver(out int driverID))
            {
                Debug.LogWarning("Couldn't get active FMOD driver.");
                driverName = null;
                return false;
            }

            driverName = default(string);
            // 128 is the size of the name buffer that FMOD fills, and the other outputs are
            // discarded.
            FMOD.RESULT result = CoreSystem.getDriverInfo(driverID, out driverName, 128,
                out System.Guid guid, out int systemRate, out FMOD.SPEAKERMODE speakerMode, out int speakerModeChannels);
            if (result != FMOD.RESULT.OK)
            {
                Debug.LogWarning($"Couldn't get FMOD driver info {driverID} ({result}).");
                return false;
            }

            return true;
        }

        public static bool TryGetActiveSampleRate(out int sampleRate)
        {
            if (!TryGetActiveDriver(out int driverID))
            {
                Debug.LogWarning("Couldn't get active FMOD driver.");
                sampleRate = 0;
                return false;
            }

            sampleRate = default(int);
            // Only the system rate output is kept, and it is written straight into sampleRate.
            FMOD.RESULT result = CoreSystem.getDriverInfo(driverID, out string driverName, 128,
                out System.Guid guid, out sampleRate, out FMOD.SPEAKERMODE speakerMode, out int speakerModeChannels);
            if (result != FMOD.RESULT.OK)
            {
                Debug.LogWarning($"Couldn't get FMOD driver info {driverID} ({result}).");
                return false;
            }

            return true;
        }
    }
}

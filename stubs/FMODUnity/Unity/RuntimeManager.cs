// Stand-in for FMODUnity: RuntimeManager owns the Studio system, loads banks by name from the streaming assets folder, updates playing instances each frame and keeps attached instances at their transforms.
using System;
using System.Collections.Generic;
using System.IO;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    public class RuntimeManager : MonoBehaviour
    {
        private static RuntimeManager s_instance;
        private static FMOD.Studio.System s_studioSystem;

        private sealed class LoadedBank { public Bank bank; public int refCount; }
        private static readonly Dictionary<string, LoadedBank> s_loadedBanks = new Dictionary<string, LoadedBank>();

        private struct Attached { public EventInstance instance; public Transform transform; }
        private readonly List<Attached> m_attached = new List<Attached>();

        private static RuntimeManager Instance
        {
            get
            {
                if (s_instance == null)
                {
                    FMOD.Studio.System.create(out s_studioSystem);
                    s_studioSystem.initialize(1024, FMOD.Studio.INITFLAGS.NORMAL, FMOD.INITFLAGS.NORMAL, IntPtr.Zero);
                    s_loadedBanks.Clear();
                    var go = new GameObject("FMOD.UnityIntegration.RuntimeManager");
                    s_instance = go.AddComponent<RuntimeManager>();
                    if (Application.isPlaying) DontDestroyOnLoad(go);
                }
                return s_instance;
            }
        }

        public static FMOD.Studio.System StudioSystem { get { var _ = Instance; return s_studioSystem; } }

        public static FMOD.System CoreSystem
        {
            get
            {
                StudioSystem.getCoreSystem(out var core);
                return core;
            }
        }

        internal static string TryLookupPath(FMOD.GUID guid)
        {
            if (guid.IsNull || !s_studioSystem.isValid()) return null;
            return s_studioSystem.lookupPath(guid, out var path) == RESULT.OK ? path : null;
        }

        private void Update()
        {
            if (!s_studioSystem.isValid()) return;
            for (int i = m_attached.Count - 1; i >= 0; i--)
            {
                var a = m_attached[i];
                if (!a.instance.isValid() || a.transform == null) { m_attached.RemoveAt(i); continue; }
                a.instance.set3DAttributes(a.transform.To3DAttributes());
            }
            s_studioSystem.update(Time.unscaledDeltaTime);
        }

        private void OnDestroy()
        {
            if (s_instance != this) return;
            if (s_studioSystem.isValid()) s_studioSystem.release();
            s_studioSystem.clearHandle();
            s_loadedBanks.Clear();
            s_instance = null;
        }

        private static string BanksFolder => Application.streamingAssetsPath + "/" + Settings.Instance.TargetSubFolder;

        /// <summary>A bank's name: its file's path under the banks folder without ".bank" (e.g. "dlc1/a"), or the file name for a file elsewhere.</summary>
        internal static string BankName(string file)
        {
            var full = Path.GetFullPath(file).Replace('\\', '/');
            var root = Path.GetFullPath(BanksFolder).Replace('\\', '/').TrimEnd('/') + "/";
            var name = full.StartsWith(root, StringComparison.Ordinal) ? full.Substring(root.Length) : Path.GetFileName(full);
            return name.EndsWith(".bank", StringComparison.OrdinalIgnoreCase) ? name.Substring(0, name.Length - 5) : name;
        }

        public static void LoadBank(string bankName, bool loadSamples = false)
        {
            var system = StudioSystem;
            if (s_loadedBanks.TryGetValue(bankName, out var loaded) && !loaded.bank.isValid())
            {
                s_loadedBanks.Remove(bankName);
                loaded = null;
            }
            if (loaded != null)
            {
                loaded.refCount++;
            }
            else
            {
                var path = bankName;
                if (!Path.IsPathRooted(path))
                    path = BanksFolder + "/" + bankName;
                if (!path.EndsWith(".bank", StringComparison.OrdinalIgnoreCase)) path += ".bank";
                var result = system.loadBankFile(path, LOAD_BANK_FLAGS.NORMAL, out var bank);
                if (result != RESULT.OK && result != RESULT.ERR_EVENT_ALREADY_LOADED) throw new BankLoadException(path, result);
                s_loadedBanks[bankName] = loaded = new LoadedBank { bank = bank, refCount = 1 };
            }
            if (loadSamples) loaded.bank.loadSampleData();
        }

        public static void UnloadBank(string bankName)
        {
            if (!s_loadedBanks.TryGetValue(bankName, out var loaded)) return;
            if (--loaded.refCount > 0) return;
            loaded.bank.unload();
            s_loadedBanks.Remove(bankName);
        }

        public static bool HasBankLoaded(string loadedBank) => s_loadedBanks.TryGetValue(loadedBank, out var loaded) && loaded.bank.isValid();

        /// <summary>The bank loaded through LoadBank under this name, or an invalid handle.</summary>
        public static Bank GetLoadedBank_TalbeVik(string bankName) => s_loadedBanks.TryGetValue(bankName, out var loaded) && loaded.bank.isValid() ? loaded.bank : default;

        public static bool AnySampleDataLoading()
        {
            foreach (var loaded in s_loadedBanks.Values)
                if (loaded.bank.getSampleLoadingState(out var state) == RESULT.OK && state == LOADING_STATE.LOADING) return true;
            return false;
        }

        public static void WaitForAllSampleLoading() => StudioSystem.flushSampleLoading();

        public static void MuteAllEvents(bool muted)
        {
            if (StudioSystem.getBus("bus:/", out var master) == RESULT.OK) master.setMute(muted);
        }

        public static EventDescription GetEventDescription(EventReference eventReference)
        {
            if (StudioSystem.getEventByID(eventReference.Guid, out var description) != RESULT.OK) throw new EventNotFoundException(eventReference);
            return description;
        }

        /// <summary>An instance of the event, or an invalid instance (with a warning) when no loaded bank holds it.</summary>
        public static EventInstance CreateInstance(EventReference eventReference)
        {
            // Unlike FMOD for Unity, whose CreateInstance throws EventNotFoundException when the
            // event cannot be found, this stub only logs a warning and returns the default,
            // invalid instance, so callers never see an exception here.
            EventInstance instance = default;
            var result = StudioSystem.getEventByID(eventReference.Guid, out var description);
            if (result == RESULT.OK) result = description.createInstance(out instance);
            if (result != RESULT.OK) UnityEngine.Debug.LogWarning($"[FMOD] Couldn't create instance of event {eventReference} ({result}).");
            return instance;
        }

        /// <summary>
        /// This stub ignores the rigidBody argument, so attached instances get only position and
        /// orientation. FMOD for Unity also reads the rigidbody's velocity into the instance's 3D
        /// attributes.
        /// </summary>
        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, Rigidbody rigidBody = null)
        {
            var manager = Instance;
            DetachInstanceFromGameObject(instance);
            if (transform == null) return;
            manager.m_attached.Add(new Attached { instance = instance, transform = transform });
            instance.set3DAttributes(transform.To3DAttributes());
        }

        public static void DetachInstanceFromGameObject(EventInstance instance)
        {
            var manager = Instance;
            manager.m_attached.RemoveAll(a => a.instance.handle == instance.handle);
        }
    }
}

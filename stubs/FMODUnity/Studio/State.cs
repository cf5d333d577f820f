// Stand-in for FMODUnity (FMOD Studio API): the state behind the Studio handles: loaded banks read from plain text, their events, buses and VCAs, and event instances whose playback advances with update time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("UnityPlayer")] // the start's event references use MakeGuid

namespace FMOD.Studio
{
    internal sealed class StudioState
    {
        public IntPtr handle;
        public bool initialized;
        public FMOD.System core;
        public readonly List<BankState> banks = new List<BankState>();
        public readonly Dictionary<string, BusState> buses = new Dictionary<string, BusState>();
        public readonly Dictionary<string, VcaState> vcas = new Dictionary<string, VcaState>();
        public readonly Dictionary<string, float> globalParams = new Dictionary<string, float>();

        public static StudioState Of(IntPtr h) => HandleTable.Get<StudioState>(h);

        public bool Lists(string path) => banks.Exists(b => b.paths.ContainsKey(path));

        public bool TryLookupID(string path, out GUID id)
        {
            foreach (var b in banks) if (b.paths.TryGetValue(path, out id)) return true;
            id = default;
            return false;
        }

        public string LookupPath(GUID id)
        {
            foreach (var b in banks) foreach (var kv in b.paths) if (kv.Value == id) return kv.Key;
            return null;
        }

        public DescState FindEvent(GUID id)
        {
            foreach (var b in banks) foreach (var e in b.events) if (e.id == id) return e;
            return null;
        }

        public BusState Bus(string path)
        {
            if (!Lists(path)) return null;
            if (!buses.TryGetValue(path, out var bus)) { buses[path] = bus = new BusState { path = path, system = this }; bus.handle = HandleTable.Add(bus); }
            return bus;
        }

        public VcaState Vca(string path)
        {
            if (!Lists(path)) return null;
            if (!vcas.TryGetValue(path, out var vca)) { vcas[path] = vca = new VcaState { path = path }; vca.handle = HandleTable.Add(vca); }
            return vca;
        }

        /// <summary>Processes what the last commands started and moves playing instances on by the given time.</summary>
        public void Advance(float seconds)
        {
            foreach (var b in banks.ToArray())
            {
                b.sampleState = Settle(b.sampleState);
                foreach (var e in b.events.ToArray())
                {
                    e.sampleState = Settle(e.sampleState);
                    foreach (var i in e.instances.ToArray()) i.Advance(seconds, buses);
                }
            }
        }

        public void CompleteSampleLoading()
        {
            foreach (var b in banks)
            {
                b.sampleState = Settle(b.sampleState);
                foreach (var e in b.events) e.sampleState = Settle(e.sampleState);
            }
        }

        private static LOADING_STATE Settle(LOADING_STATE s) => s == LOADING_STATE.LOADING ? LOADING_STATE.LOADED : s == LOADING_STATE.UNLOADING ? LOADING_STATE.UNLOADED : s;

        public void Release()
        {
            foreach (var b in banks.ToArray()) b.Unload(false);
            foreach (var bus in buses.Values) HandleTable.Remove(bus.handle);
            foreach (var vca in vcas.Values) HandleTable.Remove(vca.handle);
            buses.Clear();
            vcas.Clear();
            core.Release();
            HandleTable.Remove(handle);
        }
    }

    /// <summary>
    /// A bank of the stand-in is a text file: one path per line ("event:/...", "snapshot:/...", "bus:/...", "vca:/..."),
    /// optionally followed by "{guid}", "length=ms", "loop", "bus=bus:/..." and "marker=Name@ms" tokens; '#' starts a comment.
    /// A path without a GUID gets one computed from the path, so it is the same on every load.
    /// </summary>
    internal sealed class BankState
    {
        public IntPtr handle;
        public StudioState system;
        public string path;
        public string file;
        public LOADING_STATE sampleState = LOADING_STATE.UNLOADED;
        public readonly Dictionary<string, GUID> paths = new Dictionary<string, GUID>();
        public readonly List<DescState> events = new List<DescState>();

        public static BankState Of(IntPtr h) => HandleTable.Get<BankState>(h);

        public static RESULT Read(string file, string name, out BankState bank)
        {
            bank = null;
            string text;
            try { text = File.ReadAllText(file); }
            catch (FileNotFoundException) { return RESULT.ERR_FILE_NOTFOUND; }
            catch (DirectoryNotFoundException) { return RESULT.ERR_FILE_NOTFOUND; }
            catch (Exception) { return RESULT.ERR_FILE_BAD; }
            // A binary bank built by FMOD Studio, which FMOD loads, contains NUL characters and is
            // refused here with ERR_FORMAT; only the text format described below loads.
            if (text.IndexOf('\0') >= 0) return RESULT.ERR_FORMAT;

            bank = new BankState { path = "bank:/" + name, file = Path.GetFullPath(file) };
            foreach (var raw in text.Split('\n'))
            {
                var line = raw;
                int hash = line.IndexOf('#');
                if (hash >= 0) line = line.Substring(0, hash);
                var tokens = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length == 0) continue;
                var p = tokens[0];
                if (p.IndexOf(":/", StringComparison.Ordinal) < 0) return RESULT.ERR_FORMAT;
                var desc = new DescState { bank = bank, path = p };
                GUID id = MakeGuid(p);
                for (int t = 1; t < tokens.Length; t++)
                {
                    var tok = tokens[t];
                    if (tok.StartsWith("{") && Guid.TryParse(tok, out var g)) id = new GUID(g);
                    else if (tok == "loop") desc.loop = true;
                    else if (tok.StartsWith("length=") && int.TryParse(tok.Substring(7), out var len)) desc.length = len;
                    else if (tok.StartsWith("bus=")) desc.bus = tok.Substring(4);
                    else if (tok.StartsWith("marker=") && tok.LastIndexOf('@') > 7 && int.TryParse(tok.Substring(tok.LastIndexOf('@') + 1), out var at))
                        desc.markers.Add(new KeyValuePair<string, int>(tok.Substring(7, tok.LastIndexOf('@') - 7), at));
                    else return RESULT.ERR_FORMAT;
                }
                bank.paths[p] = id;
                if (p.StartsWith("event:/") || p.StartsWith("snapshot:/"))
                {
                    desc.id = id;
                    desc.markers.Sort((a, b) => a.Value.CompareTo(b.Value));
                    bank.events.Add(desc);
                }
            }
            bank.paths[bank.path] = MakeGuid(bank.path);
            return RESULT.OK;
        }

        internal static GUID MakeGuid(string path) => new GUID(new Guid(MD5.HashData(Encoding.UTF8.GetBytes(path))));

        /// <summary>Destroys the bank's instances, telling their callbacks unless the whole system is going away.</summary>
        public void Unload(bool notify = true)
        {
            foreach (var e in events)
            {
                foreach (var i in e.instances.ToArray()) i.Destroy(notify);
                HandleTable.Remove(e.handle);
            }
            system?.banks.Remove(this);
            HandleTable.Remove(handle);
        }
    }

    internal sealed class DescState
    {
        public IntPtr handle;
        public BankState bank;
        public string path;
        public GUID id;
        public int length;
        public bool loop;
        public string bus = "bus:/";
        public readonly List<KeyValuePair<string, int>> markers = new List<KeyValuePair<string, int>>();
        public readonly List<InstState> instances = new List<InstState>();
        public LOADING_STATE sampleState = LOADING_STATE.UNLOADED;

        public static DescState Of(IntPtr h) => HandleTable.Get<DescState>(h);

        public IntPtr Handle() => handle != IntPtr.Zero ? handle : handle = HandleTable.Add(this);

        public bool OneShot => !loop && length > 0;

        public LOADING_STATE SampleState
        {
            get
            {
                var a = sampleState; var b = bank.sampleState;
                if (a == LOADING_STATE.LOADED || b == LOADING_STATE.LOADED) return LOADING_STATE.LOADED;
                if (a == LOADING_STATE.LOADING || b == LOADING_STATE.LOADING) return LOADING_STATE.LOADING;
                return a == LOADING_STATE.UNLOADING ? a : b;
            }
        }
    }

    internal sealed class InstState
    {
        public IntPtr handle;
        public DescState desc;
        public PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
        public bool paused, released;
        public float volume = 1f;
        public double position;
        public IntPtr userData;
        public EVENT_CALLBACK callback;
        public EVENT_CALLBACK_TYPE mask;
        public ATTRIBUTES_3D attributes;
        public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        public readonly Dictionary<string, string> labels = new Dictionary<string, string>();

        public static InstState Of(IntPtr h) => HandleTable.Get<InstState>(h);

        public void Fire(EVENT_CALLBACK_TYPE type, IntPtr parameters = default)
        {
            var cb = callback;
            if (cb != null && (mask & type) != 0) cb(type, handle, parameters);
        }

        public void Start()
        {
            if (state == PLAYBACK_STATE.STOPPED)
            {
                state = PLAYBACK_STATE.STARTING;
                Fire(EVENT_CALLBACK_TYPE.STARTING);
            }
            else
            {
                position = 0;
                state = PLAYBACK_STATE.STARTING;
                Fire(EVENT_CALLBACK_TYPE.RESTARTED);
            }
        }

        public void Stop(STOP_MODE mode)
        {
            if (state == PLAYBACK_STATE.STOPPED) return;
            if (mode == STOP_MODE.ALLOWFADEOUT && state != PLAYBACK_STATE.STARTING) { state = PLAYBACK_STATE.STOPPING; return; }
            Stopped();
        }

        private void Stopped()
        {
            state = PLAYBACK_STATE.STOPPED;
            position = 0;
            Fire(EVENT_CALLBACK_TYPE.STOPPED);
        }

        public void Advance(float seconds, Dictionary<string, BusState> buses)
        {
            switch (state)
            {
                case PLAYBACK_STATE.STARTING:
                    // An instance reaches PLAYING on the first update after start, even when its
                    // sample data is not loaded. FMOD keeps it starting until the samples are
                    // ready.
                    state = PLAYBACK_STATE.PLAYING;
                    Fire(EVENT_CALLBACK_TYPE.STARTED);
                    break;
                case PLAYBACK_STATE.STOPPING:
                    Stopped();
                    break;
                case PLAYBACK_STATE.PLAYING:
                    // Only the event's own bus and bus:/ are checked, so pausing a parent bus such
                    // as bus:/A leaves an event on bus:/A/B moving. In FMOD, pausing a bus pauses
                    // everything routed through it.
                    bool busPaused = (buses.TryGetValue(desc.bus, out var bus) && bus.paused) || (buses.TryGetValue("bus:/", out var master) && master.paused);
                    if (!paused && !busPaused && seconds > 0f) Move(position + seconds * 1000.0);
                    break;
            }
            if (released && state == PLAYBACK_STATE.STOPPED) Destroy();
        }

        private void Move(double to)
        {
            double from = position;
            if (desc.loop && desc.length > 0 && to >= desc.length)
            {
                Markers(from, desc.length);
                from = 0;
                to %= desc.length;
            }
            else if (!desc.loop && desc.length > 0 && to >= desc.length)
            {
                Markers(from, desc.length);
                if (state == PLAYBACK_STATE.PLAYING) Stopped();
                return;
            }
            Markers(from, to);
            position = to;
        }

        private void Markers(double from, double to)
        {
            foreach (var m in desc.markers)
            {
                if (m.Value < from || m.Value >= to || state != PLAYBACK_STATE.PLAYING) continue;
                if (callback == null || (mask & EVENT_CALLBACK_TYPE.TIMELINE_MARKER) == 0) continue;
                var name = Marshal.StringToCoTaskMemUTF8(m.Key);
                var props = Marshal.AllocHGlobal(Marshal.SizeOf<TIMELINE_MARKER_PROPERTIES>());
                try
                {
                    Marshal.StructureToPtr(new TIMELINE_MARKER_PROPERTIES { name = new StringWrapper(name), position = m.Value }, props, false);
                    Fire(EVENT_CALLBACK_TYPE.TIMELINE_MARKER, props);
                }
                finally { Marshal.FreeHGlobal(props); Marshal.FreeCoTaskMem(name); }
            }
        }

        public void Destroy(bool notify = true)
        {
            if (!notify) callback = null;
            if (state != PLAYBACK_STATE.STOPPED) { state = PLAYBACK_STATE.STOPPED; Fire(EVENT_CALLBACK_TYPE.STOPPED); }
            Fire(EVENT_CALLBACK_TYPE.DESTROYED);
            desc.instances.Remove(this);
            HandleTable.Remove(handle);
        }
    }

    internal sealed class BusState { public IntPtr handle; public StudioState system; public string path; public bool paused, mute; }
    internal sealed class VcaState { public IntPtr handle; public string path; public float volume = 1f; }
}

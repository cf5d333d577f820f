// Stand-in for FMODUnity (FMOD Studio API): the Studio system, bank, event, bus and VCA handles; each call acts on the stand-in's state and returns the RESULT the real API would.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FMOD.Studio
{
    public enum INITFLAGS : uint { NORMAL }
    public enum LOAD_BANK_FLAGS : uint { NORMAL }
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }
    public enum PLAYBACK_STATE { PLAYING, STOPPED, STARTING, STOPPING }
    public enum LOADING_STATE { UNLOADING, UNLOADED, LOADING, LOADED, ERROR }

    [Flags]
    public enum EVENT_CALLBACK_TYPE : uint
    {
        DESTROYED = 0x2, STARTING = 0x4, STARTED = 0x8, RESTARTED = 0x10, STOPPED = 0x20, TIMELINE_MARKER = 0x800, ALL = 0xFFFFFFFF,
    }

    public delegate RESULT EVENT_CALLBACK(EVENT_CALLBACK_TYPE type, IntPtr _event, IntPtr parameters);

    [StructLayout(LayoutKind.Sequential)]
    public struct TIMELINE_MARKER_PROPERTIES { public StringWrapper name; public int position; }

    public struct System
    {
        public IntPtr handle;
        public System(IntPtr ptr) { handle = ptr; }
        public void clearHandle() { handle = IntPtr.Zero; }
        public bool isValid() => StudioState.Of(handle) != null;
        internal StudioState State => StudioState.Of(handle);

        public static RESULT create(out System system)
        {
            var st = new StudioState { core = FMOD.System.Create() };
            st.handle = HandleTable.Add(st);
            system = new System(st.handle);
            return RESULT.OK;
        }

        public RESULT initialize(int maxchannels, INITFLAGS studioflags, FMOD.INITFLAGS flags, IntPtr extradriverdata)
        {
            var st = State;
            if (st == null) return RESULT.ERR_INVALID_HANDLE;
            if (st.initialized) return RESULT.ERR_INITIALIZED;
            if (maxchannels <= 0) return RESULT.ERR_INVALID_PARAM;
            st.initialized = true;
            return RESULT.OK;
        }

        public RESULT release()
        {
            var st = State;
            if (st == null) return RESULT.ERR_INVALID_HANDLE;
            st.Release();
            return RESULT.OK;
        }

        private RESULT Ready(out StudioState st)
        {
            st = State;
            return st == null ? RESULT.ERR_INVALID_HANDLE : !st.initialized ? RESULT.ERR_STUDIO_UNINITIALIZED : RESULT.OK;
        }

        /// <summary>
        /// The public update() advances by zero seconds, so a playing instance's timeline position
        /// never moves through this call. In FMOD, playback runs on in real time; here only the
        /// internal update(float) moves it.
        /// </summary>
        public RESULT update() { var r = Ready(out var st); if (r == RESULT.OK) st.Advance(0f); return r; }
        internal RESULT update(float seconds) { var r = Ready(out var st); if (r == RESULT.OK) st.Advance(seconds); return r; }
        /// <summary>
        /// Only checks that the system is ready, so instances stay STARTING or STOPPING until the
        /// next update. FMOD runs all queued commands before this call returns.
        /// </summary>
        public RESULT flushCommands() => Ready(out _);
        public RESULT flushSampleLoading() { var r = Ready(out var st); if (r == RESULT.OK) st.CompleteSampleLoading(); return r; }

        public RESULT getCoreSystem(out FMOD.System coresystem)
        {
            var r = Ready(out var st);
            coresystem = r == RESULT.OK ? st.core : default;
            return r;
        }

        public RESULT loadBankFile(string filename, LOAD_BANK_FLAGS flags, out Bank bank)
        {
            bank = default;
            var r = Ready(out var st);
            if (r != RESULT.OK) return r;
            if (string.IsNullOrEmpty(filename)) return RESULT.ERR_INVALID_PARAM;
            r = BankState.Read(filename, FMODUnity.RuntimeManager.BankName(filename), out var bs);
            if (r != RESULT.OK) return r;
            var same = st.banks.Find(b => b.path == bs.path || b.file == bs.file);
            if (same != null) { bank = new Bank(same.handle); return RESULT.ERR_EVENT_ALREADY_LOADED; }
            bs.system = st;
            bs.handle = HandleTable.Add(bs);
            st.banks.Add(bs);
            bank = new Bank(bs.handle);
            return RESULT.OK;
        }

        public RESULT getBank(string path, out Bank bank)
        {
            bank = default;
            var r = Ready(out var st);
            if (r != RESULT.OK) return r;
            if (string.IsNullOrEmpty(path)) return RESULT.ERR_INVALID_PARAM;
            // A GUID string such as "{...}" gets "bank:/" put in front and is not found, though
            // FMOD's getBank also accepts an ID string.
            var full = path.StartsWith("bank:/") ? path : "bank:/" + path;
            var bs = st.banks.Find(b => b.path == full);
            if (bs == null) return RESULT.ERR_EVENT_NOTFOUND;
            bank = new Bank(bs.handle);
            return RESULT.OK;
        }

        public RESULT getBankList(out Bank[] array)
        {
            array = null;
            var r = Ready(out var st);
            if (r == RESULT.OK) array = st.banks.ConvertAll(b => new Bank(b.handle)).ToArray();
            return r;
        }

        public RESULT lookupID(string path, out GUID id)
        {
            id = default;
            var r = Ready(out var st);
            if (r != RESULT.OK) return r;
            if (string.IsNullOrEmpty(path)) return RESULT.ERR_INVALID_PARAM;
            return st.TryLookupID(path, out id) ? RESULT.OK : RESULT.ERR_EVENT_NOTFOUND;
        }

        public RESULT lookupPath(GUID id, out string path)
        {
            path = null;
            var r = Ready(out var st);
            if (r != RESULT.OK) return r;
            path = st.LookupPath(id);
            return path != null ? RESULT.OK : RESULT.ERR_EVENT_NOTFOUND;
        }

        public RESULT getEventByID(GUID id, out EventDescription _event)
        {
            _event = default;
            var r = Ready(out var st);
            if (r != RESULT.OK) return r;
            var d = st.FindEvent(id);
            if (d == null) return RESULT.ERR_EVENT_NOTFOUND;
            _event = new EventDescription(d.Handle());
            return RESULT.OK;
        }

        public RESULT getBus(string path, out Bus bus)
        {
            bus = default;
            var r = Ready(out var st);
            if (r != RESULT.OK) return r;
            // Only "bus:/" paths are found. An ID string gives ERR_EVENT_NOTFOUND here, though
            // FMOD's getBus accepts one.
            var b = path != null && path.StartsWith("bus:/") ? st.Bus(path) : null;
            if (b == null) return RESULT.ERR_EVENT_NOTFOUND;
            bus = new Bus(b.handle);
            return RESULT.OK;
        }

        public RESULT getVCAByID(GUID id, out VCA vca)
        {
            vca = default;
            var r = Ready(out var st);
            if (r != RESULT.OK) return r;
            var path = st.LookupPath(id);
            var v = path != null && path.StartsWith("vca:/") ? st.Vca(path) : null;
            if (v == null) return RESULT.ERR_EVENT_NOTFOUND;
            vca = new VCA(v.handle);
            return RESULT.OK;
        }

        /// <summary>
        /// Any non-empty name is stored, whereas FMOD returns ERR_EVENT_NOTFOUND for a name that
        /// matches no global parameter.
        /// </summary>
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            var r = Ready(out var st);
            if (r != RESULT.OK) return r;
            if (string.IsNullOrEmpty(name)) return RESULT.ERR_INVALID_PARAM;
            st.globalParams[name] = value;
            return RESULT.OK;
        }
    }

    public struct Bank
    {
        public IntPtr handle;
        public Bank(IntPtr ptr) { handle = ptr; }
        public bool isValid() => BankState.Of(handle) != null;

        public RESULT getPath(out string path)
        {
            var b = BankState.Of(handle);
            path = b?.path;
            return b != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT getEventList(out EventDescription[] array)
        {
            var b = BankState.Of(handle);
            array = b?.events.ConvertAll(e => new EventDescription(e.Handle())).ToArray();
            return b != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT getLoadingState(out LOADING_STATE state)
        {
            var b = BankState.Of(handle);
            state = b != null ? LOADING_STATE.LOADED : LOADING_STATE.UNLOADED;
            return b != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT getSampleLoadingState(out LOADING_STATE state)
        {
            var b = BankState.Of(handle);
            state = b?.sampleState ?? LOADING_STATE.UNLOADED;
            return b != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT loadSampleData()
        {
            var b = BankState.Of(handle);
            if (b == null) return RESULT.ERR_INVALID_HANDLE;
            if (b.sampleState != LOADING_STATE.LOADED) b.sampleState = LOADING_STATE.LOADING;
            return RESULT.OK;
        }

        public RESULT unloadSampleData()
        {
            var b = BankState.Of(handle);
            if (b == null) return RESULT.ERR_INVALID_HANDLE;
            if (b.sampleState == LOADING_STATE.LOADED || b.sampleState == LOADING_STATE.LOADING) b.sampleState = LOADING_STATE.UNLOADING;
            return RESULT.OK;
        }

        public RESULT unload()
        {
            var b = BankState.Of(handle);
            if (b == null) return RESULT.ERR_INVALID_HANDLE;
            b.Unload();
            return RESULT.OK;
        }
    }

    public struct EventDescription
    {
        public IntPtr handle;
        public EventDescription(IntPtr ptr) { handle = ptr; }
        public bool isValid() => DescState.Of(handle) != null;

        private RESULT With(out DescState d) { d = DescState.Of(handle); return d != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE; }

        public RESULT getPath(out string path) { var r = With(out var d); path = d?.path; return r; }
        public RESULT getID(out GUID id) { var r = With(out var d); id = d?.id ?? default; return r; }
        public RESULT isOneshot(out bool oneshot) { var r = With(out var d); oneshot = d != null && d.OneShot; return r; }
        public RESULT getLength(out int length) { var r = With(out var d); length = d?.length ?? 0; return r; }
        public RESULT getSampleLoadingState(out LOADING_STATE state) { var r = With(out var d); state = d?.SampleState ?? LOADING_STATE.UNLOADED; return r; }

        public RESULT getInstanceList(out EventInstance[] array)
        {
            var r = With(out var d);
            array = d?.instances.ConvertAll(i => new EventInstance(i.handle)).ToArray();
            return r;
        }

        public RESULT createInstance(out EventInstance instance)
        {
            instance = default;
            var r = With(out var d);
            if (r != RESULT.OK) return r;
            var i = new InstState { desc = d };
            i.handle = HandleTable.Add(i);
            d.instances.Add(i);
            instance = new EventInstance(i.handle);
            return RESULT.OK;
        }

        public RESULT loadSampleData()
        {
            var r = With(out var d);
            if (r == RESULT.OK && d.sampleState != LOADING_STATE.LOADED) d.sampleState = LOADING_STATE.LOADING;
            return r;
        }

        public RESULT unloadSampleData()
        {
            var r = With(out var d);
            if (r != RESULT.OK) return r;
            if (d.sampleState == LOADING_STATE.UNLOADED || d.sampleState == LOADING_STATE.UNLOADING) return RESULT.ERR_STUDIO_NOT_LOADED;
            d.sampleState = LOADING_STATE.UNLOADING;
            return RESULT.OK;
        }
    }

    public struct EventInstance
    {
        public IntPtr handle;
        public EventInstance(IntPtr ptr) { handle = ptr; }
        public bool hasHandle() => handle != IntPtr.Zero;
        public void clearHandle() { handle = IntPtr.Zero; }
        public bool isValid() => InstState.Of(handle) != null;

        private RESULT With(out InstState i) { i = InstState.Of(handle); return i != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE; }

        public RESULT getDescription(out EventDescription description)
        {
            var r = With(out var i);
            description = i != null ? new EventDescription(i.desc.Handle()) : default;
            return r;
        }

        /// <summary>
        /// The STARTING or RESTARTED callback runs inside start(), and STOPPED runs inside an
        /// immediate stop(). FMOD delivers event callbacks during its update instead.
        /// </summary>
        public RESULT start() { var r = With(out var i); i?.Start(); return r; }
        public RESULT stop(STOP_MODE mode) { var r = With(out var i); i?.Stop(mode); return r; }
        public RESULT release() { var r = With(out var i); if (i != null) i.released = true; return r; }
        public RESULT getPlaybackState(out PLAYBACK_STATE state) { var r = With(out var i); state = i?.state ?? PLAYBACK_STATE.STOPPED; return r; }
        public RESULT setPaused(bool paused) { var r = With(out var i); if (i != null) i.paused = paused; return r; }

        public RESULT setVolume(float volume)
        {
            var r = With(out var i);
            if (r != RESULT.OK) return r;
            if (float.IsNaN(volume) || volume < 0f) return RESULT.ERR_INVALID_PARAM;
            i.volume = volume;
            return RESULT.OK;
        }

        /// <summary>
        /// Any non-empty name is accepted and stored, whereas FMOD returns ERR_EVENT_NOTFOUND when
        /// the event has no parameter by that name.
        /// </summary>
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            var r = With(out var i);
            if (r != RESULT.OK) return r;
            if (string.IsNullOrEmpty(name) || float.IsNaN(value)) return RESULT.ERR_INVALID_PARAM;
            i.parameters[name] = value;
            return RESULT.OK;
        }

        /// <summary>
        /// Name and label are stored without checking them against the event. FMOD fails for a
        /// parameter the event lacks or a label the parameter does not have.
        /// </summary>
        public RESULT setParameterByNameWithLabel(string name, string label, bool ignoreseekspeed = false)
        {
            var r = With(out var i);
            if (r != RESULT.OK) return r;
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(label)) return RESULT.ERR_INVALID_PARAM;
            i.labels[name] = label;
            return RESULT.OK;
        }

        public RESULT setTimelinePosition(int position)
        {
            var r = With(out var i);
            if (r != RESULT.OK) return r;
            if (position < 0) return RESULT.ERR_INVALID_PARAM;
            i.position = i.desc.length > 0 && position > i.desc.length ? i.desc.length : position;
            return RESULT.OK;
        }

        public RESULT getTimelinePosition(out int position) { var r = With(out var i); position = i != null ? (int)i.position : 0; return r; }
        public RESULT setUserData(IntPtr userdata) { var r = With(out var i); if (i != null) i.userData = userdata; return r; }
        public RESULT getUserData(out IntPtr userdata) { var r = With(out var i); userdata = i?.userData ?? IntPtr.Zero; return r; }

        public RESULT setCallback(EVENT_CALLBACK callback, EVENT_CALLBACK_TYPE callbackmask = EVENT_CALLBACK_TYPE.ALL)
        {
            var r = With(out var i);
            if (i != null) { i.callback = callback; i.mask = callback != null ? callbackmask : 0; }
            return r;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes) { var r = With(out var i); if (i != null) i.attributes = attributes; return r; }
        public RESULT get3DAttributes(out ATTRIBUTES_3D attributes) { var r = With(out var i); attributes = i?.attributes ?? default; return r; }
    }

    public struct Bus
    {
        public IntPtr handle;
        public Bus(IntPtr ptr) { handle = ptr; }
        public bool isValid() => HandleTable.Get<BusState>(handle) != null;

        private RESULT With(out BusState b) { b = HandleTable.Get<BusState>(handle); return b != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE; }

        public RESULT getPath(out string path) { var r = With(out var b); path = b?.path; return r; }
        public RESULT setPaused(bool paused) { var r = With(out var b); if (b != null) b.paused = paused; return r; }
        public RESULT setMute(bool mute) { var r = With(out var b); if (b != null) b.mute = mute; return r; }

        /// <summary>Stops the instances routed to this bus; the master bus "bus:/" holds every event.</summary>
        public RESULT stopAllEvents(STOP_MODE stopmode)
        {
            var r = With(out var b);
            if (r != RESULT.OK) return r;
            // Only the exact bus path or the master bus matches, so stopping bus:/A leaves events
            // routed to bus:/A/B playing. FMOD stops every event whose output passes through the
            // bus.
            foreach (var bank in b.system.banks.ToArray())
                foreach (var e in bank.events)
                    if (b.path == "bus:/" || e.bus == b.path)
                        foreach (var i in e.instances.ToArray()) i.Stop(stopmode);
            return RESULT.OK;
        }
    }

    public struct VCA
    {
        public IntPtr handle;
        public VCA(IntPtr ptr) { handle = ptr; }

        public RESULT setVolume(float volume)
        {
            var v = HandleTable.Get<VcaState>(handle);
            if (v == null) return RESULT.ERR_INVALID_HANDLE;
            if (float.IsNaN(volume) || volume < 0f) return RESULT.ERR_INVALID_PARAM;
            v.volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            var v = HandleTable.Get<VcaState>(handle);
            volume = v == null ? 0f : v.volume;
            return v == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }
}

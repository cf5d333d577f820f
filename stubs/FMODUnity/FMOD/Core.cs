// Stand-in for FMODUnity (FMOD core API): result codes, GUIDs, 3D attributes and a core system that keeps what it is given and outputs no sound.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FMOD
{
    public enum RESULT
    {
        OK, ERR_FILE_BAD, ERR_FILE_NOTFOUND, ERR_FORMAT, ERR_INITIALIZED, ERR_INVALID_HANDLE, ERR_INVALID_PARAM,
        ERR_OUTPUT_NODRIVERS, ERR_UNINITIALIZED, ERR_EVENT_ALREADY_LOADED, ERR_EVENT_NOTFOUND, ERR_STUDIO_UNINITIALIZED,
        ERR_STUDIO_NOT_LOADED,
    }

    public enum INITFLAGS : uint { NORMAL }
    public enum SPEAKERMODE { DEFAULT }
    public enum SOUND_FORMAT { PCMFLOAT }
    [Flags] public enum MODE : uint { LOOP_NORMAL = 0x2, OPENUSER = 0x8 }

    [StructLayout(LayoutKind.Sequential)]
    public struct GUID : IEquatable<GUID>
    {
        public int Data1, Data2, Data3, Data4;

        public GUID(Guid guid)
        {
            var b = guid.ToByteArray();
            Data1 = BitConverter.ToInt32(b, 0); Data2 = BitConverter.ToInt32(b, 4);
            Data3 = BitConverter.ToInt32(b, 8); Data4 = BitConverter.ToInt32(b, 12);
        }

        public bool IsNull => Data1 == 0 && Data2 == 0 && Data3 == 0 && Data4 == 0;

        public Guid ToGuid()
        {
            var b = new byte[16];
            BitConverter.GetBytes(Data1).CopyTo(b, 0); BitConverter.GetBytes(Data2).CopyTo(b, 4);
            BitConverter.GetBytes(Data3).CopyTo(b, 8); BitConverter.GetBytes(Data4).CopyTo(b, 12);
            return new Guid(b);
        }

        public bool Equals(GUID o) => Data1 == o.Data1 && Data2 == o.Data2 && Data3 == o.Data3 && Data4 == o.Data4;
        public override bool Equals(object obj) => obj is GUID g && Equals(g);
        public override int GetHashCode() => HashCode.Combine(Data1, Data2, Data3, Data4);
        public static bool operator ==(GUID a, GUID b) => a.Equals(b);
        public static bool operator !=(GUID a, GUID b) => !a.Equals(b);
        public override string ToString() => ToGuid().ToString("B");
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VECTOR { public float x, y, z; }

    [StructLayout(LayoutKind.Sequential)]
    public struct ATTRIBUTES_3D { public VECTOR position, velocity, forward, up; }

    /// <summary>A UTF-8 string in native memory, as FMOD hands strings to callbacks.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct StringWrapper
    {
        private IntPtr nativeUtf8Ptr;
        internal StringWrapper(IntPtr ptr) { nativeUtf8Ptr = ptr; }
        public static implicit operator string(StringWrapper w) => w.nativeUtf8Ptr == IntPtr.Zero ? null : Marshal.PtrToStringUTF8(w.nativeUtf8Ptr);
        public override string ToString() => this;
    }

    public delegate RESULT SOUND_PCMREAD_CALLBACK(IntPtr sound, IntPtr data, uint datalen);

    public struct CREATESOUNDEXINFO
    {
        public int cbsize;
        public uint length;
        public int numchannels, defaultfrequency;
        public SOUND_FORMAT format;
        public uint decodebuffersize;
        public SOUND_PCMREAD_CALLBACK pcmreadcallback;
    }

    /// <summary>Handles name stand-in objects through a table, so a released object's handle stops being valid.</summary>
    internal static class HandleTable
    {
        private static readonly Dictionary<IntPtr, object> s_objects = new Dictionary<IntPtr, object>();
        private static long s_next;

        public static IntPtr Add(object o)
        {
            lock (s_objects) { var h = new IntPtr(++s_next); s_objects[h] = o; return h; }
        }

        public static T Get<T>(IntPtr h) where T : class
        {
            lock (s_objects) { return h != IntPtr.Zero && s_objects.TryGetValue(h, out var o) ? o as T : null; }
        }

        public static void Remove(IntPtr h) { lock (s_objects) { s_objects.Remove(h); } }
    }

    internal sealed class SoundState { public MODE mode; public CREATESOUNDEXINFO exinfo; public string name; }
    internal sealed class ChannelState { public IntPtr sound; public IntPtr group; public bool paused; }
    internal sealed class CoreState { public IntPtr masterGroup; }

    /// <summary>The core system of the stand-in. It has no output device: it lists no drivers and mixes nothing.</summary>
    public struct System
    {
        public IntPtr handle;
        public System(IntPtr ptr) { handle = ptr; }
        public bool isValid() => HandleTable.Get<CoreState>(handle) != null;

        internal static System Create()
        {
            var core = new CoreState();
            core.masterGroup = HandleTable.Add(new object());
            return new System(HandleTable.Add(core));
        }

        internal void Release()
        {
            var core = HandleTable.Get<CoreState>(handle);
            if (core != null) HandleTable.Remove(core.masterGroup);
            HandleTable.Remove(handle);
        }

        /// <summary>
        /// On a valid system this always returns ERR_OUTPUT_NODRIVERS and sets driver to 0, whereas
        /// FMOD returns OK and the index of the driver in use.
        /// </summary>
        public RESULT getDriver(out int driver)
        {
            driver = 0;
            return isValid() ? RESULT.ERR_OUTPUT_NODRIVERS : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT getDriverInfo(int id, out string name, int namelen, out Guid guid, out int systemrate, out SPEAKERMODE speakermode, out int speakermodechannels)
        {
            name = null; guid = Guid.Empty; systemrate = 0; speakermode = SPEAKERMODE.DEFAULT; speakermodechannels = 0;
            return isValid() ? RESULT.ERR_OUTPUT_NODRIVERS : RESULT.ERR_INVALID_HANDLE;
        }

        /// <summary>
        /// Any name returns OK and no file is opened. A missing or unreadable file therefore never
        /// gives ERR_FILE_NOTFOUND or ERR_FILE_BAD here, as it does in FMOD when MODE.OPENUSER is
        /// not set.
        /// </summary>
        public RESULT createStream(string name, MODE mode, ref CREATESOUNDEXINFO exinfo, out Sound sound)
        {
            sound = default;
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            sound = new Sound(HandleTable.Add(new SoundState { mode = mode, exinfo = exinfo, name = name }));
            return RESULT.OK;
        }

        public RESULT createStream(IntPtr name_or_data, MODE mode, ref CREATESOUNDEXINFO exinfo, out Sound sound)
            => createStream(name_or_data == IntPtr.Zero ? null : Marshal.PtrToStringUTF8(name_or_data), mode, ref exinfo, out sound);

        public RESULT getMasterChannelGroup(out ChannelGroup channelgroup)
        {
            var core = HandleTable.Get<CoreState>(handle);
            channelgroup = new ChannelGroup(core?.masterGroup ?? IntPtr.Zero);
            return core != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        /// <summary>
        /// Only the sound, group and paused flag are recorded. FMOD starts playback in this call
        /// when paused is false.
        /// </summary>
        public RESULT playSound(Sound sound, ChannelGroup channelgroup, bool paused, out Channel channel)
        {
            channel = default;
            if (!isValid() || !sound.isValid()) return RESULT.ERR_INVALID_HANDLE;
            channel = new Channel(HandleTable.Add(new ChannelState { sound = sound.handle, group = channelgroup.handle, paused = paused }));
            return RESULT.OK;
        }
    }

    public struct Sound
    {
        public IntPtr handle;
        public Sound(IntPtr ptr) { handle = ptr; }
        public bool isValid() => HandleTable.Get<SoundState>(handle) != null;

        public RESULT release()
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            HandleTable.Remove(handle);
            return RESULT.OK;
        }
    }

    public struct Channel
    {
        public IntPtr handle;
        public Channel(IntPtr ptr) { handle = ptr; }
    }

    public struct ChannelGroup
    {
        public IntPtr handle;
        public ChannelGroup(IntPtr ptr) { handle = ptr; }
    }
}

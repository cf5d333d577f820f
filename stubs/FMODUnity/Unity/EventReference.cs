// Stand-in for FMODUnity: EventReference, the serialized reference to an FMOD event by GUID, and the exceptions RuntimeManager throws.
using System;

namespace FMODUnity
{
    [Serializable]
    public struct EventReference
    {
        public FMOD.GUID Guid;

        public bool IsNull => Guid.IsNull;

        /// <summary>The event's path while a loaded bank names it, else the GUID.</summary>
        public override string ToString() => RuntimeManager.TryLookupPath(Guid) ?? Guid.ToString();
    }

    public class BankLoadException : Exception
    {
        public string Path;
        public FMOD.RESULT Result;

        public BankLoadException(string path, FMOD.RESULT result) : base($"[FMOD] Could not load bank '{path}' : {result}")
        {
            Path = path;
            Result = result;
        }
    }

    public class EventNotFoundException : Exception
    {
        public FMOD.GUID Guid;

        public EventNotFoundException(EventReference eventReference) : base("[FMOD] Event not found: " + eventReference.Guid)
        {
            Guid = eventReference.Guid;
        }
    }

    /// <summary>The integration's settings; TargetSubFolder is where the banks sit under the streaming assets folder.</summary>
    public class Settings
    {
        public static Settings Instance { get; } = new Settings();

        public string TargetSubFolder = "Banks";
    }
}

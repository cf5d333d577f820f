// Stand-in for the maker's library LoadingSequencer: the attributes that put a system's methods into named operation groups.
using System;

namespace LoadingSequencer
{
    public static class OperationGroups
    {
        public const string SYSTEM_START = "SystemStart";
        public const string SYSTEM_STOP = "SystemStop";
        public const string EXPERIMENTAL_PLAYMODE_RESTART = "ExperimentalPlaymodeRestart";
    }
}

namespace LoadingSequencer.Src
{
    // Marks a parameterless instance method (returning void or OperationExecutionState) as an operation
    // of a group. name: operation name (default: the method's name). concurrent=false: the operation
    // starts only when no other operation is in flight, and nothing else starts until it has finished.
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class LoadSequencerAttribute : Attribute
    {
        public string Name { get; }
        public string Group { get; }
        public bool Concurrent { get; }

        public LoadSequencerAttribute(string name, string group, bool concurrent = true)
        {
            Name = name;
            Group = group;
            Concurrent = concurrent;
        }
    }

    public class SystemStartAttribute : LoadSequencerAttribute
    {
        public SystemStartAttribute(string name = null, bool concurrent = true) : base(name, OperationGroups.SYSTEM_START, concurrent) { }
    }

    public class SystemStopAttribute : LoadSequencerAttribute
    {
        public SystemStopAttribute(string name = null, bool concurrent = true) : base(name, OperationGroups.SYSTEM_STOP, concurrent) { }
    }

    public class ExperimentalPlaymodeRestartAttribute : LoadSequencerAttribute
    {
        public ExperimentalPlaymodeRestartAttribute(string name = null) : base(name, OperationGroups.EXPERIMENTAL_PLAYMODE_RESTART) { }
    }

    // The operation must run on the thread that drives the sequencer (the engine's main thread).
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class RunInMainThreadAttribute : Attribute { }
}

// Stand-in for the maker's library LoadingSequencer: which systems or operations each system or operation waits for.
using System;
using System.Collections.Generic;

namespace LoadingSequencer.Src
{
    // JSON: { "AudioMgr": ["AudioBankMgr", "EventManager"], "LibraryItem.Initialize": ["LibraryItemSubType"] }.
    // A key or value is a system (its type's name) or one operation of it ("System.Operation").
    // Within each group the key's operations start after the listed ones have finished; in groups whose
    // name ends in "Stop" the order is reversed (a system stops before the systems it depends on).
    public class DependencyMap : Dictionary<string, List<string>>
    {
        public DependencyMap() : base(StringComparer.Ordinal) { }
    }
}

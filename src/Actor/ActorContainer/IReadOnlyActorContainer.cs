/*
 * Generic read-only query view over one type of instance in an actor container. Lookups go by id
 * or by tag and return a bool, the first match, a count or a filtered list. Most take an
 * isSourceOnly flag and an actor guid to narrow matches to one source actor. GetIdAmountDictionary
 * maps each id to an amount.
 */
using System.Collections.Generic;

namespace Assets.Code.Actor.ActorContainer
{
    public interface IReadOnlyActorContainer<ActorContainerInstanceType>
    {
        IReadOnlyList<ActorContainerInstanceType> GetInstances();
        IReadOnlyList<ActorContainerInstanceType> GetVisibleInstances();

        // tag
        IReadOnlyList<ActorContainerInstanceType> GetInstancesWithTags(IReadOnlyList<string> tags, bool isSourceOnly,
            uint sourceOnlyActorGuid);

        // id
        IReadOnlyList<string> GetIds();
        bool GetHasInstanceWithId(string instanceId, bool isSourceOnly, uint sourceOnlyActorGuid);

        bool GetHasInstancesWithAllIds(List<string> instanceIds, bool isSourceOnly, uint sourceOnlyActorGuid);
        IReadOnlyDictionary<string, int> GetIdAmountDictionary();
        ActorContainerInstanceType GetFirstInstanceWithId(string elementId, bool isSourceOnly, uint sourceOnlyActorGuid);
        string GetInstanceIdAtIndex(int index);
        int GetNumberOfInstancesWithId(string id);

        // tag
        ActorContainerInstanceType GetFirstInstanceWithTag(string instanceTag, bool isSourceOnly,
            uint sourceOnlyActorGuid);

        bool GetHasInstanceWithTag(string instanceTag, bool isSourceOnly, uint sourceOnlyActorGuid);

        bool GetHasInstancesWithTags(IReadOnlyList<string> tags, bool isSourceOnly, uint sourceOnlyActorGuid);
        int GetNumberOfInstancesWithTag(string tag);
    }
}

/*
 * Contract for one instance held in an actor container. It reports whether it should be removed
 * for an actor, serializes to JSON, and exposes its definition and type, an optional locked team
 * position, and its source. Its source-only checks take a flag and an actor guid.
 */
using System;
using Assets.Code.Source;
using Newtonsoft.Json.Linq;

namespace Assets.Code.Actor.ActorContainer
{
    public interface IActorContainerInstance
    {
        bool GetShouldRemove(ActorInstance actorInstance);
        JToken ToJson();
        Type ActorContainerDefinitionType { get; }
        IActorContainerDefinition ActorContainerDefinition { get; }

        int LockedTeamPosition { get; }
        bool IsLockedTeamPosition { get; }
        
        bool GetIsSourceOnly(bool isSourceOnly, uint sourceOnlyActorGuid);
        bool GetHasSourceOnlyId(string id, bool isSourceOnly, uint sourceOnlyActorGuid);
        bool GetHasSourceOnlyTag(string tag, bool isSourceOnly, uint sourceOnlyActorGuid);

        SourceType SourceType { get; }
        string SourceId { get; }
        void SetSource(SourceType sourceType, string sourceId);
    }
}

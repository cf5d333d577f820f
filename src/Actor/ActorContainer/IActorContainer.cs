/*
 * Contract for a per-actor collection of container instances. It is set up with the owning actor
 * and a buff container, and torn down with Destroy. Instances are added with a locked-position
 * flag and removed in bulk by source, by kept tags and locked positions, or by predicate; each
 * removal returns a bool and can optionally send events. It also advances durations, answers block
 * checks, exposes definitions by index, and saves to and loads from JSON.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Buff;
using Assets.Code.Duration;
using Assets.Code.Item;
using Assets.Code.Skill;
using Assets.Code.Source;
using Assets.Code.Token;
using Newtonsoft.Json.Linq;

namespace Assets.Code.Actor.ActorContainer
{
    public interface IActorContainer
    {
        void Init(ActorInstance actor, BuffContainer buffContainer);
        void Destroy();

        void Add(IActorContainerInstance actorContainerInstance, bool isLockedTeamPosition, bool sendEvents = true);
        bool RemoveAllInstances(SourceType sourceType, string sourceId, uint sourceActorGuid, bool sendEvents = true);
        bool RemoveAllInstances(IReadOnlyList<string> keepTags, bool keepLockedTeamPosition, SourceType sourceType,
            string sourceId, uint sourceActorGuid, bool sendEvents = true);

        bool RemoveAllInstances(Predicate<IActorContainerInstance> removePredicate,
            SourceType sourceType, string sourceId, uint sourceActorGuid, bool sendEvent = true);

        void UpdateDuration(DurationType durationType);

        IReadOnlyList<IActorContainerInstance> GetActorContainerInstances(
            Predicate<IActorContainerInstance> filterPredicate);

        int GetNumberOfInstances();
        IActorContainerDefinition GetActorContainerDefinitionAtIndex(int index);
        bool GetIsCombatSpecific();
        Type GetActorContainerDefinitionType();
        
        bool GetIsBlocked(Predicate<SkillBlockDefinition> isBlockedPredicate);
        
        // serialize
        void SaveToJson(JObject data);
        void LoadFromJson(JObject data);
        
        IReadOnlyList<TokenIgnoreDefinition> PersistentTokenIgnores { get; }
    }
}

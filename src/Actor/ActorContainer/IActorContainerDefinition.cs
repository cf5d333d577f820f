/*
 * Shared read-only shape of a container definition: its id and tags, its duration amount and unit,
 * and the skills, items and tokens it blocks or ignores.
 */
using System.Collections.Generic;
using Assets.Code.Duration;
using Assets.Code.Item;
using Assets.Code.Skill;
using Assets.Code.Token;

namespace Assets.Code.Actor.ActorContainer
{
    public interface IActorContainerDefinition
    {
        string Id { get; }
        IReadOnlyList<string> Tags { get; }
        int DurationAmount { get; }
        DurationType DurationType { get; }
        SkillBlockDefinition SkillBlockDefinition { get; }
        ItemBlockDefinition ItemBlockDefinition { get; }
        IReadOnlyList<TokenIgnoreDefinition> TokenIgnores { get; }
    }
}

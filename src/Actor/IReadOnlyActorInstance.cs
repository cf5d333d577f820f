/*
 * Read-only view of an actor for queries that do not change it. Stats come in clamped and
 * unclamped forms; each can be narrowed to a substat key or a source type, and can take an
 * editor-pref type for logging. GetStatValue takes all of these choices at once. The view also
 * reports status flags, actor counts, raw, rounded, maximum and displayed health, stress against
 * its maximum, death's door abilities, the selected skill, a boss modifier, and read-only views of
 * the token, buff, dot and quirk containers.
 */
using System.Collections.Generic;
using Assets.Code.Boss;
using Assets.Code.Buff;
using Assets.Code.Combat;
using Assets.Code.Dot;
using Assets.Code.Duration;
using Assets.Code.Effect;
using Assets.Code.Quirk;
using Assets.Code.Source;
using Assets.Code.Token;
using Assets.Code.Utils;

namespace Assets.Code.Actor
{
    public interface IReadOnlyActorInstance
    {
        bool GetHasActorDataId(string actorDataId);
        IReadOnlyList<SourceType> GetUniqueSourceTypes();
        string[] GetSubstatKeys(ActorStatType actorStatType);
        IReadOnlyDictionary<string, float> GetClampedSubstatValues(ActorStatType actorStatType);
        float GetClampedStatValue(ActorStatType actorStatType);
        float GetClampedStatValue(ActorStatType actorStatType, TextBasedEditorPrefsBoolType logEditorPrefBoolType);
        float GetClampedStatValue(ActorStatType actorStatType, string subStatKey);

        float GetClampedStatValue(ActorStatType actorStatType, string subStatKey,
            TextBasedEditorPrefsBoolType logEditorPrefBoolType);

        float GetUnclampedStatValue(ActorStatType actorStatType);
        /// <summary>
        /// The source-type forms take a base value that defaults to zero.
        /// </summary>
        float GetUnclampedStatValue(ActorStatType actorStatType, SourceType sourceType, float baseValue = 0f);
        float GetUnclampedStatValue(ActorStatType actorStatType, string subStatKey);

        float GetUnclampedStatValue(ActorStatType actorStatType, string subStatKey, SourceType sourceType,
            float baseValue = 0f);

        float GetStatValue(ActorStatType actorStatType, string subStatKey, SourceType sourceType, float baseValue,
            bool clamp, bool log);

        bool GetIsStatusActive(ActorStatusType actorStatusType);
        /// <summary>
        /// Exposes every status flag as an array, alongside the single-status check above.
        /// </summary>
        bool[] Statuses { get; }
        bool GetHasActorCount(ActorCountType actorCountType, string actorCountSubType = null);
        int GetActorCount(ActorCountType actorCountType, string actorCountSubType = null);
        bool GetIsTargetable();
        uint ActorGuid { get; }
        string ActorDataId { get; }
        ActorDataClass ActorDataClass { get; }
        string LogString { get; }
        int TeamIndex { get; }
        int TeamPosition { get; }
        /// <summary>
        /// Raw and rounded health are separate values, and IsHpScalingRounded is exposed alongside
        /// them.
        /// </summary>
        float HpRaw { get; }
        bool IsHpScalingRounded { get; }
        float HpRounded { get; }
        float HpMax { get; }
        float HpPercent { get; }
        bool IsAtHpMax { get; }
        bool GetIsHealthEnabled();
        bool IsLiving { get; }
        /// <summary>
        /// Displayed health values are separate members from the actual health values above.
        /// </summary>
        float DisplayedHp { get; }
        float DisplayedHpMax { get; }
        float DisplayedHpPercent { get; }

        bool GetIsHealthVisible();

        float Stress { get; }
        float StressMax { get; }
        bool IsAtStressMax { get; }
        
        string SelectedSkillId { get; }

        // Death's Door (only heroes for now)
        bool GetCanHaveDeathsDoor();
        bool GetHasDeathsDoorArmor();

        ActorContainer.IReadOnlyActorContainer<TokenInstance> ReadOnlyTokenContainer { get; }
        ActorContainer.IReadOnlyActorContainer<BuffInstance> ReadOnlyBuffContainer { get; }
        ActorContainer.IReadOnlyActorContainer<DotInstance> ReadOnlyDotContainer { get; }
        ActorContainer.IReadOnlyActorContainer<QuirkInstance> ReadOnlyQuirkContainer { get; }

        BossModifierDefinition BossModifier { get; }
    }
}

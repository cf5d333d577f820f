/*
 * Defines one arena modifier loaded from CSV text. The constructor parses four effect lists keyed
 * by row name. Init then builds an actor data container from the actor data effects and external
 * buffs library entries, and Validate reports bad references. Init looks those entries up by their
 * own ids when these are set, otherwise by the modifier's id, so Validate sees the lookups only
 * after Init has run. Effects are split into enter and exit sets, each with a normal list and an
 * apply-limit list.
 */
using Assets.Code.Actor;
using Assets.Code.Buff;
using Assets.Code.Data;
using Assets.Code.Duration;
using Assets.Code.Effect;
using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.Utils;
using System;
using System.Collections.Generic;

namespace Assets.Code.Combat.ArenaModifier
{
    public class ArenaModifierDefinition : SerializedLibraryElement<ArenaModifierDefinition>
    {
        /// <summary>
        /// ArenaModifierInstance reads these: m_DurationAmount seeds the remaining count, and
        /// m_DurationType picks which duration updates count it down.
        /// </summary>
        public readonly int m_DurationAmount;
        public readonly DurationType m_DurationType;
        public readonly int m_Cooldown;
        [NonSerialized] private List<string> m_ActorDataTags;

        /// <summary>
        /// Filled from the enter_actor_effects and enter_actor_apply_limit_effects rows in the
        /// constructor.
        /// </summary>
        [NonSerialized] private List<EffectDefinition> m_EnterActorEffects;
        [NonSerialized] private List<EffectDefinition> m_EnterActorApplyLimitEffects;
        [NonSerialized] private int m_EnterActorEffectsApplyLimit;
        public IReadOnlyList<string> ActorDataTags
        {
            get { return m_ActorDataTags; }
        }
        public IReadOnlyList<EffectDefinition> EnterActorEffects
        {
            get { return m_EnterActorEffects; }
        }
        public IReadOnlyList<EffectDefinition> EnterActorApplyLimitEffects
        {
            get { return m_EnterActorApplyLimitEffects; }
        }
        public int EnterActorEffectsApplyLimit
        {
            get { return m_EnterActorEffectsApplyLimit;  }
        }

        [NonSerialized] private List<EffectDefinition> m_ExitActorEffects;
        [NonSerialized] private List<EffectDefinition> m_ExitActorApplyLimitEffects;
        [NonSerialized] private int m_ExitActorEffectsApplyLimit;
        public IReadOnlyList<EffectDefinition> ExitActorEffects
        {
            get { return m_ExitActorEffects; }
        }
        public IReadOnlyList<EffectDefinition> ExitActorApplyLimitEffects
        {
            get { return m_ExitActorApplyLimitEffects; }
        }
        public int ExitActorEffectsApplyLimit
        {
            get { return m_ExitActorEffectsApplyLimit; }
        }

        [NonSerialized] private DataContainer m_ActorData;
        public DataContainer ActorData
        {
            get { return m_ActorData; }
        }
        /// <summary>
        /// Optional id that chooses which ActorDataEffects entry Init looks up. When it is null,
        /// the modifier's own id is used.
        /// </summary>
        private readonly string m_ActorDataEffectsId;
        [NonSerialized] private ActorDataEffects m_ActorDataEffects;
        /// <summary>
        /// The same null fallback to the modifier id applies to the external buffs lookup.
        /// </summary>
        private readonly string m_DataExternalBuffsId;
        [NonSerialized] private DataExternalBuffs m_DataExternalBuffs;

        public ArenaModifierDefinition(string id, string csvText) : base(id)
        {
            m_EnterActorEffects = new List<EffectDefinition>();
            m_EnterActorApplyLimitEffects = new List<EffectDefinition>();
            m_ExitActorEffects = new List<EffectDefinition>();
            m_ExitActorApplyLimitEffects = new List<EffectDefinition>();
            m_ActorDataTags = new List<string>();
            // The callback receives each row's key and cells. Rows other than the four effect keys
            // fall through and return false. Otherwise the bool from ParseCellsIntoEffects is
            // handed back to CsvUtils.ParseText as shouldBreak.
            CsvUtils.ParseText(csvText, m_Id, this, true, (key, cells) => {
                bool shouldBreak = false;
                switch (key)
                {
                    case "enter_actor_effects":
                        shouldBreak = EffectParse.ParseCellsIntoEffects(cells, GetType(), m_Id, m_EnterActorEffects);
                        break;
                    case "enter_actor_apply_limit_effects":
                        shouldBreak = EffectParse.ParseCellsIntoEffects(cells, GetType(), m_Id, m_EnterActorApplyLimitEffects);
                        break;
                    case "exit_actor_effects":
                        shouldBreak = EffectParse.ParseCellsIntoEffects(cells, GetType(), m_Id, m_ExitActorEffects);
                        break;
                    case "exit_actor_apply_limit_effects":
                        shouldBreak = EffectParse.ParseCellsIntoEffects(cells, GetType(), m_Id, m_ExitActorApplyLimitEffects);
                        break;
                }

                return shouldBreak;
            });
        }

        public void Init()
        {
            // A fresh container is made on each call, so calling Init twice drops children added
            // earlier.
            m_ActorData = new DataContainer();
            // Actor Data
            m_ActorDataEffects = LibraryActorDataEffects.Instance.GetLibraryElement(m_ActorDataEffectsId == null ? m_Id : m_ActorDataEffectsId);
            // A missing library entry leaves the container without that child instead of failing.
            // Validate reports it only when an explicit id was given.
            if (m_ActorDataEffects != null)
            {
                m_ActorData.AddChild(m_ActorDataEffects);
            }
            m_DataExternalBuffs = LibraryDataExternalBuffs.Instance.GetLibraryElement(m_DataExternalBuffsId == null ? m_Id : m_DataExternalBuffsId);
            if (m_DataExternalBuffs != null)
            {
                m_ActorData.AddChild(m_DataExternalBuffs);
            }
        }

        public override bool Validate()
        {
            bool isValid = true;

            // A null duration type passes. A duration type that is set must be flagged
            // m_IsValidForArenaModifier.
            if (m_DurationType != null && !m_DurationType.m_IsValidForArenaModifier)
            {
                ValidationCheckUtils.LogValidationFail($"Arena Modifier: {m_Id} has invalid Duration Type {m_DurationType.GetName()}]");
                isValid = false;
            }

            // A failed lookup is an error only for an explicit id. With a null id, the fallback to
            // m_Id may find nothing without being reported.
            if (m_ActorDataEffectsId != null && m_ActorDataEffects == null)
            {
                ValidationCheckUtils.LogValidationFail($"Arena Modifier: {m_Id} has invalid Actor Data Effects {m_ActorDataEffectsId}]");
                isValid = false;
            }

            if (m_DataExternalBuffsId != null && m_DataExternalBuffs == null)
            {
                ValidationCheckUtils.LogValidationFail($"Arena Modifier: {m_Id} has invalid External Buffs {m_DataExternalBuffsId}]");
                isValid = false;
            }

            return isValid;
        }
    }
}

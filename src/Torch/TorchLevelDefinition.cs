/*
 * A torch level parsed from CSV text: its id, tags, torch range and optional ids of linked skill
 * effects, external buffs and run stats. Init resolves each link in the global libraries, using
 * the level's own id when no explicit id was given, and Validate reports links that were named but
 * not found. The three data properties stay null until Init has run.
 */
using Assets.Code.Actor;
using Assets.Code.Buff;
using Assets.Code.Library;
using Assets.Code.Run;
using Assets.Code.UI;
using Assets.Code.Utils;
using System.Collections.Generic;


namespace Assets.Code.Torch
{
    public class TorchLevelDefinition : ILibraryElement<string>
    {
        public readonly string m_Id;
        public List<string> m_Tags;
        public readonly string m_Override;
        public readonly float m_TorchMin;
        public readonly float m_TorchMax;

        private readonly string m_ActorDataEffectsId;
        private ActorDataEffects m_ActorDataSkillEffects;

        private readonly string m_ActorDataExternalBuffsId;
        private DataExternalBuffs m_ActorDataExternalBuffs;

        private readonly string m_RunDataStatsId;
        private RunDataStats m_RunDataStats;

        /// <summary>
        /// Chained by the parsing constructor, so m_Tags exists before the CSV is parsed into this
        /// object.
        /// </summary>
        public TorchLevelDefinition()
        {
            m_Tags = new List<string>();
        }

        public TorchLevelDefinition(string id, string csvText) : this()
        {
            m_Id = id;
            CsvUtils.ParseText(csvText, id, this);
        }

        public void Init()
        {
            // Example: a level with id "x" and no effects id looks up "x"; found effects are
            // stamped with the TORCH source and this level's id.
            m_ActorDataSkillEffects = SingletonMonoBehaviour<Library<string, ActorDataEffects>>.Instance.GetLibraryElement(m_ActorDataEffectsId != null ? m_ActorDataEffectsId : m_Id);
            if(m_ActorDataSkillEffects != null)
            {
                m_ActorDataSkillEffects.SetSource(Source.SourceType.TORCH, m_Id);
            }
            m_ActorDataExternalBuffs = SingletonMonoBehaviour<Library<string, DataExternalBuffs>>.Instance.GetLibraryElement(m_ActorDataExternalBuffsId != null ? m_ActorDataExternalBuffsId : m_Id);
            m_RunDataStats = SingletonMonoBehaviour<Library<string, RunDataStats>>.Instance.GetLibraryElement(m_RunDataStatsId != null ? m_RunDataStatsId : m_Id);
        }

        public bool IsKeyEqual(string key)
        {
            return m_Id == key;
        }

        public string GetKey()
        {
            return m_Id;
        }

        public bool Validate()
        {
            bool isValid = true;

            // Only explicitly named ids are checked; when a fallback lookup by m_Id finds nothing,
            // no failure is reported.
            if (m_ActorDataEffectsId != null && m_ActorDataSkillEffects == null)
            {
                ValidationCheckUtils.LogValidationFail(string.Format("TorchLevel: {0} has invalid Skill Effects {1}]", m_Id, m_ActorDataEffectsId));
                isValid = false;
            }
            if (m_ActorDataExternalBuffsId != null && m_ActorDataExternalBuffs == null)
            {
                ValidationCheckUtils.LogValidationFail(string.Format("TorchLevel: {0} has invalid External Buffs {1}]", m_Id, m_ActorDataExternalBuffsId));
                isValid = false;
            }
            if (m_RunDataStatsId != null && m_RunDataStats == null)
            {
                ValidationCheckUtils.LogValidationFail(string.Format("TorchLevel: {0} has invalid RunDataStats {1}]", m_Id, m_RunDataStatsId));
                isValid = false;
            }

            return isValid;
        }

        public ActorDataEffects ActorDataSkillEffects { get { return m_ActorDataSkillEffects; } }
        public DataExternalBuffs ActorDataExternalBuffs { get { return m_ActorDataExternalBuffs; } }
        public RunDataStats RunDataStats { get { return m_RunDataStats; } }
    }
}

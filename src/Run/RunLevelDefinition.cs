/*
 * Defines a run level read from CSV text and gathers the run-wide data attached to it. The
 * constructor creates two RUN-sourced data containers. Init registers the level with the unlock
 * library and looks up stats, effects, tick triggers and act-outs. It attaches the first three to
 * the run container and the act-outs to the party container, then tags both containers' children
 * with the level id. Validate and ValidateUnlock read fields set by Init and SetUnlock, so they
 * give meaningful results only after those run.
 */
using Assets.Code.Actor;
using Assets.Code.Affinity;
using Assets.Code.ActOut;
using Assets.Code.Buff;
using Assets.Code.Data;
using Assets.Code.Library;
using Assets.Code.Profile;
using Assets.Code.Source;
using Assets.Code.UI;
using Assets.Code.Unlock;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Run
{
    public class RunLevelDefinition : ILibraryElement<string>, IUnlockable
    {
        // CSV STUFF
        public readonly string m_Id;

        public readonly string m_UnlockId;
        /// <summary>
        /// Set only through SetUnlock; while it is null the level has no unlock and counts as
        /// unlocked.
        /// </summary>
        private UnlockDefinition m_UnlockDefinition;

        public readonly int m_NumberOfTypicalBiomesMin;
        public readonly int m_NumberOfTypicalBiomesMax;

        // DATA FLOW

        private DataContainer m_RunDataContainer;
        /// <summary>
        /// Receives only the act-out data; the other three data sets go to the run container.
        /// </summary>
        private DataContainer m_PartyDataContainer;

        // RUN LEVEL PROPERTIES
        private readonly string m_RunDataStatsId; // meta-progression level stat effects for the run level, leave null to auto-apply
        private RunDataStats m_RunDataStats;

        private readonly string m_ActorDataEffectsId; // meta-progression level stat effects for the run level, leave null to auto-apply
        private ActorDataEffects m_ActorDataEffects;

        private readonly string m_DataAffinityTickTriggersId; // meta-progression level stat effects for the run level, leave null to auto-apply
        private DataAffinityTickTriggers m_DataAffinityTickTriggers;

        private readonly string m_ActorDataActOutsId; // meta-progression level stat effects for the run level, leave null to auto-apply
        private ActorDataActOut m_ActorDataActOut;

        /// <summary>
        /// Both containers exist before parsing, so Init can add children to them directly.
        /// </summary>
        public RunLevelDefinition()
        {
            m_RunDataContainer = new DataContainer( SourceType.RUN );
            m_PartyDataContainer = new DataContainer( SourceType.RUN );
        }

        public RunLevelDefinition(string id, string csvText) : this()
        {
            // instance id
            m_Id = id;

            CsvUtils.ParseText(csvText, m_Id, this);
        }

        public void Init()
        {
            LibraryUnlock libraryUnlock = LibraryUnlock.LibraryUnlockInstance;
            libraryUnlock.TrySetUnlockable(this);

            // A null id falls back to m_Id, so a level with id L and no stats id looks up
            // RunDataStats L. A missing result is simply not attached.
            m_RunDataStats = SingletonMonoBehaviour<Library<string, RunDataStats>>.Instance.GetLibraryElement(m_RunDataStatsId == null ? m_Id : m_RunDataStatsId);
            if (m_RunDataStats != null)
            {
                m_RunDataContainer.AddChild(m_RunDataStats);
            }

            m_ActorDataEffects = SingletonMonoBehaviour<Library<string, ActorDataEffects>>.Instance.GetLibraryElement(m_ActorDataEffectsId == null ? m_Id : m_ActorDataEffectsId);
            if (m_ActorDataEffects != null)
            {
                m_RunDataContainer.AddChild(m_ActorDataEffects);
            }

            m_DataAffinityTickTriggers = SingletonMonoBehaviour<Library<string, DataAffinityTickTriggers>>.Instance.GetLibraryElement(m_DataAffinityTickTriggersId == null ? m_Id : m_DataAffinityTickTriggersId);
            if (m_DataAffinityTickTriggers != null)
            {
                m_RunDataContainer.AddChild(m_DataAffinityTickTriggers);
            }

            m_ActorDataActOut = SingletonMonoBehaviour<Library<string, ActorDataActOut>>.Instance.GetLibraryElement(m_ActorDataActOutsId == null ? m_Id : m_ActorDataActOutsId);
            if (m_ActorDataActOut != null)
            {
                m_PartyDataContainer.AddChild(m_ActorDataActOut);
            }

            // sets the source for this data node to Source.Run with key as this
            m_RunDataContainer.SetSourceOfChildren(SourceType.RUN, m_Id);
            // Runs after every AddChild above, so each attached data set is present when both
            // containers are tagged with RUN and this level's id.
            m_PartyDataContainer.SetSourceOfChildren(SourceType.RUN, m_Id);
        }

        // ILibraryElement

        public bool IsKeyEqual(string key)
        {
            return m_Id == key;
        }

        public string GetKey()
        {
            return m_Id;
        }

        /// <summary>
        /// Only explicitly given ids are checked, so a null id whose fallback lookup found nothing
        /// passes. Relies on Init having run, because before it every resolved field is null and
        /// each explicit id would fail.
        /// </summary>
        public bool Validate()
        {
            bool ret = true;

            if (m_RunDataStatsId != null)
            {
                if (m_RunDataStats == null)
                {
                    string message = string.Format("RunLevel: {0} has invalid RunDataStats {1}]", m_Id, m_RunDataStatsId);
                    ValidationCheckUtils.LogValidationFail(message);

                    ret = false;
                }
            }

            if (m_ActorDataEffectsId != null)
            {
                if (m_ActorDataEffects == null)
                {
                    string message = string.Format("RunLevel: {0} has invalid ActorDataEffects {1}]", m_Id, m_ActorDataEffectsId);
                    ValidationCheckUtils.LogValidationFail(message);

                    ret = false;
                }
            }

            if (m_DataAffinityTickTriggersId != null)
            {
                if (m_DataAffinityTickTriggers == null)
                {
                    string message = string.Format("RunLevel: {0} has invalid DataAffinityTickTriggers {1}]", m_Id, m_DataAffinityTickTriggersId);
                    ValidationCheckUtils.LogValidationFail(message);

                    ret = false;
                }
            }

            if (m_ActorDataActOutsId != null)
            {
                if (m_ActorDataActOut == null)
                {
                    string message = string.Format("RunLevel: {0} has invalid ActorDataActOut {1}]", m_Id, m_ActorDataActOutsId);
                    ValidationCheckUtils.LogValidationFail(message);

                    ret = false;
                }
            }

            return ret;
        }

        // IUnlockable

        public string GetUnlockId()
        {
            string ret;
            // Without an explicit unlock id, the level id serves as the unlock id.
            if (m_UnlockId == null)
            {
                ret = m_Id;
            }
            else
            {
                ret = m_UnlockId;
            }
            return ret;
        }

        public bool GetHasUnlock()
        {
            return m_UnlockDefinition != null;
        }

        public bool GetIsUnlocked()
        {
            bool ret = true;

            // With no unlock definition the level is always unlocked; otherwise the current
            // profile is asked by the definition's own m_Id, not by m_UnlockId.
            if (m_UnlockDefinition != null)
            {
                ProfileInstance currentProfile = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile();
                ret = currentProfile.GetIsUnlocked(m_UnlockDefinition.m_Id);
            }

            return ret;
        }

        public void SetUnlock(UnlockDefinition unlockDefinition)
        {
            m_UnlockDefinition = unlockDefinition;
        }

        public string GetContentDescription()
        {
            // Only the run stats and actor effects feed the description; tick triggers and
            // act-outs are not passed.
            string ret = BuffDescription.GetDescription(null, m_RunDataStats, m_ActorDataEffects);

            return ret;
        }

        public bool ValidateUnlock()
        {
            bool ret = true;
            // Fails only when an unlock id was given but SetUnlock never supplied a definition; a
            // level with no unlock id always passes.
            if (m_UnlockId != null)
            {
                if (m_UnlockDefinition == null)
                {
                    Debug.LogErrorFormat("Skill: [{0}] has invalid m_UnlockId [{1}]", m_Id, m_UnlockId);
                    ret = false;
                }
            }

            return ret;
        }

        // PUBLIC

        public DataContainer RunDataContainer => m_RunDataContainer;

        /// <summary>
        /// Both containers are returned directly, so callers share the same instances the level
        /// fills in Init.
        /// </summary>
        public DataContainer PartyDataContainer => m_PartyDataContainer;


    }
}

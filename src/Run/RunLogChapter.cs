/*
 * Records one chapter of a run log: an ordered list of phases, a count of phases per game mode,
 * and per-actor meltdown counts with a snapshot of each actor. AddPhase opens a new phase that
 * receives every later AddEntry. Phases are looked up by game mode and zero-based occurrence.
 */
using Assets.Code.Actor;
using Assets.Code.Game;
using Assets.Code.UI;
using Assets.Code.Utils;
using System.Collections.Generic;

// note: A chapter is a collection of Phases, and Phases are collections of entries.
namespace Assets.Code.Run
{
    public class RunLogChapter
    {
        /// <summary>
        /// One slot per GameModeType instance, indexed by EnumValue, holding how many phases of
        /// that mode have been added.
        /// </summary>
        private int[] m_GameModePhaseCounter = new int[CustomEnum<GameModeType>.GetInstanceCount()];
        private Dictionary<uint, int> m_ActorMeltdownCounts = new Dictionary<uint, int>();
        /// <summary>
        /// Filled once per actor at its first meltdown and not pruned by GetMeltdownCounts.
        /// </summary>
        private List<ActorLogData> m_MeltdownActorLogData = new List<ActorLogData>();
        private List<RunLogPhase> m_Phases = new List<RunLogPhase>();

        public void AddEntry(RunLogEntry.RunLogEntryBase logEntry)
        {
            // AddPhase must have run first; with no phase the index is -1 and the call throws.
            m_Phases[m_Phases.Count - 1].AddEntry(logEntry);
        }

        public int GetCountOfPhaseType(GameModeType gameModeType)
        {
            return m_GameModePhaseCounter[gameModeType.EnumValue];
        }

        public IReadOnlyList<RunLogEntry.RunLogEntryBase> GetPhaseEntries(GameModeType modeType, int occurence)
        {
            // Occurrences start at 0, so the second phase of a mode is occurrence 1. An unknown
            // pair logs an error and returns null.
            var phase = m_Phases.Find(p => p.GameMode.Equals(modeType) && p.Occurance == occurence);
            if (phase == null)
            {
                UnityEngine.Debug.LogError("Cannot find " + modeType + " " + occurence);
                return null;
            }

            return phase.Entries;
        }

        public IReadOnlyList<RunLogEntry.RunLogEntryBase> GetAllEntries()
        {
            // Builds a new list in phase order on each call.
            List<RunLogEntry.RunLogEntryBase> ret = new List<RunLogEntry.RunLogEntryBase>();
            foreach (RunLogPhase phase in m_Phases)
            {
                ret.AddRange(phase.Entries);
            }

            return ret;
        }

        public void AddPhase(GameModeType gameModeType)
        {
            int gameModeTypeCount = IncrementPhaseTypeCount(gameModeType);
            m_Phases.Add(new RunLogPhase(gameModeType, gameModeTypeCount));
        }

        public void LogMeltdown(uint actorGuid)
        {
            // The actor snapshot is taken only on the first meltdown, and the count is seeded at 0
            // so the increment below makes it 1.
            if (!m_ActorMeltdownCounts.ContainsKey(actorGuid))
            {
                m_MeltdownActorLogData.Add(ActorLogData.Create(SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid)));
                m_ActorMeltdownCounts[actorGuid] = 0;
            }
            m_ActorMeltdownCounts[actorGuid]++;
        }

        public Dictionary<uint, int> GetMeltdownCounts()
        {
            // Drops counts for actors no longer in the actor library. Removals are gathered first
            // because removing from a dictionary while enumerating it throws. The live dictionary
            // is returned, so callers see and can change the chapter's own state.
            List<uint> removalList = null;
            foreach (KeyValuePair<uint, int> entry in m_ActorMeltdownCounts)
            {
                if (SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(entry.Key) == null)
                {
                    if (removalList == null)
                    {
                        removalList = new List<uint>();
                    }

                    removalList.Add(entry.Key);
                }
            }

            if (removalList != null)
            {
                foreach (uint guid in removalList)
                {
                    m_ActorMeltdownCounts.Remove(guid);
                }
            }

            return m_ActorMeltdownCounts;
        }

        public List<ActorLogData> GetActorLogDatas()
        {
            return m_MeltdownActorLogData;
        }

        private int IncrementPhaseTypeCount(GameModeType gameModeType)
        {
            // Post-increment returns the count before this phase, which becomes its zero-based
            // occurrence: the first phase of a mode gets 0 and leaves the counter at 1.
            return m_GameModePhaseCounter[gameModeType.EnumValue]++;
        }
    }
}

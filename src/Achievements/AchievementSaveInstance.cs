/*
 * Holds achievement progress as a serializable save record and merges it into a profile.
 * ActorDeathCountEntry counts deaths per tag at two scopes, RunVictoryEntry records a boss beaten
 * together with its party, and AchievementSaveInstance gathers distance, deaths, visited inns,
 * party-wipe bosses and victories. PopulateProfile folds a loaded record into a ProfileInstance
 * without lowering the distance the profile already has. CopyTo appends one record into another,
 * and Clear empties a record for reuse.
 */
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Profile;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Achievements
{
    [Serializable]
    public class ActorDeathCountEntry
    {
        public readonly string m_tag;

        public int m_profileCount;
        public int m_runCount;

        public ActorDeathCountEntry(string tag)
        {
            m_tag = tag;
            m_profileCount = 0;
            m_runCount = 0;
        }

        /// <summary>
        /// Chains to the main constructor with a null tag, so the type can be built without
        /// arguments.
        /// </summary>
        public ActorDeathCountEntry() : this(null)
        {
        }

        /// <summary>
        /// Both counters rise by one per call; for example, 2 and 0 become 3 and 1.
        /// </summary>
        public void Increment()
        {
            m_profileCount++;
            m_runCount++;
        }
    }

    [Serializable]
    public class RunVictoryEntry
    {
        public string m_bossDefId;

        public List<string> m_partyActorDataIds;

        public RunVictoryEntry(string bossDefId, List<string> partyActorDataIds)
        {
            m_bossDefId = bossDefId;
            m_partyActorDataIds = partyActorDataIds;
        }

        public RunVictoryEntry() : this(null, null)
        {
        }
    }

    [Serializable]
    public class AchievementSaveInstance
    {
        public double m_totalDistanceDriven;

        public List<ActorDeathCountEntry> m_actorDeaths;
        public List<string> m_visitedInns;
        public List<string> m_partyWipedRunBosses;
        public List<RunVictoryEntry> m_accumulatedRunVictories;

        public AchievementSaveInstance()
        {
            m_totalDistanceDriven = 0;
            m_actorDeaths = new List<ActorDeathCountEntry>();
            m_visitedInns = new List<string>();
            m_partyWipedRunBosses = new List<string>();
            m_accumulatedRunVictories = new List<RunVictoryEntry>();
        }

        /// <summary>
        /// Distance is overwritten, but the lists are appended to, so entries already in the target
        /// stay. The death and victory entries are shared objects, not copies.
        /// </summary>
        public void CopyTo(AchievementSaveInstance other)
        {
            other.m_totalDistanceDriven = m_totalDistanceDriven;

            other.m_actorDeaths.AddRange(m_actorDeaths);
            other.m_visitedInns.AddRange(m_visitedInns);
            other.m_partyWipedRunBosses.AddRange(m_partyWipedRunBosses);
            other.m_accumulatedRunVictories.AddRange(m_accumulatedRunVictories);
        }

        /// <summary>
        /// Builds the record field by field from JSON through PerFieldFromJson.
        /// </summary>
        public static AchievementSaveInstance FromJson(JToken data)
        {
            return JsonSerializationUtils.PerFieldFromJson<AchievementSaveInstance>(data);
        }

        public void PopulateProfile(ProfileInstance profileInst)
        {
            // distance
            if (m_totalDistanceDriven > profileInst.m_TotalDistanceDriven)
            {
                // Only a larger saved distance replaces the profile's value: a profile at 120 and
                // a save at 100 keep 120.
                profileInst.m_TotalDistanceDriven = m_totalDistanceDriven;
            }

            // actor deaths
            for (int deathTagIndex = 0; deathTagIndex < m_actorDeaths.Count; ++deathTagIndex)
            {
                ActorDeathCountEntry actorDeathTag = m_actorDeaths[deathTagIndex];

                // Entries are matched on tag. A found entry takes MathUtils.Max of each count
                // separately. An unmatched tag gets a new entry, so the profile does not hold the
                // save's entry objects.
                ActorDeathCountEntry profileActorDeathEntry = profileInst.m_ActorDeaths.Find(e => e.m_tag == actorDeathTag.m_tag);
                if (profileActorDeathEntry != null)
                {
                    profileActorDeathEntry.m_profileCount = MathUtils.Max(profileActorDeathEntry.m_profileCount, actorDeathTag.m_profileCount);
                    profileActorDeathEntry.m_runCount = MathUtils.Max(profileActorDeathEntry.m_runCount, actorDeathTag.m_runCount);
                }
                else
                {
                    ActorDeathCountEntry newEntry = new ActorDeathCountEntry(actorDeathTag.m_tag)
                    {
                        m_profileCount = actorDeathTag.m_profileCount,
                        m_runCount = actorDeathTag.m_runCount,
                    };
                    profileInst.m_ActorDeaths.Add(newEntry);
                }
            }

            // inns
            foreach (string innId in m_visitedInns)
            {
                profileInst.m_VisitedInns.AddIfDoesntContain(innId);
            }

            // boss def ids where party was wiped
            foreach (string partyWipedRunBossDefId in m_partyWipedRunBosses)
            {
                profileInst.m_PartyWipedRunBosses.AddIfDoesntContain(partyWipedRunBossDefId);
            }

            // run boss victories
            for (int accumulatedRunVictoryIndex = 0; accumulatedRunVictoryIndex < m_accumulatedRunVictories.Count; ++accumulatedRunVictoryIndex)
            {
                RunVictoryEntry entry = m_accumulatedRunVictories[accumulatedRunVictoryIndex];

                // A victory counts as already recorded when an entry has the same boss and its
                // party passes ContainsAll against this party. A new entry copies the party list,
                // so later changes to the save's list don't reach the profile.
                bool alreadyExists = profileInst.m_RunVictoryEntries.Exists(runVictoryEntry =>
                        runVictoryEntry.m_bossDefId == entry.m_bossDefId
                     && runVictoryEntry.m_partyActorDataIds.ContainsAll(entry.m_partyActorDataIds)
                );

                if (!alreadyExists)
                {
                    RunVictoryEntry newEntry = new RunVictoryEntry(entry.m_bossDefId, new List<string>(entry.m_partyActorDataIds));
                    profileInst.m_RunVictoryEntries.Add(newEntry);
                }
            }
        }

        /// <summary>
        /// Zeroes the distance and empties the lists in place, keeping the same list objects.
        /// </summary>
        public void Clear()
        {
            m_totalDistanceDriven = 0;
            m_actorDeaths.Clear();
            m_visitedInns.Clear();
            m_partyWipedRunBosses.Clear();
            m_accumulatedRunVictories.Clear();
        }
    }
}

/*
 * One phase of a run-log chapter: the entries logged while in one game mode, numbered by how many
 * times that mode has occurred. Mode and occurrence are serialized per field. The entry list is
 * written and read by hand as a JSON array under "entries", and equality depends only on mode and
 * occurrence.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Game;
using Assets.Code.Run.RunLogEntry;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;

namespace Assets.Code.Run
{
    public class RunLogPhase : IJsonSerializable
    {
        private GameModeType m_GameMode;

        private int m_Occurance;
        /// <summary>
        /// Left out of the per-field serializer because ToJson and FromJson handle the entries
        /// themselves.
        /// </summary>
        [DontSerializeToJson]
        private List<RunLogEntryBase> m_Entries = new List<RunLogEntryBase>();

        private static String JSON_KEY_ENTRIES = "entries";

        public RunLogPhase()
        {
        }

        public RunLogPhase(GameModeType gameModePhaseType, int occurrence)
        {
            this.m_GameMode = gameModePhaseType;
            this.m_Occurance = occurrence;
        }

        public JToken ToJson()
        {
            JObject jObject = JsonSerializationUtils.PerFieldToJson<RunLogPhase>(this) as JObject;
            JArray jArray = new JArray();
            foreach (RunLogEntryBase item in this.m_Entries)
            {
                JToken token = item.ToJson();
                // Entries whose ToJson returns null are left out of the saved array.
                if (token != null)
                {
                    jArray.Add(token);
                }
            }
            jObject.Add(JSON_KEY_ENTRIES, jArray);
            return jObject;
        }

        public static RunLogPhase FromJson(JToken data)
        {
            RunLogPhase runLogPhase = JsonSerializationUtils.PerFieldFromJson<RunLogPhase>(data);
            // Entries that RunLogEntryBase.FromJson cannot rebuild (returning null) are skipped,
            // so a loaded phase may hold fewer entries than were written.
            JArray jArray = data[JSON_KEY_ENTRIES] as JArray;
            foreach (JToken token in jArray)
            {
                RunLogEntryBase runLogEntryBase = RunLogEntryBase.FromJson((JObject)token);
                if (runLogEntryBase != null)
                {
                    runLogPhase.m_Entries.Add(runLogEntryBase);
                }
            }
            return runLogPhase;
        }

        public override bool Equals(object obj)
        {
            bool result;
            if (!(obj is RunLogPhase))
            {
                result = false;
            }
            else
            {
                RunLogPhase runLogPhase = (RunLogPhase)obj;
                // Two phases are equal when mode and occurrence match, whatever entries they hold.
                result = (this.m_GameMode == runLogPhase.m_GameMode && this.m_Occurance == runLogPhase.m_Occurance);
            }
            return result;
        }

        public override int GetHashCode()
        {
            // Matches Equals by using only occurrence and mode; for example, occurrence 3 with a
            // mode value of 1 hashes to 3 ^ 1 = 2.
            return this.m_Occurance ^ (int)this.m_GameMode;
        }

        public void AddEntry(RunLogEntryBase logEntry)
        {
            this.m_Entries.Add(logEntry);
        }

        public IReadOnlyList<RunLogEntryBase> Entries
        {
            get
            {
                return this.m_Entries;
            }
        }

        public GameModeType GameMode
        {
            get
            {
                return this.m_GameMode;
            }
        }

        public int Occurance
        {
            get
            {
                return this.m_Occurance;
            }
        }
    }
}

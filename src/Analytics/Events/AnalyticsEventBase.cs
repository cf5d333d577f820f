/*
 * Holds the body-building logic shared by every analytics event: a name, a cacheable flag and a
 * body dictionary whose EventData entry is a second dictionary that receives all event values.
 * Subclasses add values through AddBodyData. The character and player senders then copy public
 * property values through reflection and append player, profile, run and boss fields before
 * sending. Every write uses Dictionary.Add, so each key can be written only once per event object.
 */
using Assets.Code.Analytics.PlayFab;
using Assets.Code.Boss;
using Assets.Code.Campaign;
using Assets.Code.Profile;
using Assets.Code.Run;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Assets.Code.Analytics.Events
{
    public abstract class AnalyticsEventBase
    {
        private const string EVENT_DATA_KEY = "EventData";
        private const string PLAYER_ID_KEY = "PlayerID";
        private const string RUN_START_TIMESTAMP_KEY = "RunStartTimestamp";
        private const string RUN_COUNTER_KEY = "RunCount";
        private const string RUN_GUID_KEY = "RunGuid";
        private const string PROFILE_ID_KEY = "ProfileID";
        private const string BOSS_NAME_KEY = "BossName";
        private const string UNKNOWN_BOSS_NAME_VALUE = "Unknown";

        protected string m_eventName;
        protected bool m_isCacheable;

        protected Dictionary<string, object> m_bodyDictionary = new Dictionary<string, object>();
        protected Dictionary<string, object> m_eventDataDictionary = new Dictionary<string, object>();

        public AnalyticsEventBase(string name)
        {
            m_eventName = name;
            // Stores a reference rather than a copy, so values added later through AddBodyData,
            // FillBodyData or AddCommonBodyData are all inside the body that is sent.
            m_bodyDictionary.Add(EVENT_DATA_KEY, m_eventDataDictionary);
        }

        public abstract void SendEventToServer(AnalyticsServerInterface_PlayFab playFabInterface);

        public bool GetIsCacheable()
        {
            return m_isCacheable;
        }

        public void AddBodyData(string entryName, System.Object jsonObject)
        {
            m_eventDataDictionary.Add(entryName, jsonObject);
        }

        protected void FillBodyData()
        {
            // GetProperties returns public properties, inherited ones included, so
            // AnalyticsTestEvent contributes TestBool and TestString. The const key names are
            // fields, not properties, and are never picked up here.
            PropertyInfo[] properties = GetType().GetProperties();
            foreach (PropertyInfo propInfo in properties)
            {
                m_eventDataDictionary.Add(propInfo.Name, propInfo.GetValue(this));
            }
        }

        protected void AddCommonBodyData(AnalyticsServerInterface_PlayFab playFabInterface)
        {
            AddBodyData(PLAYER_ID_KEY, playFabInterface.GetPlayerAccountId());

            AddBodyData(RUN_COUNTER_KEY, SaveUtils.GetRunCounter());
            AddBodyData(PROFILE_ID_KEY, SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfileGuid());
            AddBodyData(RUN_GUID_KEY, SaveUtils.GetRunGuid());

            DateTime timestamp;
            // With no run manager the timestamp falls back to the current UTC time, so this field
            // is always filled.
            if (SingletonMonoBehaviour<RunBhv>.Instance.RunManager != null)
            {
                timestamp = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetRunStartTimestamp();
            }
            else
            {
                timestamp = DateTime.UtcNow;
            }
            AddBodyData(RUN_START_TIMESTAMP_KEY, timestamp);

            string bossName;
            // The null-conditional operator and the type pattern together give Unknown when there
            // is no run manager and also when its boss is null or not a BossDefinition.
            if (SingletonMonoBehaviour<RunBhv>.Instance.RunManager?.Boss is BossDefinition boss)
            {
                bossName = boss.m_Id;
            }
            else
            {
                bossName = UNKNOWN_BOSS_NAME_VALUE;
            }
            AddBodyData(BOSS_NAME_KEY, bossName);
        }
    }
}

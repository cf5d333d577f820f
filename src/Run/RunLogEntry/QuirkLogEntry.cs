/*
 * Records that a hero gained a quirk, along with the quirk definition, its source type and source
 * id. Entries whose source is an inn start unrevealed, and only Reveal sets them revealed
 * afterwards. Populate passes the quirk and the entry itself to a QuirkLogEntryBhv on the given
 * game object. PopulateDataContext substitutes the hero's name into a generic localized string.
 */
using Assets.Code.Locale;
using Assets.Code.Quirk;
using Assets.Code.Source;
using Assets.Code.UI.RunLog;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Assets.Code.Data;
using Assets.Code.UI.Tooltips;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Assets.Code.Library;
using Assets.Code.Actor;

namespace Assets.Code.Run.RunLogEntry
{
    public class QuirkLogEntry : RunLogEntryBase
    {
        private QuirkDefinition m_QuirkDefinition;
        private SourceType m_SourceType;
        private string m_SourceId;
        private ActorLogData m_ActorLogData;
        private bool m_Revealed;

        public ActorLogData ActorLogData { get { return m_ActorLogData; } }
        public bool Revealed { get { return m_Revealed; } }

        public QuirkLogEntry()
            : base(RunLogEntryType.QUIRK)
        {
        }

        public QuirkLogEntry(ActorLogData actorLogData, QuirkDefinition quirkDefinition, SourceType sourceType, string sourceId)
            : this()
        {
            m_QuirkDefinition = quirkDefinition;
            m_SourceType = sourceType;
            m_SourceId = sourceId;
            m_ActorLogData = actorLogData;
            // Inn-sourced quirks start hidden, while every other source is revealed at once.
            m_Revealed = m_SourceType != SourceType.INN;
        }

        public SourceType SourceType { get { return m_SourceType; } }
        public string SourceId { get { return m_SourceId; } }

        public override JToken SaveToJson()
        {
            return JsonSerializationUtils.PerFieldToJson(this);
        }

        public override void LoadFromJson(JToken data)
        {
            JsonSerializationUtils.PerFieldApplyTo(this, data);
        }

        /// <summary>
        /// Only the quirk definition is checked; the actor data is not.
        /// </summary>
        public override bool ValidateJson()
        {
            bool valid = true;

            // Check if we don't have definition set
            if (m_QuirkDefinition == null)
            {
                Debug.LogError("QuirkLogEntry: Missing quirk");
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// The game object must carry a QuirkLogEntryBhv. Passing this entry lets the behaviour
        /// read ActorLogData and Revealed.
        /// </summary>
        public override void Populate(GameObject gameObject)
        {
            QuirkLogEntryBhv quirkLogEntryBhv = gameObject.GetComponent<QuirkLogEntryBhv>();
            quirkLogEntryBhv.Init(m_QuirkDefinition, this);
        }

        public override void PopulateDataContext(DataContextBhv dataContext)
        {
            string specificActorName = m_ActorLogData.ActorName;
            // When the live actor is found, its name replaces the logged one.
            ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_ActorLogData.ActorGuid);
            if (actor != null)
            {
                specificActorName = actor.ActorName;
            }

            // The localized template has its ${hero_name} placeholder replaced by the chosen name.
            string locKey = Singleton<Localization>.Instance.GetString("run_log_quirk_generic");
            dataContext.SetStringValue(DATA_KEY_BODY_TEXT, Singleton<Localization>.Instance.GetSubstitutedText(locKey, "${hero_name}", specificActorName));
        }

        public override void PopulateTooltipBhv(TooltipUiBhv tooltip)
        {
        }

        /// <summary>
        /// One-way switch: nothing shown sets the flag back to false.
        /// </summary>
        public void Reveal()
        {
            m_Revealed = true;
        }
    }
}

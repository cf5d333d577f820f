/*
 * Shared base for log entries about a relationship between two heroes. It stores both actors' log
 * data and the affinity relationship definition, while subclasses supply only the localized format
 * string. PopulateDataContext localizes the relationship id and wraps it in a color tag chosen by
 * its "positive" or "negative" tag. It then resolves the color placeholder through
 * GetSubstitutedText, prefers each hero's live name over the logged one, and formats all three
 * into the body text. Populate additionally hands both actors to a RelationshipLogEntryBhv.
 */
using Assets.Code.Actor;
using Assets.Code.Affinity;
using Assets.Code.Quirk;
using Assets.Code.UI.RunLog;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Assets.Code.Data;
using Assets.Code.UI.Tooltips;
using Newtonsoft.Json.Linq;
using UnityEngine;
using System.Linq;
using Assets.Code.Library;
using Assets.Code.Locale;

namespace Assets.Code.Run.RunLogEntry
{
    public abstract class RelationshipLogEntry : RunLogEntryBase
    {
        /// <summary>
        /// Each prefix holds a braced placeholder that the single-argument GetSubstitutedText call
        /// resolves. COLOR_SUFFIX closes the tag.
        /// </summary>
        public const string POSITIVE_RELATIONSHIP_PREFIX = "<color=#{positive_quirk}>";
        public const string NEGATIVE_RELATIONSHIP_PREFIX = "<color=#{negative_quirk}>";
        protected ActorLogData m_ActorLogDataA;
        protected ActorLogData m_ActorLogDataB;
        protected AffinityRelationshipDefinition m_AffinityRelationshipDefinition;

        /// <summary>
        /// Subclasses return a localized format using {0} for hero A, {1} for hero B and {2} for
        /// the relationship name.
        /// </summary>
        protected abstract string RelationshipLogFormatString { get; }

        /// <summary>
        /// Both subclasses chain to this constructor, so formed and ended entries share the
        /// RELATIONSHIP type.
        /// </summary>
        protected RelationshipLogEntry()
            : base(RunLogEntryType.RELATIONSHIP)
        {
        }

        protected RelationshipLogEntry(ActorLogData actorLogDataA, ActorLogData actorLogDataB, AffinityRelationshipDefinition affinityRelationshipDefinition)
            : this()
        {
            m_ActorLogDataA = actorLogDataA;
            m_ActorLogDataB = actorLogDataB;
            m_AffinityRelationshipDefinition = affinityRelationshipDefinition;
        }

        public override JToken SaveToJson()
        {
            return JsonSerializationUtils.PerFieldToJson(this);
        }

        public override void LoadFromJson(JToken data)
        {
            JsonSerializationUtils.PerFieldApplyTo(this, data);
        }

        public override bool ValidateJson()
        {
            bool valid = true;

            // Check if we don't have definition set
            if (m_AffinityRelationshipDefinition == null)
            {
                Debug.LogError("RelationshipLogEntry: Missing affinity relationship");
                valid = false;
            }

            return valid;
        }

        public override void PopulateDataContext(DataContextBhv dataContext)
        {
            // With no definition, nothing is written to the data context.
            if (m_AffinityRelationshipDefinition != null)
            {
                string relationshipName = Singleton<Localization>.Instance.GetString(m_AffinityRelationshipDefinition.m_Id);
                // "positive" is tested first, so a definition tagged both ways gets the positive
                // color. A definition with neither tag stays uncolored.
                if (m_AffinityRelationshipDefinition.m_Tags.Contains("positive"))
                {
                    relationshipName = POSITIVE_RELATIONSHIP_PREFIX + relationshipName + COLOR_SUFFIX;
                }
                else if (m_AffinityRelationshipDefinition.m_Tags.Contains("negative"))
                {
                    relationshipName = NEGATIVE_RELATIONSHIP_PREFIX + relationshipName + COLOR_SUFFIX;
                }
                // Runs after wrapping so the placeholder inside the prefix gets replaced.
                relationshipName = Singleton<Localization>.Instance.GetSubstitutedText(relationshipName);

                string actorNameA = m_ActorLogDataA.ActorName;
                // The live actor's name is used only when the actor exists and its name is
                // non-empty; otherwise the logged name stays.
                ActorInstance actorInstanceA = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_ActorLogDataA.ActorGuid);
                if (actorInstanceA != null && !string.IsNullOrEmpty(actorInstanceA.ActorName))
                {
                    actorNameA = actorInstanceA.ActorName;
                }

                string actorNameB = m_ActorLogDataB.ActorName;
                ActorInstance actorInstanceB = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_ActorLogDataB.ActorGuid);
                if (actorInstanceB != null && !string.IsNullOrEmpty(actorInstanceB.ActorName))
                {
                    actorNameB = actorInstanceB.ActorName;
                }

                // Argument order must match the subclass format string: A, then B, then the
                // relationship.
                string body_text = string.Format(RelationshipLogFormatString, actorNameA, actorNameB, relationshipName);
                dataContext.SetStringValue(DATA_KEY_BODY_TEXT, body_text);
            }
        }

        public override void Populate(GameObject gameObject)
        {
            // RunLogEntryBase.Populate is empty. The object must also carry a
            // RelationshipLogEntryBhv for the next step.
            base.Populate(gameObject);
            RelationshipLogEntryBhv relationshipLogEntryBhv = gameObject.GetComponent<RelationshipLogEntryBhv>();
            relationshipLogEntryBhv.Init(m_ActorLogDataA, m_ActorLogDataB);
        }

        public override void PopulateTooltipBhv(TooltipUiBhv tooltip)
        {
        }
    }
}

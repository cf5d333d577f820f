/*
 * Relationship log variant whose localized format announces a relationship ending. Everything else
 * is inherited from RelationshipLogEntry.
 */
using Assets.Code.Locale;
using Assets.Code.Utils;

namespace Assets.Code.Run.RunLogEntry
{
    public class RelationshipCanceledLogEntry : RelationshipLogEntry
    {
        /// <summary>
        /// Parameterless constructor used when loading from JSON.
        /// </summary>
        public RelationshipCanceledLogEntry()
        {
        }

        public RelationshipCanceledLogEntry(ActorLogData actorLogDataA, ActorLogData actorLogDataB,
            Affinity.AffinityRelationshipDefinition affinityRelationshipDefinition)
        : base(actorLogDataA, actorLogDataB, affinityRelationshipDefinition)
        {
        }

        /// <summary>
        /// The format receives the same three arguments as the formed variant: A's name, B's name,
        /// then the relationship name.
        /// </summary>
        protected override string RelationshipLogFormatString
        {
            get { return Singleton<Localization>.Instance.GetString("inn_travelogue_relationship_ended_label"); }
        }
    }
}

/*
 * Relationship log variant whose localized format announces a relationship being formed. Storage,
 * validation and text assembly all come from RelationshipLogEntry.
 */
using Assets.Code.Locale;
using Assets.Code.Utils;

namespace Assets.Code.Run.RunLogEntry
{
    public class RelationshipAppliedLogEntry : RelationshipLogEntry
    {
        /// <summary>
        /// Parameterless constructor used when loading from JSON.
        /// </summary>
        public RelationshipAppliedLogEntry()
        {
        }

        public RelationshipAppliedLogEntry(ActorLogData actorLogDataA, ActorLogData actorLogDataB,
            Affinity.AffinityRelationshipDefinition affinityRelationshipDefinition)
        : base(actorLogDataA, actorLogDataB, affinityRelationshipDefinition)
        {
        }

        /// <summary>
        /// The format receives hero A's name as {0}, hero B's name as {1} and the colored
        /// relationship name as {2}.
        /// </summary>
        protected override string RelationshipLogFormatString
        {
            get { return Singleton<Localization>.Instance.GetString("inn_travelogue_relationship_formed_label"); }
        }
    }
}

namespace Assets.Code.Achievements
{
    /// <summary>
    /// Each event kind is keyed by its lower-case name, so "ACTOR_DEATH" is stored as
    /// "actor_death"; a new entry must follow the same ToLowerInvariant pattern or it will not
    /// match the other lower-case keys.
    /// </summary>
    public class AchievementType : CustomEnum<AchievementType>
    {
        // Called after a Actor is killed/dies
        [Utils.Attributes.StaticInitializer] public static readonly AchievementType ACTOR_DEATH = new("ACTOR_DEATH".ToLowerInvariant());

        // Called after an Actor is killed/dies and inventory is full
        public static readonly AchievementType ACTOR_DEATH_INVENTORY_FULL = new("ACTOR_DEATH_INVENTORY_FULL".ToLowerInvariant());

        // Called at end of run, summarizes all Actors which died during run
        public static readonly AchievementType ACTOR_DEATH_RUN_SUM = new("ACTOR_DEATH_RUN_SUM".ToLowerInvariant());

        // Called at end of run, summarizes all Actors which died to a specific source type
        public static readonly AchievementType ACTOR_DEATH_WITH_SOURCE = new("ACTOR_DEATH_WITH_SOURCE".ToLowerInvariant());

        // Called after an Actor has their stress maxed (becomes overstressed)
        public static readonly AchievementType AFFINITY_OVERSTRESS = new("AFFINITY_OVERSTRESS".ToLowerInvariant());

        /// <summary>
        /// Tracks total progress at the altar of hope; like the others, its key is the lower-cased
        /// field name.
        /// </summary>
        public static readonly AchievementType ALTAR_OF_HOPE_TOTAL_PROGRESS =
            new("ALTAR_OF_HOPE_TOTAL_PROGRESS".ToLowerInvariant());

        // Called after biome is complete
        public static readonly AchievementType BIOME_COMPLETE = new("BIOME_COMPLETE".ToLowerInvariant());

        // Called after each time skill is applied to target
        public static readonly AchievementType COMBAT_SKILL_HITS = new("COMBAT_SKILL_HITS".ToLowerInvariant());

        // Called after portraits have counted up to combat reward amounts.
        public static readonly AchievementType COMBAT_VICTORY = new("COMBAT_VICTORY".ToLowerInvariant());

        // Called after portraits have counted up.
        public static readonly AchievementType CONFESSION_VICTORY = new("CONFESSION_VICTORY".ToLowerInvariant());

        // Called after portraits have counted up.
        public static readonly AchievementType CONFESSION_VICTORY_CONSECUTIVE =
            new("CONFESSION_VICTORY_CONSECUTIVE".ToLowerInvariant());

        // Called after monster or player skill cures Actor of a disease
        public static readonly AchievementType DISEASE_CURE = new("DISEASE_CURE".ToLowerInvariant());

        // Called after party run has ended
        public static readonly AchievementType DRIVING_DISTANCE = new("DRIVING_DISTANCE".ToLowerInvariant());

        // Called after game mode transitions from one mode to another
        public static readonly AchievementType GAME_MODE_TRANSITION = new("GAME_MODE_TRANSITION".ToLowerInvariant());

        // Called after a Mercenary hires this run
        public static readonly AchievementType HIRE_MERCENARY = new("HIRE_MERCENARY".ToLowerInvariant());

        // Called after Hospital Visit is complete
        public static readonly AchievementType HOSPITAL_FULL_SERVICE = new("HOSPITAL_FULL_SERVICE".ToLowerInvariant());

        /// <summary>
        /// Counted against the inns that do not opt out of the visit-all check, see
        /// GetTotalValidInnCount and GetValidVisitedInnCount.
        /// </summary>
        public static readonly AchievementType INN_VISIT_ALL = new("INN_VISIT_ALL".ToLowerInvariant());

        // Called after party inventory is full
        public static readonly AchievementType INVENTORY_FULL = new("INVENTORY_FULL".ToLowerInvariant());

        // Called when an item is added to the inventory
        public static readonly AchievementType INVENTORY_ITEM_ADD = new("INVENTORY_ITEM_ADD".ToLowerInvariant());

        // Called when an item is purchased
        public static readonly AchievementType INVENTORY_ITEM_PURCHASE =
            new("INVENTORY_ITEM_PURCHASE".ToLowerInvariant());

        // Called after a party has finished their run and time to display their current relationship overstresses
        public static readonly AchievementType PARTY_RELATIONSHIPS = new("PARTY_RELATIONSHIPS".ToLowerInvariant());

        // Called after each relationship connection pair is shown
        public static readonly AchievementType PARTY_RELATIONSHIP_PAIR =
            new("PARTY_RELATIONSHIP_PAIR".ToLowerInvariant());

        // Called after party is modified. When the reason is a wipe.
        public static readonly AchievementType PARTY_WIPE = new("PARTY_WIPE".ToLowerInvariant());

        // Called after a player finishes a run and it's time for unlocks
        public static readonly AchievementType PROFILE_UNLOCK = new("PROFILE_UNLOCK".ToLowerInvariant());

        // Called after a player finishes a run and it's time for unlocks of a grouped unlock
        public static readonly AchievementType PROFILE_UNLOCK_GROUP = new("PROFILE_UNLOCK_GROUP".ToLowerInvariant());

        // Called after Actor or Party completes a quest
        public static readonly AchievementType QUEST_COMPLETE = new("QUEST_COMPLETE".ToLowerInvariant());

        // Called when a quirk is locked in a dungeon
        public static readonly AchievementType QUIRK_LOCK = new("QUIRK_LOCK".ToLowerInvariant());

        // Called when a quirk is removed in hospital visit
        public static readonly AchievementType QUIRK_REMOVE = new("QUIRK_REMOVE".ToLowerInvariant());

        /// <summary>
        /// Key "release_anniversary", lower-cased like every other entry.
        /// </summary>
        public static readonly AchievementType RELEASE_ANNIVERSARY = new("RELEASE_ANNIVERSARY".ToLowerInvariant());

        /// <summary>
        /// Key "replacement_hero_add", lower-cased like every other entry.
        /// </summary>
        public static readonly AchievementType REPLACEMENT_HERO_ADD =
            new("REPLACEMENT_HERO_ADD".ToLowerInvariant());

        // Called after roster is confirmed
        public static readonly AchievementType ROSTER_CONFIRM = new("ROSTER_CONFIRM".ToLowerInvariant());

        // Called after the player or monster statistics are updated to end the run
        public static readonly AchievementType RUN_END = new("RUN_END".ToLowerInvariant());

        /// <summary>
        /// Key "skill_health_damage", lower-cased like every other entry.
        /// </summary>
        public static readonly AchievementType SKILL_HEALTH_DAMAGE = new("SKILL_HEALTH_DAMAGE".ToLowerInvariant());

        /// <summary>
        /// Key "skill_mastery", lower-cased like every other entry.
        /// </summary>
        public static readonly AchievementType SKILL_MASTERY = new("SKILL_MASTERY".ToLowerInvariant());

        /// <summary>
        /// Private, so the static fields above are the only instances that can exist.
        /// </summary>
        private AchievementType(string name) : base(name)
        {
        }
    }
}

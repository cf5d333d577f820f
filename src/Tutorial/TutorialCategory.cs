/*
 * Categories that group tutorials, with trailing notes on related screens.
 */
namespace Assets.Code.Tutorial
{
    public enum TutorialCategory
    {
        /// <summary>
        /// Members take implicit values from 0 in declaration order, so inserting or reordering one
        /// shifts the numbers of all later members and breaks any value stored as a number.
        /// </summary>
        Stagecoach,

        Party,
        Heroes, // Character Sheet

        DrivingAndMap,

        Routes,

        Inventory,

        Items, // Inventory

        Encounters, // Random Events + Battle Intro
        Locations,

        RoadFights, // Road Combat / Combat Controls
        Affinity, 
        Relationships, 
        Stress, 
        Combat, 
        TheFlame,
        Doom, 
        Inn, 
        RunEndAndScoring,
        HeroDeath,
        Trophies, 
        Bosses, 
        Ordainment,

        Altar,
        RadiantFlame, 
        InfernalFlames,
    }
}

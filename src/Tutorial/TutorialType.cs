/*
 * Defines the fixed set of tutorial entries as a custom enum, where each entry carries a category,
 * a numeric event id, a presentation style and an optional parent. Entries with no parent act as
 * the major tutorial of their group, and the rest point back to one. GetMinorTypes scans every
 * instance and keeps the non-major entries of a requested category. The entries are static
 * readonly fields that reference each other, so their textual order matters: a parent has to be
 * declared above any child that names it. Presentation style None is also what CanBeTriggered
 * tests to report an entry as not triggerable.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Tutorial
{
    /// <summary>
    /// Extends CustomEnum with the tutorial-specific fields. The instance enumeration that
    /// GetMinorTypes uses, GetInstanceCount and Cast, is inherited from the base type.
    /// </summary>
    public class TutorialType : CustomEnum<TutorialType>
    {
        /// <summary>
        /// Used by GetMinorTypes to group entries. It is taken as given and is not checked against
        /// the parent's category.
        /// </summary>
        public readonly TutorialCategory m_category;
        /// <summary>
        /// A numeric id kept alongside the string name. In the table below, ids mostly step up from
        /// a round number per group, for example HEROES_INTRO at 300 and its children at 301 to
        /// 307. Nothing in this class checks that ids are unique, so a new entry needs a number
        /// that is not already used.
        /// </summary>
        public readonly int m_eventId;
        /// <summary>
        /// Decides how the entry is shown. The value None also serves as the not-triggerable flag,
        /// because CanBeTriggered compares against it.
        /// </summary>
        public readonly TutorialPresentationType m_presentationType;
        /// <summary>
        /// Null for major entries, otherwise the major entry this one sits under. IsMajor is
        /// derived from this field alone.
        /// </summary>
        public readonly TutorialType m_parent;

        /// <summary>
        /// The name is the only value handed to the base type. The entries below pass the field
        /// name lowered with the invariant culture, so STAGECOACH_INTRO gets stagecoach_intro
        /// regardless of the machine's locale.
        /// </summary>
        public TutorialType(string name, TutorialCategory category, int eventId, TutorialPresentationType presentationType, TutorialType parent)
            : base(name)
        {
            m_category = category;
            m_eventId = eventId;
            m_presentationType = presentationType;
            m_parent = parent;
        }
        
        /// <summary>
        /// Major means the top of a group: PARTY_INTRO has no parent and is major, while HERO_PATHS
        /// points to it and is not. A child that named a parent declared further down would read
        /// null during static initialization and would count as major.
        /// </summary>
        public bool IsMajor { get => m_parent == null; }
        /// <summary>
        /// Depends only on presentation, not on parentage. STAGECOACH_STATUS_SCREEN uses None and
        /// cannot be triggered, while its sibling DRIVING_HEALING uses Toast and can. Major entries
        /// follow the same rule.
        /// </summary>
        public bool CanBeTriggered { get => m_presentationType != TutorialPresentationType.None; }
        
        /// <summary>
        /// Returns the minor entries of one category as a new array on every call, in the order
        /// Cast yields them. When the category has no minor entries, the result is an empty array
        /// rather than null.
        /// </summary>
        public static TutorialType[] GetMinorTypes(TutorialCategory category)
        {
            var list = new List<TutorialType>();
            // GetInstanceCount is evaluated again on each pass of the loop, and the scan is linear
            // in the total number of entries of all categories.
            for(int i = 0; i < GetInstanceCount(); ++i)
            {
                var type = Cast(i);
                // Filtering uses the entry's own category, not its parent's, so an entry is
                // grouped under whichever category it declares. For TutorialCategory.Party this
                // keeps PARTY_CREATION_BASICS, HERO_PATHS and ROSTER_ARRANGEMENT, and skips
                // PARTY_INTRO because it is major.
                if(type.m_category == category && !type.IsMajor)
                    list.Add(type);
            }
            
            // The list is copied into an array, so changing the returned array does not touch the
            // instances or any later result.
            return list.ToArray();
        }
        
        #region Custom Enum Stuff
        
        /// <summary>
        /// The attribute is placed on the first field only. C# runs static field initializers in
        /// textual order, and every parent named in the table below is declared above its children,
        /// so each parent is already constructed when its children are created.
        /// </summary>
        [StaticInitializer]
        public static readonly TutorialType STAGECOACH_INTRO                    = new ("STAGECOACH_INTRO".ToLowerInvariant(),                   TutorialCategory.Stagecoach,        100,    TutorialPresentationType.Toast,       null);

        /// <summary>
        /// This child uses None, so CanBeTriggered is false for it. GetMinorTypes still lists it
        /// for Stagecoach, next to DRIVING_HEALING. Id 101 is not used in this group.
        /// </summary>
        public static readonly TutorialType STAGECOACH_STATUS_SCREEN            = new ("STAGECOACH_STATUS_SCREEN".ToLowerInvariant(),           TutorialCategory.Stagecoach,        102,    TutorialPresentationType.None,        STAGECOACH_INTRO);
        
        /// <summary>
        /// Unlike its sibling above, this Stagecoach child uses Toast and passes CanBeTriggered
        /// even though it is minor.
        /// </summary>
        public static readonly TutorialType DRIVING_HEALING                     = new ("DRIVING_HEALING".ToLowerInvariant(),                    TutorialCategory.Stagecoach,        103,      TutorialPresentationType.Toast,       STAGECOACH_INTRO);
        
        /// <summary>
        /// The major Party entry is shown as a pop-up, and the three entries below name it as their
        /// parent.
        /// </summary>
        public static readonly TutorialType PARTY_INTRO                         = new ("PARTY_INTRO".ToLowerInvariant(),                        TutorialCategory.Party,             200,    TutorialPresentationType.PopUp,       null);
        public static readonly TutorialType PARTY_CREATION_BASICS               = new ("PARTY_CREATION_BASICS".ToLowerInvariant(),              TutorialCategory.Party,             201,     TutorialPresentationType.None,        PARTY_INTRO);
        /// <summary>
        /// Ids need not follow declaration order: HERO_PATHS uses 203 and is declared before
        /// ROSTER_ARRANGEMENT with 202. Sorting by m_eventId and walking declaration order would
        /// therefore list these two differently.
        /// </summary>
        public static readonly TutorialType HERO_PATHS                          = new ("HERO_PATHS".ToLowerInvariant(),                         TutorialCategory.Party,             203,    TutorialPresentationType.PopUp,        PARTY_INTRO);
        public static readonly TutorialType ROSTER_ARRANGEMENT                  = new ("ROSTER_ARRANGEMENT".ToLowerInvariant(),                 TutorialCategory.Party,             202,    TutorialPresentationType.Toast,        PARTY_INTRO);
        /// <summary>
        /// Heroes group: the major is a Toast, and all seven children from 301 to 307 use None.
        /// Only HEROES_INTRO itself passes CanBeTriggered in this group.
        /// </summary>
        public static readonly TutorialType HEROES_INTRO                        = new ("HEROES_INTRO".ToLowerInvariant(),                       TutorialCategory.Heroes,            300,    TutorialPresentationType.Toast,       null);
        public static readonly TutorialType CHAR_SHEET_INTRO                    = new ("CHAR_SHEET_INTRO".ToLowerInvariant(),                   TutorialCategory.Heroes,            301,    TutorialPresentationType.None,        HEROES_INTRO);
        public static readonly TutorialType CHAR_SHEET_BASICS                   = new ("CHAR_SHEET_BASICS".ToLowerInvariant(),                  TutorialCategory.Heroes,            302,    TutorialPresentationType.None,        HEROES_INTRO);
        public static readonly TutorialType RELATIONSHIPS_TAB                   = new ("RELATIONSHIPS_TAB".ToLowerInvariant(),                  TutorialCategory.Heroes,            303,    TutorialPresentationType.None,        HEROES_INTRO);
        public static readonly TutorialType QUIRKS_INTRO                        = new ("QUIRKS_INTRO".ToLowerInvariant(),                       TutorialCategory.Heroes,            304,    TutorialPresentationType.None,        HEROES_INTRO);
        public static readonly TutorialType SKILLS_TAB                          = new ("SKILLS_TAB".ToLowerInvariant(),                         TutorialCategory.Heroes,            305,    TutorialPresentationType.None,        HEROES_INTRO);
        public static readonly TutorialType EQUIPPING_SKILLS                    = new ("EQUIPPING_SKILLS".ToLowerInvariant(),                   TutorialCategory.Heroes,            306,    TutorialPresentationType.None,        HEROES_INTRO);
        public static readonly TutorialType CONDITIONS_TAB                      = new ("CONDITIONS_TAB".ToLowerInvariant(),                     TutorialCategory.Heroes,            307,    TutorialPresentationType.None,        HEROES_INTRO);

        /// <summary>
        /// Driving and map group under a pop-up major. Id 402 is skipped between MINIMAP and
        /// SCOUTING, and DRIVING_INFO_VIEW is the only child here that uses Toast and can be
        /// triggered.
        /// </summary>
        public static readonly TutorialType HOW_TO_OPEN_MINIMAP                 = new ("HOW_TO_OPEN_MINIMAP".ToLowerInvariant(),                TutorialCategory.DrivingAndMap,     400,    TutorialPresentationType.PopUp,       null);
        public static readonly TutorialType MINIMAP                             = new ("MINIMAP".ToLowerInvariant(),                            TutorialCategory.DrivingAndMap,     401,    TutorialPresentationType.None,        HOW_TO_OPEN_MINIMAP);
        public static readonly TutorialType SCOUTING                            = new ("SCOUTING".ToLowerInvariant(),                           TutorialCategory.DrivingAndMap,     403,    TutorialPresentationType.None,        HOW_TO_OPEN_MINIMAP);
        public static readonly TutorialType ROAD_OBJECTS_AND_LOOT               = new ("ROAD_OBJECTS_AND_LOOT".ToLowerInvariant(),               TutorialCategory.DrivingAndMap,     404,    TutorialPresentationType.None,        HOW_TO_OPEN_MINIMAP);
        
        public static readonly TutorialType DRIVING_INFO_VIEW                   = new ("DRIVING_INFO_VIEW".ToLowerInvariant(),                  TutorialCategory.DrivingAndMap,     405,    TutorialPresentationType.Toast,       HOW_TO_OPEN_MINIMAP);
        
        /// <summary>
        /// Routes group under a pop-up major: ROUTE_TYPES is the one None child, and the children
        /// from ROUTE_HAZARDS to URGENT_REPAIRS, 502 to 505, use Toast.
        /// </summary>
        public static readonly TutorialType ROUTE_CHOICE                        = new ("ROUTE_CHOICE".ToLowerInvariant(),                       TutorialCategory.Routes,            500,    TutorialPresentationType.PopUp,       null);
        public static readonly TutorialType ROUTE_TYPES                         = new ("ROUTE_TYPES".ToLowerInvariant(),                        TutorialCategory.Routes,            501,     TutorialPresentationType.None,        ROUTE_CHOICE);
        
        public static readonly TutorialType ROUTE_HAZARDS                       = new ("ROUTE_HAZARDS".ToLowerInvariant(),                      TutorialCategory.Routes,            502,    TutorialPresentationType.Toast,       ROUTE_CHOICE);
        
        public static readonly TutorialType ROUTE_ROUGH                         = new ("ROUTE_ROUGH".ToLowerInvariant(),                        TutorialCategory.Routes,            503,    TutorialPresentationType.Toast,       ROUTE_CHOICE);
        
        public static readonly TutorialType ROUTE_DOOM                          = new ("ROUTE_DOOM".ToLowerInvariant(),                         TutorialCategory.Routes,            504,    TutorialPresentationType.Toast,       ROUTE_CHOICE);
        public static readonly TutorialType URGENT_REPAIRS                      = new ("URGENT_REPAIRS".ToLowerInvariant(),                     TutorialCategory.Routes,            505,    TutorialPresentationType.Toast,       ROUTE_CHOICE);
        /// <summary>
        /// Inventory group: INVENTORY_STACKING uses None and cannot be triggered, while
        /// INVENTORY_FULL uses Toast and can.
        /// </summary>
        public static readonly TutorialType INVENTORY_INTRO                     = new ("INVENTORY_INTRO".ToLowerInvariant(),                    TutorialCategory.Inventory,         600,    TutorialPresentationType.Toast,       null);
        public static readonly TutorialType INVENTORY_STACKING                  = new ("INVENTORY_STACKING".ToLowerInvariant(),                 TutorialCategory.Inventory,         601,    TutorialPresentationType.None,        INVENTORY_INTRO);
        public static readonly TutorialType INVENTORY_FULL                      = new ("INVENTORY_FULL".ToLowerInvariant(),                     TutorialCategory.Inventory,         602,    TutorialPresentationType.Toast,       INVENTORY_INTRO);
        /// <summary>
        /// Items group: every child from TRINKETS_P1 to STAGECOACH_ITEMS, ids 701 to 707, uses
        /// Toast, so each of them passes CanBeTriggered like the major.
        /// </summary>
        public static readonly TutorialType ITEMS_INTRO                         = new ("ITEMS_INTRO".ToLowerInvariant(),                        TutorialCategory.Items,             700,    TutorialPresentationType.Toast,       null);

        public static readonly TutorialType TRINKETS_P1                         = new ("TRINKETS_P1".ToLowerInvariant(),                        TutorialCategory.Items,             701,    TutorialPresentationType.Toast,       ITEMS_INTRO);
        
        public static readonly TutorialType TRINKETS_P2                         = new ("TRINKETS_P2".ToLowerInvariant(),                        TutorialCategory.Items,             702,    TutorialPresentationType.Toast,       ITEMS_INTRO);
        public static readonly TutorialType COMBAT_ITEMS                        = new ("COMBAT_ITEMS".ToLowerInvariant(),                       TutorialCategory.Items,             703,    TutorialPresentationType.Toast,       ITEMS_INTRO);
        public static readonly TutorialType MASTERY_POINTS                      = new ("MASTERY_POINTS".ToLowerInvariant(),                     TutorialCategory.Items,             704,    TutorialPresentationType.Toast,       ITEMS_INTRO);
        public static readonly TutorialType RELICS                              = new ("RELICS".ToLowerInvariant(),                             TutorialCategory.Items,             705,    TutorialPresentationType.Toast,       ITEMS_INTRO);
        
        public static readonly TutorialType BAUBLES                             = new ("BAUBLES".ToLowerInvariant(),                            TutorialCategory.Items,             706,    TutorialPresentationType.Toast,       ITEMS_INTRO);
        
        public static readonly TutorialType STAGECOACH_ITEMS                    = new ("STAGECOACH_ITEMS".ToLowerInvariant(),                   TutorialCategory.Items,             707,    TutorialPresentationType.Toast,       ITEMS_INTRO);

        /// <summary>
        /// Encounters group under a pop-up major. STORY_AFFINITY_TICKS and ASSIST_ENCOUNTER use
        /// None, and the other children use Toast.
        /// </summary>
        public static readonly TutorialType ENCOUNTER_BASICS                    = new ("ENCOUNTER_BASICS".ToLowerInvariant(),                   TutorialCategory.Encounters,        800,    TutorialPresentationType.PopUp,       null);
        public static readonly TutorialType STORY_AFFINITY_TICKS                = new ("STORY_AFFINITY_TICKS".ToLowerInvariant(),               TutorialCategory.Encounters,        801,    TutorialPresentationType.None,        ENCOUNTER_BASICS);
        
        public static readonly TutorialType RESIST_ENCOUNTER                    = new ("RESIST_ENCOUNTER".ToLowerInvariant(),                   TutorialCategory.Encounters,        802,    TutorialPresentationType.Toast,       ENCOUNTER_BASICS);
        
        public static readonly TutorialType ASSIST_ENCOUNTER                    = new ("ASSIST_ENCOUNTER".ToLowerInvariant(),                   TutorialCategory.Encounters,        803,    TutorialPresentationType.None,        ENCOUNTER_BASICS);
        
        public static readonly TutorialType CURIOS_ENCOUNTER                    = new ("CURIOS_ENCOUNTER".ToLowerInvariant(),                   TutorialCategory.Locations,         804,    TutorialPresentationType.Toast,       ENCOUNTER_BASICS);
        
        public static readonly TutorialType CULTIST_ENCOUNTER                   = new ("CULTIST_ENCOUNTER".ToLowerInvariant(),                  TutorialCategory.Encounters,        805,    TutorialPresentationType.Toast,       ENCOUNTER_BASICS);
        public static readonly TutorialType CREATURE_DEN_ENCOUNTER              = new ("CREATURE_DEN_ENCOUNTER".ToLowerInvariant(),             TutorialCategory.Encounters,        806,    TutorialPresentationType.Toast,       ENCOUNTER_BASICS);
        /// <summary>
        /// Locations group: the children from HERO_STORIES to OASIS_LOCATION, 901 to 906, name
        /// LOCATIONS_INTRO as parent and use Toast.
        /// </summary>
        public static readonly TutorialType LOCATIONS_INTRO                     = new ("LOCATIONS_INTRO".ToLowerInvariant(),                    TutorialCategory.Locations,         900,    TutorialPresentationType.Toast,       null);
        public static readonly TutorialType HERO_STORIES                        = new ("HERO_STORIES".ToLowerInvariant(),                       TutorialCategory.Locations,         901,    TutorialPresentationType.Toast,       LOCATIONS_INTRO);
        public static readonly TutorialType FIELD_HOSPITAL_LOCATION             = new ("FIELD_HOSPITAL_LOCATION".ToLowerInvariant(),            TutorialCategory.Locations,         902,    TutorialPresentationType.Toast,       LOCATIONS_INTRO);
        public static readonly TutorialType HOARDER_LOCATION                    = new ("HOARDER_LOCATION".ToLowerInvariant(),                   TutorialCategory.Locations,         903,    TutorialPresentationType.Toast,       LOCATIONS_INTRO);
        public static readonly TutorialType WATCHTOWER_LOCATION                 = new ("WATCHTOWER_LOCATION".ToLowerInvariant(),                TutorialCategory.Locations,         904,    TutorialPresentationType.Toast,       LOCATIONS_INTRO);
        public static readonly TutorialType DUNGEON_LOCATION                    = new ("DUNGEON_LOCATION".ToLowerInvariant(),                   TutorialCategory.Locations,         905,    TutorialPresentationType.Toast,       LOCATIONS_INTRO);
        public static readonly TutorialType OASIS_LOCATION                      = new ("OASIS_LOCATION".ToLowerInvariant(),                     TutorialCategory.Locations,         906,    TutorialPresentationType.Toast,       LOCATIONS_INTRO);
        
        /// <summary>
        /// Affinity group starts at 1100, and no entry in this table uses an id from 1000 to 1099.
        /// Both children use None, so only AFFINITY_INTRO can be triggered here.
        /// </summary>
        public static readonly TutorialType AFFINITY_INTRO                      = new ("AFFINITY_INTRO".ToLowerInvariant(),                     TutorialCategory.Affinity,          1100,   TutorialPresentationType.Toast,       null);
        public static readonly TutorialType AFFINITY                            = new ("AFFINITY".ToLowerInvariant(),                           TutorialCategory.Affinity,          1101,    TutorialPresentationType.None,        AFFINITY_INTRO);
        public static readonly TutorialType AFFINITY_CHANGES                    = new ("AFFINITY_CHANGES".ToLowerInvariant(),                   TutorialCategory.Affinity,          1102,    TutorialPresentationType.None,        AFFINITY_INTRO);
        
        /// <summary>
        /// Relationships group at 1150 sits between Affinity and Stress in the id range. Its three
        /// children use None, which leaves RELATIONSHIP_FORMATION as the only triggerable entry of
        /// the group.
        /// </summary>
        public static readonly TutorialType RELATIONSHIP_FORMATION              = new ("RELATIONSHIP_FORMATION".ToLowerInvariant(),             TutorialCategory.Relationships,    1150,    TutorialPresentationType.Toast,       null);
        public static readonly TutorialType RELATIONSHIPS_BASICS                = new ("RELATIONSHIPS_BASICS".ToLowerInvariant(),               TutorialCategory.Relationships,    1151,    TutorialPresentationType.None,         RELATIONSHIP_FORMATION);
        public static readonly TutorialType BLESSED_SKILLS                      = new ("BLESSED_SKILLS".ToLowerInvariant(),                     TutorialCategory.Relationships,    1152,    TutorialPresentationType.None,         RELATIONSHIP_FORMATION);
        public static readonly TutorialType CURSED_SKILLS                       = new ("CURSED_SKILLS".ToLowerInvariant(),                      TutorialCategory.Relationships,    1153,    TutorialPresentationType.None,         RELATIONSHIP_FORMATION);

        /// <summary>
        /// Stress group: a Toast major with two children that both use None.
        /// </summary>
        public static readonly TutorialType STRESS_INTRO                        = new ("STRESS_INTRO".ToLowerInvariant(),                       TutorialCategory.Stress,           1200,    TutorialPresentationType.Toast,       null);
        
        public static readonly TutorialType GROUCHY_STRESS                      = new ("GROUCHY_STRESS".ToLowerInvariant(),                     TutorialCategory.Stress,           1201,    TutorialPresentationType.None,        STRESS_INTRO);
        
        public static readonly TutorialType MELTDOWN                            = new ("MELTDOWN".ToLowerInvariant(),                           TutorialCategory.Stress,           1202,    TutorialPresentationType.None,        STRESS_INTRO);

        /// <summary>
        /// Combat is the largest group. Children 1301 to 1305 use None, TOKEN_VIEW is a pop-up, and
        /// the remaining children use Toast.
        /// </summary>
        public static readonly TutorialType COMBAT_INTRO                        = new ("COMBAT_INTRO".ToLowerInvariant(),                       TutorialCategory.Combat,           1300,    TutorialPresentationType.Toast,       null);
        public static readonly TutorialType TURN_ORDER                          = new ("TURN_ORDER".ToLowerInvariant(),                         TutorialCategory.Combat,           1301,     TutorialPresentationType.None,        COMBAT_INTRO);
        public static readonly TutorialType ACTIONS                             = new ("ACTIONS".ToLowerInvariant(),                            TutorialCategory.Combat,           1302,     TutorialPresentationType.None,        COMBAT_INTRO);
        public static readonly TutorialType SKILLS                              = new ("SKILLS".ToLowerInvariant(),                             TutorialCategory.Combat,           1303,     TutorialPresentationType.None,        COMBAT_INTRO);
        public static readonly TutorialType SKILLS_P2                           = new ("SKILLS_P2".ToLowerInvariant(),                          TutorialCategory.Combat,           1304,     TutorialPresentationType.None,        COMBAT_INTRO);
        public static readonly TutorialType TOKEN_GLOSSARY                      = new ("TOKEN_GLOSSARY".ToLowerInvariant(),                     TutorialCategory.Combat,           1305,     TutorialPresentationType.None,        COMBAT_INTRO);
        public static readonly TutorialType TOKEN_VIEW                          = new ("TOKEN_VIEW".ToLowerInvariant(),                         TutorialCategory.Combat,           1306,    TutorialPresentationType.PopUp,       COMBAT_INTRO);

        /// <summary>
        /// CRITS takes 1320 and BATTLE_ADVANTAGES 1321, while the entries declared between them use
        /// 1307 to 1311. Ids 1312 to 1319 are unused in this group, and id order differs from
        /// declaration order.
        /// </summary>
        public static readonly TutorialType CRITS                               = new ("CRITS".ToLowerInvariant(),                              TutorialCategory.Combat,           1320,    TutorialPresentationType.Toast,       COMBAT_INTRO);
        
        public static readonly TutorialType DOTS                                = new ("DOTS".ToLowerInvariant(),                               TutorialCategory.Combat,           1307,    TutorialPresentationType.Toast,       COMBAT_INTRO);
        public static readonly TutorialType DEATHS_DOOR                         = new ("DEATHS_DOOR".ToLowerInvariant(),                        TutorialCategory.Combat,           1308,    TutorialPresentationType.Toast,       COMBAT_INTRO);
        public static readonly TutorialType PASSING_HEAL                        = new ("PASSING_HEAL".ToLowerInvariant(),                       TutorialCategory.Combat,           1309,    TutorialPresentationType.Toast,       COMBAT_INTRO);    
        
        public static readonly TutorialType MONSTER_DEATHS_DOOR                 = new ("MONSTER_DEATHS_DOOR".ToLowerInvariant(),                TutorialCategory.Combat,           1310,    TutorialPresentationType.Toast,       COMBAT_INTRO);
        
        public static readonly TutorialType COMBO_TOKEN                         = new ("COMBO_TOKEN".ToLowerInvariant(),                        TutorialCategory.Combat,           1311,    TutorialPresentationType.Toast,       COMBAT_INTRO);

        public static readonly TutorialType BATTLE_ADVANTAGES                   = new ("BATTLE_ADVANTAGES".ToLowerInvariant(),                  TutorialCategory.Combat,           1321,     TutorialPresentationType.Toast,       COMBAT_INTRO);

        /// <summary>
        /// Flame group under a pop-up major. Both children use Toast, so both can be triggered.
        /// </summary>
        public static readonly TutorialType TORCH_INTRO                         = new ("TORCH_INTRO".ToLowerInvariant(),                        TutorialCategory.TheFlame,          1400,     TutorialPresentationType.PopUp,       null);
        public static readonly TutorialType LOW_TORCH                           = new ("LOW_TORCH".ToLowerInvariant(),                          TutorialCategory.TheFlame,          1401,     TutorialPresentationType.Toast,       TORCH_INTRO);
        public static readonly TutorialType TORCH_DROP_TO_0                     = new ("TORCH_DROP_TO_0".ToLowerInvariant(),                    TutorialCategory.TheFlame,          1402,     TutorialPresentationType.Toast,       TORCH_INTRO);

        /// <summary>
        /// Doom group under a pop-up major: DOOM_METER and HOW_TO_LOWER_DOOM use None, while
        /// MAX_DOOM uses Toast.
        /// </summary>
        public static readonly TutorialType DOOM_INTRO                          = new ("DOOM_INTRO".ToLowerInvariant(),                         TutorialCategory.Doom,              1500,     TutorialPresentationType.PopUp,       null);
        public static readonly TutorialType DOOM_METER                          = new ("DOOM_METER".ToLowerInvariant(),                         TutorialCategory.Doom,              1501,     TutorialPresentationType.None,        DOOM_INTRO);
        public static readonly TutorialType HOW_TO_LOWER_DOOM                   = new ("HOW_TO_LOWER_DOOM".ToLowerInvariant(),                  TutorialCategory.Doom,              1502,     TutorialPresentationType.None,        DOOM_INTRO);
        public static readonly TutorialType MAX_DOOM                            = new ("MAX_DOOM".ToLowerInvariant(),                           TutorialCategory.Doom,              1503,     TutorialPresentationType.Toast,       DOOM_INTRO);

        /// <summary>
        /// Inn group: the two rest-item entries use None and the other children use Toast. Id 1607
        /// is not used between BIOME_SELECTION_P2 and MASTERY_UPGRADES.
        /// </summary>
        public static readonly TutorialType INN_INTRO                           = new ("INN_INTRO".ToLowerInvariant(),                          TutorialCategory.Inn,               1600,     TutorialPresentationType.Toast,       null);
        public static readonly TutorialType REST_ITEMS_USE_P1                   = new ("REST_ITEMS_USE_P1".ToLowerInvariant(),                  TutorialCategory.Inn,               1601,     TutorialPresentationType.None,        INN_INTRO);
        public static readonly TutorialType REST_ITEMS_USE_P2                   = new ("REST_ITEMS_USE_P2".ToLowerInvariant(),                  TutorialCategory.Inn,               1602,     TutorialPresentationType.None,        INN_INTRO);
        public static readonly TutorialType PROVISIONER                         = new ("PROVISIONER".ToLowerInvariant(),                        TutorialCategory.Inn,               1603,     TutorialPresentationType.Toast,       INN_INTRO);
        public static readonly TutorialType WAINWRIGHT                          = new ("WAINWRIGHT".ToLowerInvariant(),                         TutorialCategory.Inn,               1604,     TutorialPresentationType.Toast,       INN_INTRO);
        public static readonly TutorialType BIOME_SELECTION_P1                  = new ("BIOME_SELECTION_P1".ToLowerInvariant(),                 TutorialCategory.Inn,               1605,     TutorialPresentationType.Toast,       INN_INTRO);
        
        public static readonly TutorialType BIOME_SELECTION_P2                  = new ("BIOME_SELECTION_P2".ToLowerInvariant(),                 TutorialCategory.Inn,               1606,     TutorialPresentationType.Toast,       INN_INTRO);
        
        public static readonly TutorialType MASTERY_UPGRADES                    = new ("MASTERY_UPGRADES".ToLowerInvariant(),                   TutorialCategory.Inn,               1608,     TutorialPresentationType.Toast,       INN_INTRO);

        public static readonly TutorialType HERO_SKILL_UPGRADES                 = new ("HERO_SKILL_UPGRADES".ToLowerInvariant(),                TutorialCategory.Inn,               1609,     TutorialPresentationType.Toast,       INN_INTRO);

        /// <summary>
        /// TROPHIES, BOSSES and ORDAINMENT are majors with no children, and each has its own
        /// category. GetMinorTypes therefore returns an empty array for those three categories.
        /// </summary>
        public static readonly TutorialType TROPHIES                            = new ("TROPHIES".ToLowerInvariant(),                           TutorialCategory.Trophies,          1800,     TutorialPresentationType.Toast,       null);
        public static readonly TutorialType BOSSES                              = new ("BOSSES".ToLowerInvariant(),                             TutorialCategory.Bosses,            1900,     TutorialPresentationType.Toast,       null);
        public static readonly TutorialType ORDAINMENT                          = new ("ORDAINMENT".ToLowerInvariant(),                         TutorialCategory.Ordainment,        1901,     TutorialPresentationType.Toast,       null);

        /// <summary>
        /// Run end group: EXPEDITION_END uses None, while CASHING_OUT uses Toast and can be
        /// triggered.
        /// </summary>
        public static readonly TutorialType DEATH_AND_RUN_END_INTRO             = new ("DEATH_AND_RUN_END_INTRO".ToLowerInvariant(),            TutorialCategory.RunEndAndScoring,  2050,     TutorialPresentationType.Toast,       null);
        public static readonly TutorialType EXPEDITION_END                      = new ("EXPEDITION_END".ToLowerInvariant(),                     TutorialCategory.RunEndAndScoring,  2051,     TutorialPresentationType.None,        DEATH_AND_RUN_END_INTRO);
        public static readonly TutorialType CASHING_OUT                         = new ("CASHING_OUT".ToLowerInvariant(),                        TutorialCategory.RunEndAndScoring,  2052,     TutorialPresentationType.Toast,       DEATH_AND_RUN_END_INTRO);

        /// <summary>
        /// Hero death group: a Toast major whose two children both use None.
        /// </summary>
        public static readonly TutorialType HERO_DEATH                          = new ("HERO_DEATH".ToLowerInvariant(),                         TutorialCategory.HeroDeath,         2075,     TutorialPresentationType.Toast,       null);
        public static readonly TutorialType HERO_REPLACEMENT                    = new ("HERO_REPLACEMENT".ToLowerInvariant(),                   TutorialCategory.HeroDeath,         2076,     TutorialPresentationType.None,        HERO_DEATH);
        public static readonly TutorialType HERO_REMAINS                        = new ("HERO_REMAINS".ToLowerInvariant(),                       TutorialCategory.HeroDeath,         2077,     TutorialPresentationType.None,        HERO_DEATH);

        /// <summary>
        /// Altar group: a pop-up major with six children, 2101 to 2106, all using Toast.
        /// </summary>
        public static readonly TutorialType ALTAR                               = new ("ALTAR".ToLowerInvariant(),                              TutorialCategory.Altar,             2100,     TutorialPresentationType.PopUp,       null);
       
        public static readonly TutorialType ALTAR_ITEMS                         = new ("ALTAR_ITEMS".ToLowerInvariant(),                        TutorialCategory.Altar,             2101,     TutorialPresentationType.Toast,       ALTAR);
        
        public static readonly TutorialType ALTAR_MISC                          = new ("ALTAR_MISC".ToLowerInvariant(),                         TutorialCategory.Altar,             2102,     TutorialPresentationType.Toast,       ALTAR);
        
        public static readonly TutorialType ALTAR_CLASSES                       = new ("ALTAR_CLASSES".ToLowerInvariant(),                      TutorialCategory.Altar,             2103,     TutorialPresentationType.Toast,       ALTAR);
        
        public static readonly TutorialType ALTAR_MEMORIES                      = new ("ALTAR_MEMORIES".ToLowerInvariant(),                     TutorialCategory.Altar,             2104,     TutorialPresentationType.Toast,       ALTAR);
        public static readonly TutorialType ALTAR_CHAR_COSMETICS                = new ("ALTAR_CHAR_COSMETICS".ToLowerInvariant(),               TutorialCategory.Altar,             2105,     TutorialPresentationType.Toast,       ALTAR);
        
        public static readonly TutorialType THE_RECOLLECTION                    = new ("THE_RECOLLECTION".ToLowerInvariant(),                   TutorialCategory.Altar,             2106,     TutorialPresentationType.Toast,       ALTAR);

        /// <summary>
        /// Radiant flame group: a pop-up major with one None child, so only the major can be
        /// triggered.
        /// </summary>
        public static readonly TutorialType RADIANT_FLAME                       = new ("RADIANT_FLAME".ToLowerInvariant(),                      TutorialCategory.RadiantFlame,      3000,     TutorialPresentationType.PopUp,       null);
        public static readonly TutorialType EQUIPPING_RADIANT                   = new ("EQUIPPING_RADIANT".ToLowerInvariant(),                  TutorialCategory.RadiantFlame,      3001,     TutorialPresentationType.None,        RADIANT_FLAME);
        
        /// <summary>
        /// Infernal flames follow the same shape as the radiant group, and these are the last
        /// entries declared. An entry added after them may only name a parent declared above it.
        /// </summary>
        public static readonly TutorialType INFERNAL_FLAMES                     = new ("INFERNAL_FLAMES".ToLowerInvariant(),                    TutorialCategory.InfernalFlames,    3100,       TutorialPresentationType.PopUp,       null);
        public static readonly TutorialType EQUIPPING_INFERNAL                  = new ("EQUIPPING_INFERNAL".ToLowerInvariant(),                 TutorialCategory.InfernalFlames,    3101,       TutorialPresentationType.None,        INFERNAL_FLAMES);
        #endregion Custom Enum Stuff
    }
}

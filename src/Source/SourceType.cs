/*
 * Closed set of effect source kinds as CustomEnum instances, each fixing eight flags at
 * declaration. The constructor is private, so only the 56 static fields below exist.
 * SourceDescription and SourceUtils compare a given type against these fields with ==. The flag
 * values are the only behavior defined here, so changing one argument changes what every reader of
 * that flag sees for that source.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using UnityEngine;

namespace Assets.Code.Source
{
    public class SourceType : CustomEnum<SourceType>
	{
		/// <summary>
		/// False for only four types: DEBUG, DRIVING, STORY and BARK.
		/// </summary>
		public readonly bool m_RoundHealthChange;
        /// <summary>
        /// False for 22 types: DRIVING, BARK, LOCKED_TEAM_POSITION_TRANSFER, and the 19 types that
        /// share DEATH's flag set. True for the other 34.
        /// </summary>
        public readonly bool m_IsPopTextEligible;
        /// <summary>
        /// False for only TOKEN and LOCKED_TEAM_POSITION_TRANSFER.
        /// </summary>
        public readonly bool m_IsPopTextBaseDamage;
        /// <summary>
        /// True for nine types: SKILL, SKILL_BUFF, SKILL_ACTOR, ACT_OUT, CLASS, BUFF, INVENTORY,
        /// LOCKED_TEAM_POSITION_TRANSFER and EFFECT.
        /// </summary>
        public readonly bool m_IsSourceDefinitionReplacable;
        /// <summary>
        /// False for only five types: SKILL, SKILL_BUFF, SKILL_ACTOR, DOT and BARK.
        /// </summary>
        public readonly bool m_IsCharacterSheetConditionValid;
        /// <summary>
        /// True for only SKILL_BUFF and TOKEN.
        /// </summary>
        public readonly bool m_IsSkillConditionCalculationInputValid;
        /// <summary>
        /// True for 14 types: SKILL_BUFF, DOT, CLASS, RELATIONSHIP, QUIRK, TRINKET, TOKEN, PATH,
        /// BOSS, CAPTURE, MEMORY, ROSTER, NODE and QUEST.
        /// </summary>
        public readonly bool m_IsPersistentOnHero;
        /// <summary>
        /// False for six types: DEBUG, STATUS, CLASS, QUIRK, TRINKET and CAPTURE.
        /// </summary>
        public readonly bool m_IsCombatEventValid;

        /// <summary>
        /// Delegates to the base class's instance count; 56 instances are declared in this class.
        /// </summary>
        public static int COUNT
        {
            get { return GetInstanceCount();}
        }

        /// <summary>
        /// Every declaration below passes all eight flags by name, including the parameter spelled
        /// isSkillConditionCalulationInputValid. Renaming a parameter or adding a flag therefore
        /// means editing all 56 calls. Only the name goes to the base constructor.
        /// </summary>
        private SourceType(string name, 
            bool roundHealthChange,
            bool isPopTextEligible, 
            bool isPopTextBaseDamage, 
            bool isSourceDefinitionReplacable, 
            bool isCharacterSheetConditionValid, 
            bool isSkillConditionCalulationInputValid, 
            bool isPersistentOnHero, 
            bool isCombatEventValid) : base(name)
        {
			this.m_RoundHealthChange = roundHealthChange;
            this.m_IsPopTextEligible = isPopTextEligible;
            this.m_IsPopTextBaseDamage = isPopTextBaseDamage;
            this.m_IsSourceDefinitionReplacable = isSourceDefinitionReplacable;
            this.m_IsCharacterSheetConditionValid = isCharacterSheetConditionValid;
            this.m_IsSkillConditionCalculationInputValid = isSkillConditionCalulationInputValid;
            this.m_IsPersistentOnHero = isPersistentOnHero;
            this.m_IsCombatEventValid = isCombatEventValid;
        }

        /// <summary>
        /// DEBUG has round health change off but stays pop-text eligible. It is one of the six
        /// types that are not combat-event valid.
        /// </summary>
        [StaticInitializer]
        public static readonly SourceType DEBUG = new SourceType(
            name: "debug", 
            roundHealthChange: false,
            isPopTextEligible: true, 
            isPopTextBaseDamage: true, 
            isSourceDefinitionReplacable: false, 
            isCharacterSheetConditionValid: true, 
            isSkillConditionCalulationInputValid: false, 
            isPersistentOnHero: false, 
            isCombatEventValid: false);
        /// <summary>
        /// COMBAT turns every flag on except replaceable, skill-condition input and persistent on
        /// hero. TORCH, the six stage coach types, REST_ITEM, ARENA and RESIST share exactly this
        /// set.
        /// </summary>
        public static readonly SourceType COMBAT = new SourceType(
            name: "combat", 
            roundHealthChange: true,
            isPopTextEligible: true, 
            isPopTextBaseDamage: true, 
            isSourceDefinitionReplacable: false, 
            isCharacterSheetConditionValid: true, 
            isSkillConditionCalulationInputValid: false, 
            isPersistentOnHero: false, 
            isCombatEventValid: true);
        /// <summary>
        /// SKILL and SKILL_ACTOR have identical flags: replaceable and combat-event valid, but not
        /// valid as a character sheet condition. SourceUtils resolves an ActorDataSkill only for
        /// SKILL. SourceDescription gives SKILL_ACTOR class-name text and lets SKILL fall to the
        /// default key.
        /// </summary>
        public static readonly SourceType SKILL = new SourceType(
            name: "skill", 
            roundHealthChange: true,
            isPopTextEligible: true, 
            isPopTextBaseDamage: true, 
            isSourceDefinitionReplacable: true, 
            isCharacterSheetConditionValid: false, 
            isSkillConditionCalulationInputValid: false, 
            isPersistentOnHero: false, 
            isCombatEventValid: true);
        /// <summary>
        /// SKILL_BUFF sets every flag except m_IsCharacterSheetConditionValid. With TOKEN, it is
        /// one of only two skill-condition inputs. SourceDescription names it through
        /// SkillDescription.
        /// </summary>
        public static readonly SourceType SKILL_BUFF = new SourceType(
            name: "skill_buff", 
            roundHealthChange: true,
            isPopTextEligible: true, 
            isPopTextBaseDamage: true, 
            isSourceDefinitionReplacable: true, 
            isCharacterSheetConditionValid: false, 
            isSkillConditionCalulationInputValid: true, 
            isPersistentOnHero: true, 
            isCombatEventValid: true);
        public static readonly SourceType SKILL_ACTOR = new SourceType(
            name: "skill_actor", 
            roundHealthChange: true,
            isPopTextEligible: true, 
            isPopTextBaseDamage: true, 
            isSourceDefinitionReplacable: true, 
            isCharacterSheetConditionValid: false, 
            isSkillConditionCalulationInputValid: false, 
            isPersistentOnHero: false, 
            isCombatEventValid: true);
        /// <summary>
        /// DOT is persistent on hero, yet it is neither replaceable nor valid as a character sheet
        /// condition.
        /// </summary>
        public static readonly SourceType DOT = new SourceType(
            name: "dot", 
            roundHealthChange: true,
            isPopTextEligible: true, 
            isPopTextBaseDamage: true, 
            isSourceDefinitionReplacable: false, 
            isCharacterSheetConditionValid: false, 
            isSkillConditionCalulationInputValid: false, 
            isPersistentOnHero: true, 
            isCombatEventValid: true);
        /// <summary>
        /// DRIVING and BARK are the only two types that clear both m_RoundHealthChange and
        /// m_IsPopTextEligible.
        /// </summary>
        public static readonly SourceType DRIVING = new SourceType(
            name: "driving", 
            roundHealthChange: false,
            isPopTextEligible: false, 
            isPopTextBaseDamage: true, 
            isSourceDefinitionReplacable: false, 
            isCharacterSheetConditionValid: true, 
            isSkillConditionCalulationInputValid: false, 
            isPersistentOnHero: false, 
            isCombatEventValid: true);
        /// <summary>
        /// DEATH opens the largest shared flag set, used by 19 types: COMBAT's flags with pop text
        /// eligibility off. The 19 are DEATH, INN, STRESS, OVERSTRESS, HOSPITAL, PARTY, STORE,
        /// RETREAT, STALL, DURATION, AFFINITY, ROUTE, ROUTE_CHOICE, DOOM, RUN, RUN_GOAL, BIOME,
        /// BIOME_GOAL and BIOME_MODIFIER.
        /// </summary>
        public static readonly SourceType DEATH = new SourceType(
            name: "death", 
            roundHealthChange: true,
            isPopTextEligible: false, 
            isPopTextBaseDamage: true, 
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false, 
            isCombatEventValid: true);
        /// <summary>
        /// STATUS matches COMBAT except that it is not combat-event valid. SourceDescription reads
        /// the key status_ plus the id for it.
        /// </summary>
        public static readonly SourceType STATUS = new SourceType(
            name: "status",
            roundHealthChange: true,
            isPopTextEligible: true,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: false);
        /// <summary>
        /// STORY matches COMBAT except that round health change is off.
        /// </summary>
        public static readonly SourceType STORY = new SourceType(
          name: "story",
            roundHealthChange: false,
            isPopTextEligible: true,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: true);
        /// <summary>
        /// ACT_OUT is replaceable while still valid as a character sheet condition. BUFF, INVENTORY
        /// and EFFECT share its flags exactly.
        /// </summary>
        public static readonly SourceType ACT_OUT = new SourceType(
            name: "act_out",
            roundHealthChange: true,
            isPopTextEligible: true,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: true,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: true);
        /// <summary>
        /// INN uses the DEATH flag set; SourceDescription takes its text from the inn title.
        /// </summary>
        public static readonly SourceType INN = new SourceType(
            name: "inn",
            roundHealthChange: true,
            isPopTextEligible: false,
            isPopTextBaseDamage: true, 
            isSourceDefinitionReplacable: false, 
            isCharacterSheetConditionValid: true, 
            isSkillConditionCalulationInputValid: false, 
            isPersistentOnHero: false, 
            isCombatEventValid: true);
        /// <summary>
        /// STRESS, OVERSTRESS and HOSPITAL all use the DEATH flag set.
        /// </summary>
        public static readonly SourceType STRESS = new SourceType(
          name: "stress",
            roundHealthChange: true,
            isPopTextEligible: false,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: true);
        public static readonly SourceType OVERSTRESS = new SourceType(
          name: "overstress",
            roundHealthChange: true,
            isPopTextEligible: false,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: true);
        public static readonly SourceType HOSPITAL = new SourceType(
          name: "hospital",
            roundHealthChange: true,
            isPopTextEligible: false,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: true);
        /// <summary>
        /// CLASS is replaceable and persistent on hero but not combat-event valid.
        /// SourceDescription gives it class-specific text with a hero or enemy fallback.
        /// </summary>
        public static readonly SourceType CLASS = new SourceType(
            name: "class",
            roundHealthChange: true,
            isPopTextEligible: true,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: true,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: true,
            isCombatEventValid: false);
        /// <summary>
        /// TORCH carries the COMBAT flag set.
        /// </summary>
        public static readonly SourceType TORCH = new SourceType(
            name: "torch",
            roundHealthChange: true,
            isPopTextEligible: true,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: true);
        /// <summary>
        /// RELATIONSHIP opens a set shared with PATH, BOSS, MEMORY, ROSTER, NODE and QUEST:
        /// COMBAT's flags plus persistent on hero.
        /// </summary>
        public static readonly SourceType RELATIONSHIP = new SourceType(
            name: "relationship",
            roundHealthChange: true,
            isPopTextEligible: true,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: true,
            isCombatEventValid: true);
        /// <summary>
        /// PARTY uses the DEATH flag set.
        /// </summary>
        public static readonly SourceType PARTY = new SourceType(
            name: "party",
            roundHealthChange: true,
            isPopTextEligible: false,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: true);
        /// <summary>
        /// QUIRK, TRINKET and CAPTURE share one set: persistent on hero but not combat-event valid,
        /// and otherwise like COMBAT.
        /// </summary>
        public static readonly SourceType QUIRK = new SourceType(
            name: "quirk",
            roundHealthChange: true,
            isPopTextEligible: true,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: true,
            isCombatEventValid: false);
        /// <summary>
        /// TRINKET shares the item branch in SourceDescription with INVENTORY and REST_ITEM, though
        /// each of the three has different flags.
        /// </summary>
        public static readonly SourceType TRINKET = new SourceType(
          name: "trinket",
            roundHealthChange: true,
            isPopTextEligible: true,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: true,
            isCombatEventValid: false);
        /// <summary>
        /// The six stage coach types have identical flags, the COMBAT set.
        /// </summary>
        public static readonly SourceType STAGE_COACH_GENERAL = new SourceType(
            name: "stage_coach_general",
            roundHealthChange: true,
            isPopTextEligible: true,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: true);
        public static readonly SourceType STAGE_COACH_TROPHY = new SourceType(
            name: "stage_coach_trophy",
            roundHealthChange: true,
            isPopTextEligible: true,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: true);
        public static readonly SourceType STAGE_COACH_PET = new SourceType(
            name: "stage_coach_pet",
            roundHealthChange: true,
            isPopTextEligible: true,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: true);
        public static readonly SourceType STAGE_COACH_FLAME = new SourceType(
            name: "stage_coach_flame",
            roundHealthChange: true,
            isPopTextEligible: true,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: true);
        public static readonly SourceType STAGE_COACH_ARMOR = new SourceType(
            name: "stage_coach_armor",
            roundHealthChange: true,
            isPopTextEligible: true,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: true);
        public static readonly SourceType STAGE_COACH_WHEELS = new SourceType(
            name: "stage_coach_wheels",
            roundHealthChange: true,
            isPopTextEligible: true,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: true);
        /// <summary>
        /// BUFF shares ACT_OUT's flags.
        /// </summary>
        public static readonly SourceType BUFF = new SourceType(
            name: "buff",
            roundHealthChange: true,
            isPopTextEligible: true,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: true,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: true);
        /// <summary>
        /// STORE uses the DEATH flag set.
        /// </summary>
        public static readonly SourceType STORE = new SourceType(
            name: "store",
            roundHealthChange: true,
            isPopTextEligible: false,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: true);
        /// <summary>
        /// INVENTORY is the only one of the three item-text types that is replaceable.
        /// </summary>
        public static readonly SourceType INVENTORY = new SourceType(
            name: "inventory",
            roundHealthChange: true,
            isPopTextEligible: true,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: true,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: true);
        /// <summary>
        /// RETREAT, STALL, DURATION and AFFINITY all use the DEATH flag set.
        /// </summary>
        public static readonly SourceType RETREAT = new SourceType(
            name: "retreat",
            roundHealthChange: true,
            isPopTextEligible: false,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: true);
        public static readonly SourceType STALL = new SourceType(
            name: "stall",
            roundHealthChange: true,
            isPopTextEligible: false,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: true);
        public static readonly SourceType DURATION = new SourceType(
            name: "duration",
            roundHealthChange: true,
            isPopTextEligible: false,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: true);
        public static readonly SourceType AFFINITY = new SourceType(
            name: "affinity",
            roundHealthChange: true,
            isPopTextEligible: false,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: true);
        /// <summary>
        /// TOKEN is one of only two types with m_IsPopTextBaseDamage false and one of two
        /// skill-condition inputs. SourceDescription names it through TokenDescription.
        /// </summary>
        public static readonly SourceType TOKEN = new SourceType(
            name: "token",
            roundHealthChange: true,
            isPopTextEligible: true, 
            isPopTextBaseDamage: false, 
            isSourceDefinitionReplacable: false, 
            isCharacterSheetConditionValid: true, 
            isSkillConditionCalulationInputValid: true, 
            isPersistentOnHero: true, 
            isCombatEventValid: true);
        /// <summary>
        /// ROUTE, ROUTE_CHOICE and DOOM use the DEATH flag set.
        /// </summary>
        public static readonly SourceType ROUTE = new SourceType(
            name: "route",
            roundHealthChange: true,
            isPopTextEligible: false,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: true);
        public static readonly SourceType ROUTE_CHOICE = new SourceType(
            name: "route_choice",
            roundHealthChange: true,
            isPopTextEligible: false,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: true);
        public static readonly SourceType DOOM = new SourceType(
            name: "doom",
            roundHealthChange: true,
            isPopTextEligible: false,
            isPopTextBaseDamage: true, 
            isSourceDefinitionReplacable: false, 
            isCharacterSheetConditionValid: true, 
            isSkillConditionCalulationInputValid: false, 
            isPersistentOnHero: false, 
            isCombatEventValid: true);
        /// <summary>
        /// RUN uses the DEATH flag set. In SourceDescription, its generic text is replaced by an
        /// unlock's title and description when sourceId names an unlock.
        /// </summary>
        public static readonly SourceType RUN = new SourceType(
            name: "run",
            roundHealthChange: true,
            isPopTextEligible: false,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: true);
        public static readonly SourceType RUN_GOAL = new SourceType(
            name: "run_goal",
            roundHealthChange: true,
            isPopTextEligible: false,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: true);
        /// <summary>
        /// The three biome types use the DEATH flag set.
        /// </summary>
        public static readonly SourceType BIOME = new SourceType(
            name: "biome",
            roundHealthChange: true,
            isPopTextEligible: false,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: true);
        public static readonly SourceType BIOME_GOAL = new SourceType(
            name: "biome_goal",
            roundHealthChange: true,
            isPopTextEligible: false,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: true);
        public static readonly SourceType BIOME_MODIFIER = new SourceType(
            name: "biome_modifier",
            roundHealthChange: true,
            isPopTextEligible: false, 
            isPopTextBaseDamage: true, 
            isSourceDefinitionReplacable: false, 
            isCharacterSheetConditionValid: true, 
            isSkillConditionCalulationInputValid: false, 
            isPersistentOnHero: false, 
            isCombatEventValid: true);
        /// <summary>
        /// LOCKED_TEAM_POSITION_TRANSFER is the only type that is replaceable with both pop-text
        /// flags false.
        /// </summary>
        public static readonly SourceType LOCKED_TEAM_POSITION_TRANSFER = new SourceType(
            name: "locked_team_position_transfer",
            roundHealthChange: true,
            isPopTextEligible: false,
            isPopTextBaseDamage: false, 
            isSourceDefinitionReplacable: true, 
            isCharacterSheetConditionValid: true, 
            isSkillConditionCalulationInputValid: false, 
            isPersistentOnHero: false, 
            isCombatEventValid: true);
        /// <summary>
        /// REST_ITEM carries the COMBAT set and is the only type that SourceUtils resolves to an
        /// ItemDefinition.
        /// </summary>
        public static readonly SourceType REST_ITEM = new SourceType(
            name: "rest_item",
            roundHealthChange: true,
            isPopTextEligible: true,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: true);
        /// <summary>
        /// EFFECT shares ACT_OUT's flags.
        /// </summary>
        public static readonly SourceType EFFECT = new SourceType(
            name: "effect",
            roundHealthChange: true,
            isPopTextEligible: true,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: true,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: true);
        /// <summary>
        /// BARK sets only m_IsPopTextBaseDamage and m_IsCombatEventValid. It is a separate instance
        /// from SkillAttributeType.BARK.
        /// </summary>
        public static readonly SourceType BARK = new SourceType(
            name: "bark",
            roundHealthChange: false,
            isPopTextEligible: false,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: false,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: true);
        /// <summary>
        /// PATH uses the persistent set opened by RELATIONSHIP; SourceDescription names it through
        /// ActorPathDescription.
        /// </summary>
        public static readonly SourceType PATH = new SourceType(
            name: "path",
            roundHealthChange: true,
            isPopTextEligible: true,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: true,
            isCombatEventValid: true);
        
        public static readonly SourceType BOSS = new SourceType(
            name: "boss",
            roundHealthChange: true,
            isPopTextEligible: true,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: true,
            isCombatEventValid: true);
        /// <summary>
        /// CAPTURE shares QUIRK's flags and is a separate instance from SkillAttributeType.CAPTURE,
        /// despite the same name string.
        /// </summary>
        public static readonly SourceType CAPTURE = new SourceType(
            name: "capture",
            roundHealthChange: true,
          isPopTextEligible: true,
          isPopTextBaseDamage: true,
          isSourceDefinitionReplacable: false,
          isCharacterSheetConditionValid: true,
          isSkillConditionCalulationInputValid: false,
          isPersistentOnHero: true,
          isCombatEventValid: false);
        /// <summary>
        /// ARENA and RESIST carry the COMBAT set.
        /// </summary>
        public static readonly SourceType ARENA = new SourceType(
            name: "arena",
            roundHealthChange: true,
          isPopTextEligible: true,
          isPopTextBaseDamage: true,
          isSourceDefinitionReplacable: false,
          isCharacterSheetConditionValid: true,
          isSkillConditionCalulationInputValid: false,
          isPersistentOnHero: false,
          isCombatEventValid: true);
        public static readonly SourceType RESIST = new SourceType(
            name: "resist",
            roundHealthChange: true,
            isPopTextEligible: true,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: false,
            isCombatEventValid: true);
        /// <summary>
        /// MEMORY, ROSTER, NODE and QUEST are identical, all using the persistent set opened by
        /// RELATIONSHIP.
        /// </summary>
        public static readonly SourceType MEMORY = new SourceType(
            name: "memory",
            roundHealthChange: true,
            isPopTextEligible: true,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: true,
            isCombatEventValid: true);
        public static readonly SourceType ROSTER = new SourceType(
            name: "roster",
            roundHealthChange: true,
            isPopTextEligible: true,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: true,
            isCombatEventValid: true);
        public static readonly SourceType NODE = new SourceType(
            name: "node",
            roundHealthChange: true,
            isPopTextEligible: true,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: true,
            isCombatEventValid: true);
        public static readonly SourceType QUEST = new SourceType(
            name: "quest",
            roundHealthChange: true,
            isPopTextEligible: true,
            isPopTextBaseDamage: true,
            isSourceDefinitionReplacable: false,
            isCharacterSheetConditionValid: true,
            isSkillConditionCalulationInputValid: false,
            isPersistentOnHero: true,
            isCombatEventValid: true);
    }
}

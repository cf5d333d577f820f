/*
 * Holds FMOD event references that are assigned in the Unity inspector and hands them to the rest
 * of the game through static read-only properties. The references are split across private
 * serializable group classes, and the component holds one field of each group type, so the
 * inspector shows them as separate collapsible sections. Every property reads the Instance member
 * inherited from the generic singleton base, then the group field, then the stored reference.
 * Nothing is computed, cached or changed here at runtime. A caller depends on that singleton being
 * available at the moment it reads any property.
 */
using FMODUnity;
using System;
using UnityEngine;

namespace Assets.Code.Audio
{
    /// <summary>
    /// Passing this class as the type argument of the singleton base is what supplies the Instance
    /// member that every static property below reads through. This class adds no lifecycle methods
    /// of its own, so creating and finding that instance is handled entirely by the base.
    /// </summary>
    public class AudioPathsBhv : Utils.SingletonMonoBehaviour<AudioPathsBhv>
    {
        /// <summary>
        /// [Serializable] lets Unity serialize this private class inline inside the component, so
        /// its public fields appear as a nested section under m_actorPaths in the inspector.
        /// Because the type is private, outside code can't name it and reaches its six references
        /// only through the matching static properties further down.
        /// </summary>
        [Serializable]
        private class ActorPaths
        {
            /// <summary>
            /// Unity matches serialized data to fields by name. Renaming any field in these group
            /// classes without a FormerlySerializedAs attribute drops the reference already
            /// assigned on the component, and its property then returns an unassigned reference.
            /// </summary>
            public EventReference m_actorChangePositionEventRef;
            public EventReference m_characterSheetSwitchActorEventRef;
            public EventReference m_drivingAffinityGainedEventRef;
            public EventReference m_drivingAffinityLostEventRef;
            public EventReference m_skillEquipEventRef;
            public EventReference m_skillUnequipEventRef;
        }

        /// <summary>
        /// Groups eight references in Up and Down pairs, with the same Crit, Driving and Mouseover
        /// variants on each side. This class doesn't pick between up and down. The caller makes
        /// that choice by reading either AffinityChangeUp… or AffinityChangeDown….
        /// </summary>
        [Serializable]
        private class AffinityPaths
        {
            public EventReference m_affinityChangeUpEventRef;
            public EventReference m_affinityChangeUpCritEventRef;
            public EventReference m_affinityChangeUpDrivingEventRef;
            public EventReference m_affinityChangeDownEventRef;
            public EventReference m_affinityChangeDownCritEventRef;
            public EventReference m_affinityChangeDownDrivingEventRef;
            public EventReference m_affinityChangeUpMouseoverEventRef;
            public EventReference m_affinityChangeDownMouseoverEventRef;
        }

        /// <summary>
        /// Groups the biome highlight pair and the three memory menu list references, all shown
        /// under one inspector section named after this class. Its five properties are
        /// BiomeHighlight through MemoryMenuListEquip.
        /// </summary>
        [Serializable]
        private class AltarOfHopePaths
        {
            public EventReference m_biomeHighlightEventRef;
            public EventReference m_biomeUnhighlightEventRef;
			public EventReference m_memoryMenuListOpenEventRef;
			public EventReference m_memoryMenuListCloseEventRef;
			public EventReference m_memoryMenuListEquipEventRef;
		}

		/// <summary>
		/// Groups four doom references: an increase and a decrease, each with a separate Max
		/// variant. Choosing the plain or the Max reference is left to the caller, which reads the
		/// matching property.
		/// </summary>
		[Serializable]
        private class CampaignPaths
        {
            public EventReference m_doomIncreaseEventRef;
            public EventReference m_doomIncreaseMaxEventRef;
            public EventReference m_doomDecreaseEventRef;
            public EventReference m_doomDecreaseMaxEventRef;
        }

        /// <summary>
        /// Groups the largest set, thirty references, in one inspector section. The static
        /// properties from ActOutCostner to TurnMonsterOrdained follow the same order as these
        /// fields, which helps when matching a property to its inspector slot. DungeonNextBattle
        /// and DungeonNextBattleStart are separate fields and can hold different events.
        /// </summary>
        [Serializable]
        private class CombatPaths
        {
            public EventReference m_actOutCostnerEventRef;
            public EventReference m_actOutDoubleStrikeEventRef;
			public EventReference m_resolutePresentationStartEventRef;
			public EventReference m_meltdownPresentationStartEventRef;
			public EventReference m_comboHeroEventRef;
            public EventReference m_comboEnemyEventRef;
            public EventReference m_critHeroEventRef;
            public EventReference m_critEnemyEventRef;
            public EventReference m_cultistSpawnEventRef;
            public EventReference m_defaultBattleStartStampEventRef;
            public EventReference m_dungeonNextBattleEventRef;
            public EventReference m_enemyWaveSpawnEventRef;
            public EventReference m_passTurnEventRef;
            public EventReference m_relationshipTestPositiveEventRef;
            public EventReference m_relationshipTestNegativeEventRef;
            public EventReference m_resultsWipeInEventRef;
            public EventReference m_resultsWipeInNewEventRef;
            public EventReference m_resultsWipeOutEventRef;
            public EventReference m_retreatSuccessEventRef;
            public EventReference m_retreatFailureEventRef;
            public EventReference m_roundStartEventRef;
            public EventReference m_roundStartWarningEventRef;
            public EventReference m_finalRoundEventRef;
            public EventReference m_dungeonNextBattleStartEventRef;
            public EventReference m_skillReturnWhooshEventRef;
            /// <summary>
            /// TextOpen and TextOpenQuestPositive are stored in this combat group, while TextLoop
            /// and TextLoopQuestPositive are stored in TextPaths. Check both groups when tracing
            /// text sounds.
            /// </summary>
            public EventReference m_textOpenEventRef;
            public EventReference m_textOpenQuestPositiveEventRef;
            public EventReference m_turnHeroEventRef;
            public EventReference m_turnMonsterEventRef;
            public EventReference m_turnMonsterOrdainedEventRef;
        }

        /// <summary>
        /// Holds a single reference, exposed as HeroPathSelect. It still gets its own serializable
        /// class so it shows as a separate inspector section like the others.
        /// </summary>
        [Serializable]
        private class HeroSelectPaths
        {
            public EventReference m_heroPathSelectEventRef;
        }

        /// <summary>
        /// Holds the two references exposed as HeroStoryContinue and HeroStoryHeroAppear.
        /// </summary>
        [Serializable]
        private class HeroStoryPaths
        {
            public EventReference m_heroStoryContinueEventRef;
            public EventReference m_heroStoryHeroAppearEventRef;
        }

        /// <summary>
        /// Groups twenty-one references. Besides the inn menu, biome and skill upgrade sounds, it
        /// holds the rest item use and run log quirk reveal references, so those live under the inn
        /// section of the inspector rather than a group of their own.
        /// </summary>
        [Serializable]
        private class InnPaths
        {
            public EventReference m_embarkSceneExitEventRef;
            public EventReference m_innBiomeSelectEventRef;
            public EventReference m_innBiomeHoverLeftEventRef;
            public EventReference m_innBiomeHoverRightEventRef;
            public EventReference m_innEmbarkWithDestinationEventRef;
            public EventReference m_innEmbarkWithoutDestinationEventRef;
            public EventReference m_innHeroesToMenuTransitionEventRef;
            public EventReference m_innHireBountyHunterAcceptEventRef;
            public EventReference m_innHireBountyHunterAvailableEventRef;
            public EventReference m_innHireBountyHunterDeclineEventRef;
            public EventReference m_innMenuToHeroesTransitionEventRef;
            public EventReference m_innMenuToMenuTransitionEventRef;
            public EventReference m_innSkillUpgradeEventRef;
            public EventReference m_innSkillUpgradeInvalidEventRef;
            /// <summary>
            /// This field is read by the property named InnSkillUpgradeResetHold, not by one named
            /// after the field. Keep that pairing in mind when searching for uses of the reference.
            /// </summary>
            public EventReference m_innSkillUpgradeResetEventRef;
            public EventReference m_innSkillUpgradeResetPointsEventRef;
            public EventReference m_restItemUseFoodEventRef;
            public EventReference m_restItemUseDrinkEventRef;
            public EventReference m_restItemUseGeneralEventRef;
            public EventReference m_runLogQuirkRevealPositiveEventRef;
            public EventReference m_runLogQuirkRevealNegativeEventRef;
        }

        /// <summary>
        /// Groups the eight general input references. m_mouseOverEventRef is exposed as Mouseover,
        /// with a different capital letter, and the two mouse-over variants keep that lower-case
        /// "over" in their property names as well.
        /// </summary>
        [Serializable]
        private class InputPaths
        {
            public EventReference m_clickConfirmEventRef;
            public EventReference m_clickInvalidEventRef;
            public EventReference m_tabClickEventRef;
            public EventReference m_mouseOverEventRef;
            public EventReference m_drivingMouseOverCharacterEventRef;
            public EventReference m_monsterMouseOverEventRef;
            public EventReference m_menuOpenEventRef;
            public EventReference m_menuCloseEventRef;
        }

        /// <summary>
        /// Groups thirteen references. Besides item equip, drag and discard sounds, it holds the
        /// stagecoach upgrade equip and unequip references and the tutorial toast pair. Those are
        /// not in StagecoachPaths or any toast group, so look here when tracing them.
        /// </summary>
        [Serializable]
        private class ItemPaths
        {
            public EventReference m_combatItemEquipEventRef;
            public EventReference m_combatItemUnequipEventRef;
            public EventReference m_discardItemEventRef;
            public EventReference m_itemDragStartEventRef;
            public EventReference m_itemReturnEventRef;
            public EventReference m_lootToastHideEventRef;
            public EventReference m_stagecoachUpgradeEquipEventRef;
            public EventReference m_stagecoachUpgradeUnequipEventRef;
            public EventReference m_stagecoachUpgradeUnequipPetEventRef;
            public EventReference m_trinketEquipEventRef;
            public EventReference m_trinketUnequipEventRef;
            public EventReference m_tutorialToastShowEventRef;
            public EventReference m_tutorialToastHideEventRef;
        }

        /// <summary>
        /// Groups the six main menu references. The last one, for the first profile creation
        /// wipe-in, is exposed under a property name that keeps the EventRef suffix, unlike its
        /// siblings.
        /// </summary>
        [Serializable]
        private class MainMenuPaths
        {
            public EventReference m_disclaimerClickEventRef;
            public EventReference m_mainMenuContinueGameEventRef;
            public EventReference m_mainMenuNewGameEventRef;
            public EventReference m_mainMenuOptionsMenuOpenEventRef;
            public EventReference m_mainMenuOptionsMenuCloseEventRef;
			public EventReference m_mainMenuFirstProfileCreationWipeInEventRef;
		}

        /// <summary>
        /// Groups the minimap show, hide and reveal references together with the region goal panel
        /// pair. All six are read through properties named after the fields without the m_ prefix
        /// and EventRef suffix.
        /// </summary>
        [Serializable]
        private class MinimapPaths
        {
            public EventReference m_minimapShowEventRef;
            public EventReference m_minimapHideEventRef;
            public EventReference m_minimapNodeRevealEventRef;
            public EventReference m_minimapRouteRevealEventRef;
			public EventReference m_regionGoalPanelShowEventRef;
			public EventReference m_regionGoalPanelHideEventRef;
		}

		/// <summary>
		/// Groups ten references: one for clicking a node to enter it and nine per-node-kind engage
		/// references. Which engage reference fits a node is decided by the caller choosing the
		/// matching property, not by anything in this class.
		/// </summary>
		[Serializable]
		private class NodeTilePaths
		{
			public EventReference m_nodeClickToEnterEventRef;
			public EventReference m_assistNodeEngageEventRef;
			public EventReference m_cacheNodeEngageEventRef;
			/// <summary>
			/// This field is read by the property CreatureDenNodeEngage, which adds "Node" to the
			/// field's name.
			/// </summary>
			public EventReference m_creatureDenEngageEventRef;
			public EventReference m_cultistNodeEngageEventRef;
			public EventReference m_dungeonNodeEngageEventRef;
			public EventReference m_gauntChirurgeonNodeEngageEventRef;
			public EventReference m_hospitalNodeEngageEventRef;
			public EventReference m_merchantNodeEngageEventRef;
			public EventReference m_resistNodeEngageEventRef;
		}

		/// <summary>
		/// Holds one reference, read through RouteCombatTransitionEventRef. That property keeps the
		/// EventRef suffix that most other properties drop.
		/// </summary>
		[Serializable]
        private class RoadEventPaths
        {
            public EventReference m_routeCombatTransitionEventRef;
        }

        /// <summary>
        /// Holds the two reward window references, RewardWindowEmbark and RewardWindowTakeAll.
        /// </summary>
        [Serializable]
        private class RewardPaths
        {
            public EventReference m_rewardWindowEmbarkEventRef;
            public EventReference m_rewardWindowTakeAllEventRef;
        }

        /// <summary>
        /// Groups five game results references for candles tick-up, text pop-up, list item show
        /// (plain and with candles) and the no-candles case. The caller picks among them, for
        /// example between ListItemShow and ListItemShowCandles.
        /// </summary>
        [Serializable]
        private class RunPaths
        {
            public EventReference m_gameResultsCandlesTickUpEventRef;
            public EventReference m_gameResultsTextPopUpEventRef;
            public EventReference m_gameResultsListItemShowEventRef;
            public EventReference m_gameResultsListItemShowCandlesEventRef;
            public EventReference m_gameResultsNoCandlesEventRef;
        }

        /// <summary>
        /// Holds three references exposed as MinorClick, MinorClickBack and SharedBack. They sit
        /// apart from InputPaths, so the minor click sounds are found here and the confirm, invalid
        /// and tab clicks are found there.
        /// </summary>
        [Serializable]
        private class SharedPaths
        {
            public EventReference m_minorClickEventRef;
            public EventReference m_minorClickBackEventRef;
            public EventReference m_sharedBackEventRef;
        }

        /// <summary>
        /// Groups nine references: the driving stagecoach screen open and close pair, the
        /// overencumbered reference, and added and removed pairs plus a repair reference for both
        /// armor and wheel.
        /// </summary>
        [Serializable]
        private class StagecoachPaths
        {
            public EventReference m_drivingStagecoachScreenOpenEventRef;
            public EventReference m_drivingStagecoachScreenCloseEventRef;
            public EventReference m_stagecoachOverencumberedEventRef;
            public EventReference m_stagecoachArmorPointAddedEventRef;
            public EventReference m_stagecoachArmorPointRemovedEventRef;
            public EventReference m_stagecoachWheelPointAddedEventRef;
            public EventReference m_stagecoachWheelPointRemovedEventRef;
            public EventReference m_stagecoachRepairArmorEventRef;
            public EventReference m_stagecoachRepairWheelEventRef;
        }

        /// <summary>
        /// Groups five references: a store exit button and four hospital references (exit button
        /// and three tabs). The hospital node's engage reference lives in NodeTilePaths instead.
        /// </summary>
        [Serializable]
        private class StorePaths
        {
            public EventReference m_storeExitButtonEventRef;
            public EventReference m_hospitalExitButtonEventRef;
            public EventReference m_hospitalHealingTabEventRef;
            public EventReference m_hospitalQuirksTabEventRef;
            public EventReference m_hospitalStoreTabEventRef;
        }

        /// <summary>
        /// Groups six story choice references: hover, hold and select for a choice, then positive,
        /// negative and neutral outcomes. The caller picks the outcome reference.
        /// </summary>
        [Serializable]
        private class StoryPaths
        {
            public EventReference m_storyChoiceHoverEventRef;
            public EventReference m_storyChoiceHoldEventRef;
            public EventReference m_storyChoiceSelectEventRef;
            public EventReference m_storyPositiveOutcomeEventRef;
            public EventReference m_storyNegativeOutcomeEventRef;
            public EventReference m_storyNeutralOutcomeEventRef;
        }

        /// <summary>
        /// Holds the two text loop references. The matching text open pair is stored in
        /// CombatPaths.
        /// </summary>
        [Serializable]
        private class TextPaths
        {
            public EventReference m_textLoopEventRef;
            public EventReference m_textLoopQuestPositiveEventRef;
        }

        /// <summary>
        /// Holds a general positive and a general negative token reference. The caller chooses
        /// between them.
        /// </summary>
        [Serializable]
        private class TokenPaths
        {
            public EventReference m_generalPositiveTokenEventRef;
            public EventReference m_generalNegativeTokenEventRef;
        }

        /// <summary>
        /// These three fields drop the EventRef suffix that every other group uses. Their
        /// properties are the same names without the m_ prefix, capitalised.
        /// </summary>
        [Serializable]
        private class TorchPaths
        {
            public EventReference m_torchlightUp;
            public EventReference m_torchlightDown;
            public EventReference m_torchlightOut;
        }

        /// <summary>
        /// [SerializeField] makes Unity serialize these private fields so each group appears in the
        /// inspector while code outside this class can't reach them. Unity creates the serializable
        /// group objects itself when it deserializes the component. Renaming one of these
        /// twenty-three fields, like renaming an inner field, drops every assignment in that
        /// section unless a FormerlySerializedAs attribute carries the old name over.
        /// </summary>
        [SerializeField] private ActorPaths m_actorPaths;
        [SerializeField] private AffinityPaths m_affinityPaths;
        [SerializeField] private AltarOfHopePaths m_altarOfHopePaths;
        [SerializeField] private CampaignPaths m_campaignPaths;
        [SerializeField] private CombatPaths m_combatPaths;
        [SerializeField] private HeroSelectPaths m_heroSelectPaths;
        [SerializeField] private HeroStoryPaths m_heroStoryPaths;
        [SerializeField] private InnPaths m_innPaths;
        [SerializeField] private InputPaths m_inputPaths;
        [SerializeField] private ItemPaths m_itemPaths;
        [SerializeField] private MainMenuPaths m_mainMenuPaths;
        [SerializeField] private MinimapPaths m_minimapPaths;
		[SerializeField] private NodeTilePaths m_nodeTilePaths;
		[SerializeField] private RoadEventPaths m_roadEventPaths;
        [SerializeField] private RewardPaths m_rewardPaths;
        [SerializeField] private RunPaths m_runPaths;
        [SerializeField] private SharedPaths m_sharedPaths;
        [SerializeField] private StagecoachPaths m_stagecoachPaths;
        [SerializeField] private StorePaths m_storePaths;
        [SerializeField] private StoryPaths m_storyPaths;
        [SerializeField] private TextPaths m_textPaths;
        [SerializeField] private TokenPaths m_tokenPaths;
        [SerializeField] private TorchPaths m_torchPaths;

        /// <summary>
        /// Each static property goes through Instance and the group field on every read, and
        /// nothing is cached. A reference edited on the live component is therefore returned by the
        /// next read. Adding a new sound takes three steps: a field in the right group class, a
        /// property here that reads it, and an assignment on the component in the inspector.
        /// </summary>
        public static EventReference ActorChangePosition { get { return Instance.m_actorPaths.m_actorChangePositionEventRef; } }
        public static EventReference CharacterSheetSwitchActor { get { return Instance.m_actorPaths.m_characterSheetSwitchActorEventRef; } }
        public static EventReference DrivingAffinityGained { get { return Instance.m_actorPaths.m_drivingAffinityGainedEventRef; } }
        public static EventReference DrivingAffinityLost { get { return Instance.m_actorPaths.m_drivingAffinityLostEventRef; } }
        public static EventReference SkillEquip { get { return Instance.m_actorPaths.m_skillEquipEventRef; } }
        public static EventReference SkillUnequip { get { return Instance.m_actorPaths.m_skillUnequipEventRef; } }

        /// <summary>
        /// The eight affinity properties map one to one onto AffinityPaths fields, up variants
        /// first, then down variants, then the two mouseover variants.
        /// </summary>
        public static EventReference AffinityChangeUp { get { return Instance.m_affinityPaths.m_affinityChangeUpEventRef; } }
        public static EventReference AffinityChangeUpCrit { get { return Instance.m_affinityPaths.m_affinityChangeUpCritEventRef; } }
        public static EventReference AffinityChangeUpDriving { get { return Instance.m_affinityPaths.m_affinityChangeUpDrivingEventRef; } }
        public static EventReference AffinityChangeDown { get { return Instance.m_affinityPaths.m_affinityChangeDownEventRef; } }
        public static EventReference AffinityChangeDownCrit { get { return Instance.m_affinityPaths.m_affinityChangeDownCritEventRef; } }
        public static EventReference AffinityChangeDownDriving { get { return Instance.m_affinityPaths.m_affinityChangeDownDrivingEventRef; } }
        public static EventReference AffinityChangeUpMouseover { get { return Instance.m_affinityPaths.m_affinityChangeUpMouseoverEventRef; } }
        public static EventReference AffinityChangeDownMouseover { get { return Instance.m_affinityPaths.m_affinityChangeDownMouseoverEventRef; } }

        /// <summary>
        /// The altar properties pass straight through to the five AltarOfHopePaths fields in the
        /// same order.
        /// </summary>
        public static EventReference BiomeHighlight { get { return Instance.m_altarOfHopePaths.m_biomeHighlightEventRef; } }
        public static EventReference BiomeUnhighlight { get { return Instance.m_altarOfHopePaths.m_biomeUnhighlightEventRef; } }
		public static EventReference MemoryMenuListOpen { get { return Instance.m_altarOfHopePaths.m_memoryMenuListOpenEventRef; } }
		public static EventReference MemoryMenuListClose { get { return Instance.m_altarOfHopePaths.m_memoryMenuListCloseEventRef; } }
		public static EventReference MemoryMenuListEquip { get { return Instance.m_altarOfHopePaths.m_memoryMenuListEquipEventRef; } }

		/// <summary>
		/// The doom properties return plain and Max references separately. None of them chooses
		/// between the two based on a value.
		/// </summary>
		public static EventReference DoomIncrease { get { return Instance.m_campaignPaths.m_doomIncreaseEventRef; } }
        public static EventReference DoomIncreaseMax { get { return Instance.m_campaignPaths.m_doomIncreaseMaxEventRef; } }
        public static EventReference DoomDecrease { get { return Instance.m_campaignPaths.m_doomDecreaseEventRef; } }
        public static EventReference DoomDecreaseMax { get { return Instance.m_campaignPaths.m_doomDecreaseMaxEventRef; } }

        /// <summary>
        /// The combat properties run in the same order as the CombatPaths fields, so the Nth
        /// property here reads the Nth field there.
        /// </summary>
        public static EventReference ActOutCostner { get { return Instance.m_combatPaths.m_actOutCostnerEventRef; } }
        public static EventReference ActOutDoubleStrike { get { return Instance.m_combatPaths.m_actOutDoubleStrikeEventRef; } }
		public static EventReference ResolutePresentationStart { get { return Instance.m_combatPaths.m_resolutePresentationStartEventRef; } }
		public static EventReference MeltdownPresentationStart { get { return Instance.m_combatPaths.m_meltdownPresentationStartEventRef; } }
		public static EventReference ComboHero { get { return Instance.m_combatPaths.m_comboHeroEventRef; } }
        public static EventReference ComboEnemy { get { return Instance.m_combatPaths.m_comboEnemyEventRef; } }
        public static EventReference CritHero { get { return Instance.m_combatPaths.m_critHeroEventRef; } }
        public static EventReference CritEnemy { get { return Instance.m_combatPaths.m_critEnemyEventRef; } }
        public static EventReference CultistSpawn { get { return Instance.m_combatPaths.m_cultistSpawnEventRef; } }
        public static EventReference DefaultBattleStartStamp { get { return Instance.m_combatPaths.m_defaultBattleStartStampEventRef; } }
        public static EventReference DungeonNextBattle { get { return Instance.m_combatPaths.m_dungeonNextBattleEventRef; } }
        public static EventReference EnemyWaveSpawn { get { return Instance.m_combatPaths.m_enemyWaveSpawnEventRef; } }
        public static EventReference PassTurn { get { return Instance.m_combatPaths.m_passTurnEventRef; } }
        public static EventReference RelationshipTestPositive { get { return Instance.m_combatPaths.m_relationshipTestPositiveEventRef; } }
        public static EventReference RelationshipTestNegative { get { return Instance.m_combatPaths.m_relationshipTestNegativeEventRef; } }
        public static EventReference ResultsWipeIn { get { return Instance.m_combatPaths.m_resultsWipeInEventRef; } }
        public static EventReference ResultsWipeInNew { get { return Instance.m_combatPaths.m_resultsWipeInNewEventRef; } }
        public static EventReference ResultsWipeOut { get { return Instance.m_combatPaths.m_resultsWipeOutEventRef; } }
        public static EventReference RetreatSuccess { get { return Instance.m_combatPaths.m_retreatSuccessEventRef; } }
        public static EventReference RetreatFailure { get { return Instance.m_combatPaths.m_retreatFailureEventRef; } }
        public static EventReference RoundStart { get { return Instance.m_combatPaths.m_roundStartEventRef; } }
        public static EventReference RoundStartWarning { get { return Instance.m_combatPaths.m_roundStartWarningEventRef; } }
        public static EventReference FinalRound { get { return Instance.m_combatPaths.m_finalRoundEventRef; } }
        public static EventReference DungeonNextBattleStart { get { return Instance.m_combatPaths.m_dungeonNextBattleStartEventRef; } }
        public static EventReference SkillReturnWhoosh { get { return Instance.m_combatPaths.m_skillReturnWhooshEventRef; } }
        public static EventReference TextOpen { get { return Instance.m_combatPaths.m_textOpenEventRef; } }
        public static EventReference TextOpenQuestPositive { get { return Instance.m_combatPaths.m_textOpenQuestPositiveEventRef; } }
        public static EventReference TurnHero { get { return Instance.m_combatPaths.m_turnHeroEventRef; } }
        public static EventReference TurnMonster { get { return Instance.m_combatPaths.m_turnMonsterEventRef; } }
        public static EventReference TurnMonsterOrdained { get { return Instance.m_combatPaths.m_turnMonsterOrdainedEventRef; } }

        /// <summary>
        /// A single pass-through to the only HeroSelectPaths field.
        /// </summary>
        public static EventReference HeroPathSelect { get { return Instance.m_heroSelectPaths.m_heroPathSelectEventRef; } }

        /// <summary>
        /// Two pass-throughs to the HeroStoryPaths fields.
        /// </summary>
        public static EventReference HeroStoryContinue { get { return Instance.m_heroStoryPaths.m_heroStoryContinueEventRef; } }
        public static EventReference HeroStoryHeroAppear { get { return Instance.m_heroStoryPaths.m_heroStoryHeroAppearEventRef; } }

        /// <summary>
        /// The inn properties follow InnPaths field order. Every property name equals its field
        /// name without the m_ prefix and EventRef suffix, except InnSkillUpgradeResetHold below.
        /// </summary>
        public static EventReference EmbarkSceneExit { get { return Instance.m_innPaths.m_embarkSceneExitEventRef; } }
        public static EventReference InnBiomeSelect { get { return Instance.m_innPaths.m_innBiomeSelectEventRef; } }
        public static EventReference InnBiomeHoverLeft { get { return Instance.m_innPaths.m_innBiomeHoverLeftEventRef; } }
        public static EventReference InnBiomeHoverRight { get { return Instance.m_innPaths.m_innBiomeHoverRightEventRef; } }
        public static EventReference InnEmbarkWithDestination { get { return Instance.m_innPaths.m_innEmbarkWithDestinationEventRef; } }
        public static EventReference InnEmbarkWithoutDestination { get { return Instance.m_innPaths.m_innEmbarkWithoutDestinationEventRef; } }
        public static EventReference InnHeroesToMenuTransition { get { return Instance.m_innPaths.m_innHeroesToMenuTransitionEventRef; } }
        public static EventReference InnHireBountyHunterAccept { get { return Instance.m_innPaths.m_innHireBountyHunterAcceptEventRef; } }
        public static EventReference InnHireBountyHunterAvailable { get { return Instance.m_innPaths.m_innHireBountyHunterAvailableEventRef; } }
        public static EventReference InnHireBountyHunterDecline { get { return Instance.m_innPaths.m_innHireBountyHunterDeclineEventRef; } }
        public static EventReference InnMenuToHeroesTransition { get { return Instance.m_innPaths.m_innMenuToHeroesTransitionEventRef; } }
        public static EventReference InnMenuToMenuTransition { get { return Instance.m_innPaths.m_innMenuToMenuTransitionEventRef; } }
        public static EventReference InnSkillUpgrade { get { return Instance.m_innPaths.m_innSkillUpgradeEventRef; } }
        public static EventReference InnSkillUpgradeInvalid { get { return Instance.m_innPaths.m_innSkillUpgradeInvalidEventRef; } }
        /// <summary>
        /// The name adds "Hold", but the property reads m_innSkillUpgradeResetEventRef. Changing
        /// the field or the property name means updating this pairing and every caller of the
        /// property.
        /// </summary>
        public static EventReference InnSkillUpgradeResetHold { get { return Instance.m_innPaths.m_innSkillUpgradeResetEventRef; } }
        public static EventReference InnSkillUpgradeResetPoints { get { return Instance.m_innPaths.m_innSkillUpgradeResetPointsEventRef; } }
        public static EventReference RestItemUseFood { get { return Instance.m_innPaths.m_restItemUseFoodEventRef; } }
        public static EventReference RestItemUseDrink { get { return Instance.m_innPaths.m_restItemUseDrinkEventRef; } }
        public static EventReference RestItemUseGeneral { get { return Instance.m_innPaths.m_restItemUseGeneralEventRef; } }
        public static EventReference RunLogQuirkRevealPositive { get { return Instance.m_innPaths.m_runLogQuirkRevealPositiveEventRef; } }
        public static EventReference RunLogQuirkRevealNegative { get { return Instance.m_innPaths.m_runLogQuirkRevealNegativeEventRef; } }

        /// <summary>
        /// The input properties read InputPaths in field order. The three mouse-over ones are
        /// spelled "Mouseover" here while their fields use "MouseOver".
        /// </summary>
        public static EventReference ClickConfirm { get { return Instance.m_inputPaths.m_clickConfirmEventRef; } }
        public static EventReference ClickInvalid { get { return Instance.m_inputPaths.m_clickInvalidEventRef; } }
        public static EventReference TabClick { get { return Instance.m_inputPaths.m_tabClickEventRef; } }
        public static EventReference Mouseover { get { return Instance.m_inputPaths.m_mouseOverEventRef; } }
        public static EventReference DrivingMouseoverCharacter { get { return Instance.m_inputPaths.m_drivingMouseOverCharacterEventRef; } }
        public static EventReference MonsterMouseover { get { return Instance.m_inputPaths.m_monsterMouseOverEventRef; } }
        public static EventReference MenuOpen { get { return Instance.m_inputPaths.m_menuOpenEventRef; } }
        public static EventReference MenuClose { get { return Instance.m_inputPaths.m_menuCloseEventRef; } }

        /// <summary>
        /// The item properties read ItemPaths in field order. That includes the stagecoach upgrade
        /// and tutorial toast references stored in that group.
        /// </summary>
        public static EventReference CombatItemEquip { get { return Instance.m_itemPaths.m_combatItemEquipEventRef; } }
        public static EventReference CombatItemUnequip { get { return Instance.m_itemPaths.m_combatItemUnequipEventRef; } }
        public static EventReference DiscardItem { get { return Instance.m_itemPaths.m_discardItemEventRef; } }
        public static EventReference ItemDragStart { get { return Instance.m_itemPaths.m_itemDragStartEventRef; } }
        public static EventReference ItemReturn { get { return Instance.m_itemPaths.m_itemReturnEventRef; } }
        public static EventReference LootToastHide { get { return Instance.m_itemPaths.m_lootToastHideEventRef; } }
        public static EventReference StagecoachUpgradeEquip { get { return Instance.m_itemPaths.m_stagecoachUpgradeEquipEventRef; } }
        public static EventReference StagecoachUpgradeUnequip { get { return Instance.m_itemPaths.m_stagecoachUpgradeUnequipEventRef; } }
        public static EventReference StagecoachUpgradeUnequipPet { get { return Instance.m_itemPaths.m_stagecoachUpgradeUnequipPetEventRef; } }
        public static EventReference TrinketEquip { get { return Instance.m_itemPaths.m_trinketEquipEventRef; } }
        public static EventReference TrinketUnequip { get { return Instance.m_itemPaths.m_trinketUnequipEventRef; } }
        public static EventReference TutorialToastShow { get { return Instance.m_itemPaths.m_tutorialToastShowEventRef; } }
        public static EventReference TutorialToastHide { get { return Instance.m_itemPaths.m_tutorialToastHideEventRef; } }

        /// <summary>
        /// The main menu properties read MainMenuPaths in field order.
        /// </summary>
        public static EventReference DisclaimerClick { get { return Instance.m_mainMenuPaths.m_disclaimerClickEventRef; } }
        public static EventReference MainMenuContinueGame { get { return Instance.m_mainMenuPaths.m_mainMenuContinueGameEventRef; } }
        public static EventReference MainMenuNewGame { get { return Instance.m_mainMenuPaths.m_mainMenuNewGameEventRef; } }
        public static EventReference MainMenuOptionsMenuOpen { get { return Instance.m_mainMenuPaths.m_mainMenuOptionsMenuOpenEventRef; } }
        public static EventReference MainMenuOptionsMenuClose { get { return Instance.m_mainMenuPaths.m_mainMenuOptionsMenuCloseEventRef; } }
		/// <summary>
		/// Unlike its siblings, this property's name keeps the EventRef suffix and matches the
		/// field name apart from the m_ prefix. Callers must use this exact name.
		/// </summary>
		public static EventReference MainMenuFirstProfileCreationWipeInEventRef { get { return Instance.m_mainMenuPaths.m_mainMenuFirstProfileCreationWipeInEventRef; } }

		/// <summary>
		/// The minimap and region goal panel properties read MinimapPaths in field order.
		/// </summary>
		public static EventReference MinimapShow { get { return Instance.m_minimapPaths.m_minimapShowEventRef; } }
        public static EventReference MinimapHide { get { return Instance.m_minimapPaths.m_minimapHideEventRef; } }
        public static EventReference MinimapNodeReveal { get { return Instance.m_minimapPaths.m_minimapNodeRevealEventRef; } }
        public static EventReference MinimapRouteReveal { get { return Instance.m_minimapPaths.m_minimapRouteRevealEventRef; } }
		public static EventReference RegionGoalPanelShow { get { return Instance.m_minimapPaths.m_regionGoalPanelShowEventRef; } }
		public static EventReference RegionGoalPanelHide { get { return Instance.m_minimapPaths.m_regionGoalPanelHideEventRef; } }

        /// <summary>
        /// The node tile properties read NodeTilePaths in field order. Each engage property's name
        /// ends in NodeEngage even where the field name doesn't.
        /// </summary>
        public static EventReference NodeClickToEnter { get { return Instance.m_nodeTilePaths.m_nodeClickToEnterEventRef; } }
		public static EventReference AssistNodeEngage { get { return Instance.m_nodeTilePaths.m_assistNodeEngageEventRef; } }
		public static EventReference CacheNodeEngage { get { return Instance.m_nodeTilePaths.m_cacheNodeEngageEventRef; } }
		/// <summary>
		/// Reads m_creatureDenEngageEventRef. The property inserts "Node" that the field name
		/// lacks.
		/// </summary>
		public static EventReference CreatureDenNodeEngage { get { return Instance.m_nodeTilePaths.m_creatureDenEngageEventRef; } }
		public static EventReference CultistNodeEngage { get { return Instance.m_nodeTilePaths.m_cultistNodeEngageEventRef; } }
		public static EventReference DungeonNodeEngage { get { return Instance.m_nodeTilePaths.m_dungeonNodeEngageEventRef; } }
		public static EventReference GauntChirurgeonNodeEngage { get { return Instance.m_nodeTilePaths.m_gauntChirurgeonNodeEngageEventRef; } }
		public static EventReference HospitalNodeEngage { get { return Instance.m_nodeTilePaths.m_hospitalNodeEngageEventRef; } }
		public static EventReference MerchantNodeEngage { get { return Instance.m_nodeTilePaths.m_merchantNodeEngageEventRef; } }
		public static EventReference ResistNodeEngage { get { return Instance.m_nodeTilePaths.m_resistNodeEngageEventRef; } }

		/// <summary>
		/// Keeps the EventRef suffix in its public name and reads the single RoadEventPaths field.
		/// </summary>
		public static EventReference RouteCombatTransitionEventRef { get { return Instance.m_roadEventPaths.m_routeCombatTransitionEventRef; } }

        /// <summary>
        /// Two pass-throughs to RewardPaths.
        /// </summary>
        public static EventReference RewardWindowEmbark { get { return Instance.m_rewardPaths.m_rewardWindowEmbarkEventRef; } }
        public static EventReference RewardWindowTakeAll { get { return Instance.m_rewardPaths.m_rewardWindowTakeAllEventRef; } }

        /// <summary>
        /// The game results properties read RunPaths in field order.
        /// </summary>
        public static EventReference GameResultsCandlesTickUp { get { return Instance.m_runPaths.m_gameResultsCandlesTickUpEventRef; } }
        public static EventReference GameResultsTextPopUp { get { return Instance.m_runPaths.m_gameResultsTextPopUpEventRef; } }
        public static EventReference GameResultsListItemShow { get { return Instance.m_runPaths.m_gameResultsListItemShowEventRef; } }
        public static EventReference GameResultsListItemShowCandles { get { return Instance.m_runPaths.m_gameResultsListItemShowCandlesEventRef; } }
        public static EventReference GameResultsNoCandles { get { return Instance.m_runPaths.m_gameResultsNoCandlesEventRef; } }

        /// <summary>
        /// The shared properties read SharedPaths in field order.
        /// </summary>
        public static EventReference MinorClick { get { return Instance.m_sharedPaths.m_minorClickEventRef; } }
        public static EventReference MinorClickBack { get { return Instance.m_sharedPaths.m_minorClickBackEventRef; } }
        public static EventReference SharedBack { get { return Instance.m_sharedPaths.m_sharedBackEventRef; } }

        /// <summary>
        /// The stagecoach properties read StagecoachPaths in field order, the armor and wheel
        /// add/remove pairs first, then the two repairs.
        /// </summary>
        public static EventReference DrivingStagecoachScreenOpen { get { return Instance.m_stagecoachPaths.m_drivingStagecoachScreenOpenEventRef; } }
        public static EventReference DrivingStagecoachScreenClose { get { return Instance.m_stagecoachPaths.m_drivingStagecoachScreenCloseEventRef; } }
        public static EventReference StagecoachOverencumbered { get { return Instance.m_stagecoachPaths.m_stagecoachOverencumberedEventRef; } }
        public static EventReference StagecoachArmorPointAdded { get { return Instance.m_stagecoachPaths.m_stagecoachArmorPointAddedEventRef; } }
        public static EventReference StagecoachArmorPointRemoved { get { return Instance.m_stagecoachPaths.m_stagecoachArmorPointRemovedEventRef; } }
        public static EventReference StagecoachWheelPointAdded { get { return Instance.m_stagecoachPaths.m_stagecoachWheelPointAddedEventRef; } }
        public static EventReference StagecoachWheelPointRemoved { get { return Instance.m_stagecoachPaths.m_stagecoachWheelPointRemovedEventRef; } }
        public static EventReference StagecoachRepairArmor { get { return Instance.m_stagecoachPaths.m_stagecoachRepairArmorEventRef; } }
        public static EventReference StagecoachRepairWheel { get { return Instance.m_stagecoachPaths.m_stagecoachRepairWheelEventRef; } }

        /// <summary>
        /// The store and hospital properties read StorePaths in field order.
        /// </summary>
        public static EventReference StoreExitButton { get { return Instance.m_storePaths.m_storeExitButtonEventRef; } }
        public static EventReference HospitalExitButton { get { return Instance.m_storePaths.m_hospitalExitButtonEventRef; } }
        public static EventReference HospitalHealingTab { get { return Instance.m_storePaths.m_hospitalHealingTabEventRef; } }
        public static EventReference HospitalQuirksTab { get { return Instance.m_storePaths.m_hospitalQuirksTabEventRef; } }
        public static EventReference HospitalStoreTab { get { return Instance.m_storePaths.m_hospitalStoreTabEventRef; } }

        /// <summary>
        /// The story properties read StoryPaths in field order: the three choice interactions, then
        /// the three outcomes.
        /// </summary>
        public static EventReference StoryChoiceHover { get { return Instance.m_storyPaths.m_storyChoiceHoverEventRef; } }
        public static EventReference StoryChoiceHold { get { return Instance.m_storyPaths.m_storyChoiceHoldEventRef; } }
        public static EventReference StoryChoiceSelect { get { return Instance.m_storyPaths.m_storyChoiceSelectEventRef; } }
        public static EventReference StoryPositiveOutcome { get { return Instance.m_storyPaths.m_storyPositiveOutcomeEventRef; } }
        public static EventReference StoryNegativeOutcome { get { return Instance.m_storyPaths.m_storyNegativeOutcomeEventRef; } }
        public static EventReference StoryNeutralOutcome { get { return Instance.m_storyPaths.m_storyNeutralOutcomeEventRef; } }

        /// <summary>
        /// Two pass-throughs to TextPaths.
        /// </summary>
        public static EventReference TextLoop { get { return Instance.m_textPaths.m_textLoopEventRef; } }
        public static EventReference TextLoopQuestPositive { get { return Instance.m_textPaths.m_textLoopQuestPositiveEventRef; } }

        /// <summary>
        /// Two pass-throughs to TokenPaths.
        /// </summary>
        public static EventReference GeneralPositiveToken { get { return Instance.m_tokenPaths.m_generalPositiveTokenEventRef; } }
        public static EventReference GeneralNegativeToken { get { return Instance.m_tokenPaths.m_generalNegativeTokenEventRef; } }

        /// <summary>
        /// The torch properties read TorchPaths fields that carry no EventRef suffix. Each property
        /// name is its field name without the m_ prefix.
        /// </summary>
        public static EventReference TorchlightUp { get { return Instance.m_torchPaths.m_torchlightUp; } }
        public static EventReference TorchlightDown { get { return Instance.m_torchPaths.m_torchlightDown; } }
        public static EventReference TorchlightOut { get { return Instance.m_torchPaths.m_torchlightOut; } }
	}
}

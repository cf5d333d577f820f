/*
 * A boss definition built from CSV text. The parse callback handles only the three keys that point
 * into other libraries: boss modifiers, doom-reset hero effects and doom-reset actorless effects.
 * Init must run afterwards. It stamps each modifier's actor data with this boss as source and
 * resolves RunDataStats and the torch level group by id, falling back to the boss id. Validate
 * then checks required ids and those lookups. GetNarrationPanelOverrideConditionType maps a
 * narration event id to the map override used for its panel.
 */
using System.Collections.Generic;
using Assets.Code.Effect;
using Assets.Code.Library;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Generation.Overrides;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Torch;
using Assets.Code.UI;
using Assets.Code.Utils;

namespace Assets.Code.Boss
{
	public class BossDefinition : SerializedLibraryElement<BossDefinition>
	{
		public IReadOnlyList<BiomeType> OptionalBiomeTypes
		{
			get { return m_OptionalBiomeTypes; }
		}

		public IReadOnlyList<BossModifierDefinition> BossModifiers
		{
			get { return m_BossModifiers; }
		}

		public IReadOnlyList<string> PrerequisiteBossSelectIds
		{
			get { return m_PrerequisiteBossSelectIds; }
		}

		public IReadOnlyList<string> PrerequisiteBossVictoryIds
		{
			get { return m_PrerequisiteBossVictoryIds; }
		}

		public IReadOnlyList<string> OrderedMidNarrationIds
		{
			get { return m_OrderedMidNarrationIds; }
		}

		public IReadOnlyList<string> RecurringMidNarrationIds
		{
			get { return m_RecurringMidNarrationIds; }
		}

		public RunDataStats RunDataStats
		{
			get { return m_RunDataStats; }
		}

		public IReadOnlyList<EffectDefinition> DoomResetHeroEffects
		{
			get { return m_DoomResetHeroEffects; }
		}

		public IReadOnlyList<EffectDefinition> DoomResetActorlessEffects
		{
			get { return m_DoomResetActorlessEffects; }
		}

		public TorchLevelGroupDefinition TorchLevelGroup
		{
			get { return m_TorchLevelGroup; }
		}
		
		private const string CSV_KEY_DOOM_RESET_HERO_EFFECTS = "doom_reset_hero_effects";
		private const string CSV_KEY_DOOM_RESET_ACTORLESS_EFFECTS = "doom_reset_actorless_effects";

		private List<BiomeType> m_OptionalBiomeTypes;
		public readonly BiomeType m_SelectBiomeType;

		public readonly BiomeType m_EndBiomeType;

		public readonly int m_SelectLimit;
		public readonly int m_VictoryLimit;

		private readonly List<BossModifierDefinition> m_BossModifiers;

		private readonly List<string> m_PrerequisiteBossSelectIds;
		private readonly List<string> m_PrerequisiteBossVictoryIds;

		public readonly string m_PrefabSubdirectoryId;
		public readonly string m_IntroNarrationId;

		private readonly List<string> m_OrderedMidNarrationIds;
		private readonly List<string> m_RecurringMidNarrationIds;

		public readonly string m_OutroNarrationId;

		/// <summary>
		/// Lookup key for RunDataStats in Init. When it is null, the boss's own id is used instead.
		/// </summary>
		public readonly string m_RunDataStatsId;
		private RunDataStats m_RunDataStats;

		private List<EffectDefinition> m_DoomResetHeroEffects;
		private List<EffectDefinition> m_DoomResetActorlessEffects;

		/// <summary>
		/// Lookup key for the torch level group in Init. When it is null, the boss's own id is used
		/// instead.
		/// </summary>
		public readonly string m_TorchLevelGroupId;
		private TorchLevelGroupDefinition m_TorchLevelGroup;

		public readonly int m_AcademicsHonorariumLimit;

		public readonly bool m_IsRunGoalGenerating;

		/// <summary>
		/// When isLibraryDependent is false, the three library-backed keys are marked found without
		/// parsing, so their lists stay empty. When it is true, their cells are resolved against
		/// the modifier and effect libraries.
		/// </summary>
		public BossDefinition(string id, string csvText, bool isLibraryDependent) : base(id)
		{
			m_OptionalBiomeTypes = new List<BiomeType>();
			m_BossModifiers = new List<BossModifierDefinition>();
			m_PrerequisiteBossSelectIds = new List<string>();
			m_PrerequisiteBossVictoryIds = new List<string>();
			m_OrderedMidNarrationIds = new List<string>();
			m_RecurringMidNarrationIds = new List<string>();
			m_DoomResetHeroEffects = new List<EffectDefinition>();
			m_DoomResetActorlessEffects = new List<EffectDefinition>();
			// The callback reports whether it consumed a key. Any key outside the switch returns
			// false.
			CsvUtils.ParseText(csvText, m_Id, this, true, (key, cells) =>
			{
				bool foundValueForKey = false;

				switch (key)
				{
					case "boss_modifiers":
						// Marking the key found without parsing accepts the row while skipping
						// lookups in libraries that may not be loaded yet.
						if (isLibraryDependent)
						{
							foundValueForKey = BossModifierParse.ParseCellsIntoBossModifiers(cells, GetType(), id, m_BossModifiers);
						}
						else
						{
							foundValueForKey = true;
						}
						break;
					
					case CSV_KEY_DOOM_RESET_HERO_EFFECTS:
						if (isLibraryDependent)
						{
							foundValueForKey = EffectParse.ParseCellsIntoEffects(cells, GetType(), id, m_DoomResetHeroEffects);
						}
						else
						{
							foundValueForKey = true;
						}
						break;
					case CSV_KEY_DOOM_RESET_ACTORLESS_EFFECTS:
						if (isLibraryDependent)
						{
							foundValueForKey = EffectParse.ParseCellsIntoEffects(cells, GetType(), id, m_DoomResetActorlessEffects);
						}
						else
						{
							foundValueForKey = true;
						}
						break;
				}

				return foundValueForKey;
			});
		}

		/// <summary>
		/// Reads from the run-data-stats and torch libraries, so it must run after they load.
		/// Validate depends on it having run, because Validate checks the references resolved here.
		/// </summary>
		public void Init()
		{
			foreach (BossModifierDefinition bossModifierDef in m_BossModifiers)
			{
				// ActorData is created in BossModifierDefinition.Init, so each modifier must be
				// initialised before this line or ActorData is null. This sets the source of the
				// modifier's effects and buffs to this boss.
				bossModifierDef.ActorData.SetSourceOfChildren(SourceType.BOSS, m_Id);
			}

			// A failed lookup leaves the field null. Validate reports it only when an explicit id
			// was given; a failed fallback to the boss id passes silently.
			m_RunDataStats = LibraryRunDataStats.Instance.GetLibraryElement(m_RunDataStatsId ?? m_Id);
			m_TorchLevelGroup = LibraryTorchLevelGroup.Instance.GetLibraryElement(m_TorchLevelGroupId ?? m_Id);
		}

		/// <summary>
		/// Checks run in order: intro, then outro, then either mid list. An id listed in more than
		/// one place gets the first match. A null or empty id, or an id in no list, returns NONE.
		/// </summary>
		public MapOverrideConditionType GetNarrationPanelOverrideConditionType(string eventId)
		{
			if (!eventId.IsNullOrEmpty())
			{
				if (m_IntroNarrationId == eventId)
				{
					return MapOverrideConditionType.NOTHING_THEN_INTRO;
				}
				if (m_OutroNarrationId == eventId)
				{
					return MapOverrideConditionType.OUTRO_THEN_INTRO;
				}
				if (OrderedMidNarrationIds.Contains(eventId) || RecurringMidNarrationIds.Contains(eventId))
				{
					return MapOverrideConditionType.NOTHING_THEN_LORE;
				}
			}

			return MapOverrideConditionType.NONE;
		}

		/// <summary>
		/// Checks every rule instead of stopping at the first failure, so one pass logs every
		/// problem. Returns true only if all checks pass.
		/// </summary>
		public override bool Validate()
		{
			bool isValid = true;

			if (m_PrefabSubdirectoryId.IsNullOrEmpty())
			{
				ValidationCheckUtils.LogValidationFail("BossDefinition: [" + m_Id + "] is missing a m_PrefabSubdirectoryId]");
				isValid = false;
			}

			if (m_IntroNarrationId.IsNullOrEmpty())
			{
				ValidationCheckUtils.LogValidationFail("BossDefinition: [" + m_Id + "] is missing a m_IntroNarrationId]");
				isValid = false;
			}

			if (m_RunDataStatsId != null && m_RunDataStats == null)
			{
				ValidationCheckUtils.LogValidationFail("BossDefinition: " + m_Id + " has invalid RunDataStats " + m_RunDataStatsId + "]");
				isValid = false;
			}
			
			if (m_TorchLevelGroupId != null && m_TorchLevelGroup == null)
			{
				ValidationCheckUtils.LogValidationFail("BossDefinition: " + m_Id + " has invalid TorchLevelGroup " + m_TorchLevelGroupId + "]");
				isValid = false;
			}

			return isValid;
		}
	}
}

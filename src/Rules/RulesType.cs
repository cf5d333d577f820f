/*
 * Defines the fixed set of rules kinds as instances of a custom enum, each binding a resource name
 * to a rules class and a factory that builds that class from text. RulesManager casts resource
 * names to these instances and stores each created object under m_RulesClassType, so GetRules<T>
 * finds it by typeof(T).
 */
using System;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using Assets.Code.Combat;
using Assets.Code.Profile;
using Assets.Code.Run;
using Assets.Code.Story;
using Assets.Code.Game;
using Assets.Code.Tutorial;
using Assets.Code.Affinity;
using Assets.Code.AltarOfHope;
using Assets.Code.Score;

namespace Assets.Code.Rules
{
    public class RulesType : CustomEnum<RulesType>
    {
		[StaticInitializer]
		public static readonly RulesType COMBAT = new RulesType("combat", typeof(CombatRules), (rulesText) => { return new CombatRules(rulesText); });
		public static readonly RulesType DRIVING = new RulesType("driving", typeof(DrivingRules), (rulesText) => { return new DrivingRules(rulesText); });
		public static readonly RulesType HERO = new RulesType("hero", typeof(HeroRules), (rulesText) => { return new HeroRules(rulesText); });
		public static readonly RulesType INVENTORY = new RulesType("inventory", typeof(InventoryRules), (rulesText) => { return new InventoryRules(rulesText); });
		public static readonly RulesType PROFILE = new RulesType("profile", typeof(ProfileRules), (rulesText) => { return new ProfileRules(rulesText); });
		public static readonly RulesType STORY = new RulesType("story", typeof(StoryRules), (rulesText) => { return new StoryRules(rulesText); });
		public static readonly RulesType AFFINITY = new RulesType("affinity", typeof(AffinityRules), (rulesText) => { return new AffinityRules(rulesText); });
		public static readonly RulesType RUN = new RulesType("run", typeof(RunRules), (rulesText) => { return new RunRules(rulesText); });
		public static readonly RulesType TUTORIAL = new RulesType("tutorial", typeof(TutorialRules), (rulesText) => { return new TutorialRules(rulesText); });
		public static readonly RulesType STAGE_COACH = new RulesType("stage_coach", typeof(StageCoachRules), (rulesText) => { return new StageCoachRules(rulesText); });
		public static readonly RulesType ALTAR_OF_HOPE = new RulesType("altar_of_hope", typeof(AltarOfHopeRules), (rulesText) => { return new AltarOfHopeRules(rulesText); });
		public static readonly RulesType SCORE = new RulesType("score", typeof(ScoreRules), (rulesText) => { return new ScoreRules(rulesText); });

		/// <summary>
		/// Must be the type the factory creates; otherwise GetRules for this type finds an object
		/// of another class and its as cast returns null.
		/// </summary>
		public readonly Type m_RulesClassType;
		/// <summary>
		/// Takes the resource's data string and returns a new rules object each time it is invoked.
		/// </summary>
		public readonly Func<string, IRules> m_CreateRulesLambda;

		public static int COUNT { get => GetInstanceCount(); }

		/// <summary>
		/// Private, so the static fields above are the only instances.
		/// </summary>
		private RulesType(string name, Type rulesClassType,  Func<string, IRules> createRulesLambda) : base(name)
		{
			m_RulesClassType = rulesClassType;
			m_CreateRulesLambda = createRulesLambda;
		}

	}
}

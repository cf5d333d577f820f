using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Code.ActOut;
using Assets.Code.AI;
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Bark;
using Assets.Code.Buff;
using Assets.Code.Campaign;
using Assets.Code.Combat;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Combat.Events;
using Assets.Code.Condition;
using Assets.Code.Dot;
using Assets.Code.Effect;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Loading;
using Assets.Code.Locale;
using Assets.Code.Loot;
using Assets.Code.Resource;
using Assets.Code.Rules;
using Assets.Code.Run;
using Assets.Code.Skill;
using Assets.Code.Skill.Events;
using Assets.Code.Source;
using Assets.Code.Stress;
using Assets.Code.Token;
using Assets.Code.Utils;
using Assets.Code.Utils.Interfaces;
using Game.Tests.Actors;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;
using static UnityPlayer.StartAssets;

namespace Game.Tests.Combat
{
    /// <summary>
    /// The systems a battle reads, as the installer leaves them before data is loaded: every rules
    /// sheet (combat rules from the given text), every library empty, and a campaign with an empty
    /// roster. Actors are added from stats and class text the way the libraries parse their files.
    /// Everything is torn down again on Dispose.
    /// </summary>
    internal sealed class BattleScope : IDisposable
    {
        private readonly GameObject m_Systems = new GameObject("BattleScope");
        private readonly InstalledRules m_Rules;
        private readonly List<ActorInstance> m_Actors = new List<ActorInstance>();
        private readonly List<ResourceActor> m_Resources = new List<ResourceActor>();
        private readonly List<ResourceZoomInSkill> m_Skills = new List<ResourceZoomInSkill>();
        private readonly List<BattleTeams> m_Teams = new List<BattleTeams>();
        private uint m_NextGuid = 1;
        private readonly List<Battle> m_Battles = new List<Battle>();
        private GameManager m_GameManager;

        public BattleScope(string combatRules)
        {
            m_Rules = new InstalledRules(RulesType.GetInstances().Select(type => type.m_CreateRulesLambda(type == RulesType.COMBAT ? combatRules : "")).ToArray());
            foreach (Type type in typeof(ActorInstance).Assembly.GetTypes().Where(ActorSystems.IsLibrary))
            {
                Component library = m_Systems.AddComponent(type);
                type.GetMethod("PreInit").Invoke(library, null);
            }
            CampaignBhv campaign = m_Systems.AddComponent<CampaignBhv>();
            typeof(SingletonMonoBehaviour<CampaignBhv>).GetField("s_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, campaign);
            Set(campaign, "m_Roster", new Roster());
            // A run that has not started yet: its manager exists, as the run system holds it.
            RunBhv run = m_Systems.AddComponent<RunBhv>();
            typeof(SingletonMonoBehaviour<RunBhv>).GetField("s_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, run);
            Set(run, "m_RunManager", new RunManager());
            Set(run, "m_AffinityManager", new Assets.Code.Affinity.AffinityManager());
            Set(run, "m_RunValues", new RunValues());
            // The run starts its stress manager at PreLoad.
            var stress = new StressManager();
            stress.InitPreLoad();
            Set(run, "m_StressManager", stress);
        }

        // A stats sheet parsed and added under its id.
        private static void AddStats(string id, string stats)
        {
            var actorDataStats = new ActorDataStats(id, stats);
            actorDataStats.Init(id);
            Library<string, ActorDataStats>.Instance.AddLibraryElement(actorDataStats);
        }

        /// <summary>Adds a class with the given stats sheet and class sheet, and its resource.</summary>
        public ResourceActor AddClass(string classId, string stats, string classSheet = "")
        {
            AddStats(classId, stats);
            var actorDataClass = new ActorDataClass(classId, classSheet);
            actorDataClass.Init(classId);
            Library<string, ActorDataClass>.Instance.AddLibraryElement(actorDataClass);

            var resource = ScriptableObject.CreateInstance<ResourceActor>();
            resource.name = classId;
            m_Resources.Add(resource);
            return resource;
        }

        /// <summary>Adds a class and an actor of it; its resource names the given death class and starting skill.</summary>
        public uint AddActor(string classId, string stats, string classSheet = "", ResourceActor deathClass = null, ResourceSkillBase skill = null)
        {
            ResourceActor resource = AddClass(classId, stats, classSheet);
            resource.m_DeathClassResource = deathClass;
            if (skill != null) resource.m_StartingCombatSkills.Add(skill);
            uint guid = m_NextGuid++;
            ((LibraryActors)Library<uint, ActorInstance>.Instance).CreateActorInstance(guid, resource, null, null);
            ActorInstance actor = Library<uint, ActorInstance>.Instance.GetLibraryElement(guid);
            m_Actors.Add(actor);
            return actor.m_ActorGuid;
        }

        /// <summary>Adds a buff parsed from its sheet, with its stats sheet under the same id.</summary>
        public BuffDefinition AddBuff(string id, string buffSheet, string stats)
        {
            AddStats(id, stats);
            var buff = new BuffDefinition(id, buffSheet);
            buff.Init();
            buff.PostLibraryLoadInit();
            Library<string, BuffDefinition>.Instance.AddLibraryElement(buff);
            return buff;
        }

        /// <summary>Adds a dot parsed from its sheet and the one effect it names.</summary>
        public DotDefinition AddDot(string id, string dotSheet, string effectId, string effectSheet)
        {
            var effect = new EffectDefinition(effectId, effectSheet);
            effect.Init();
            Library<string, EffectDefinition>.Instance.AddLibraryElement(effect);
            effect.PostInit();
            var dot = new DotDefinition(id, dotSheet);
            dot.Init();
            Library<string, DotDefinition>.Instance.AddLibraryElement(dot);
            return dot;
        }

        /// <summary>Adds a skill parsed from its sheet, with its stats sheet under the same id; returns its resource.</summary>
        public ResourceZoomInSkill AddSkill(string id, string skillSheet, string stats)
        {
            AddStats(id, stats);
            var skill = new ActorDataSkill(id, skillSheet);
            skill.Init(id);
            Library<string, ActorDataSkill>.Instance.AddLibraryElement(skill);
            var resource = ScriptableObject.CreateInstance<ResourceZoomInSkill>();
            resource.name = id;
            m_Skills.Add(resource);
            return resource;
        }

        public ConditionDefinition AddCondition(string id, string sheet)
        {
            var condition = new ConditionDefinition(id, sheet);
            Library<string, ConditionDefinition>.Instance.AddLibraryElement(condition);
            return condition;
        }

        /// <summary>The actors join the party as the roster adds heroes: idle first, then in the party.</summary>
        public void JoinParty(params uint[] guids)
        {
            var entries = (List<RosterEntry>)typeof(Roster).GetField("m_Entries", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(SingletonMonoBehaviour<CampaignBhv>.Instance.Roster);
            foreach (uint guid in guids)
            {
                var entry = new RosterEntry(Library<uint, ActorInstance>.Instance.GetLibraryElement(guid).ActorDataId, guid);
                entry.SetRosterStatus(RosterStatusType.IDLE);
                entry.SetRosterStatus(RosterStatusType.PARTY);
                entries.Add(entry);
            }
        }

        public BattleTeams CreateTeams(params uint[][] teams)
        {
            var parameters = new BattleTeams.Parameters { m_TeamParameters = new List<BattleTeams.Parameters.TeamParameters>() };
            foreach (uint[] guids in teams)
            {
                var team = new BattleTeams.Parameters.TeamParameters { m_TeamSize = BattleTeams.DEFAULT_TEAM_SIZE };
                team.m_Guids.AddRange(guids);
                parameters.m_TeamParameters.Add(team);
            }
            var battleTeams = new BattleTeams();
            battleTeams.Create(parameters, null);
            m_Teams.Add(battleTeams);
            return battleTeams;
        }

        /// <summary>
        /// Starts a battle as CombatBhv does, on a run whose combat scenario has started loading and
        /// whose managers are up, in a combat scene booted straight away (the debug boot, which saves
        /// nothing), under the given configuration sheet. Every team's actors take player input.
        /// </summary>
        public Battle StartBattle(uint[] heroes, uint[] enemies, int ambushTeamIndex = -1, string configuration = "")
        {
            RunBhv run = SingletonMonoBehaviour<RunBhv>.Instance;
            m_GameManager = new GameManager();
            Set(run, "m_GameManager", m_GameManager);
            Set(run, "m_BarkManager", new BarkManager());
            Set(run, "m_LootManager", new LootManager());
            Set(run, "m_ActOutManager", new ActOutManager());
            var scenario = new CombatScenarioData(new[] { new BattleConfigurationDefinition("fight", configuration) }, 0, null, "", new uint[0], CombatSource.DEBUG);
            Set(scenario, "m_IsLoadStarted", true);
            Set(run, "m_CurrentCombatScenarioData", scenario);
            TalbeVikSceneManagerBhv scenes = m_Systems.AddComponent<TalbeVikSceneManagerBhv>();
            typeof(SingletonMonoBehaviour<TalbeVikSceneManagerBhv>).GetField("s_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, scenes);
            Set(scenes, "<StartingSceneName>k__BackingField", "combat");
            // The actor resources as the addressable database finds them once its locations are loaded.
            Singleton<AddressableReferencesManager>.Create();
            var locations = m_Resources.ToDictionary(resource => resource.name, resource => StandInCatalog.Register(resource.name, resource));
            Set(Singleton<ResourceDatabaseActors>.Create(), "m_ResourceLocationDictionary", locations);

            var parameters = new BattleTeams.Parameters { m_TeamParameters = new List<BattleTeams.Parameters.TeamParameters>() };
            foreach (uint[] guids in new[] { heroes, enemies })
            {
                var team = new BattleTeams.Parameters.TeamParameters { m_TeamSize = BattleTeams.DEFAULT_TEAM_SIZE };
                team.m_Guids.AddRange(guids);
                parameters.m_TeamParameters.Add(team);
            }
            m_Battles.Add(new Battle(new BattleParameters(parameters, new BattleTurnOrder.Parameters { m_AmbushTeamIndex = ambushTeamIndex }, null)));
            return m_Battles[0];
        }

        /// <summary>
        /// The battle loaded from the given save, as CombatBhv loads it. The saved one is no longer
        /// run but stays until Dispose, since ending it would destroy the enemies the save names.
        /// </summary>
        public Battle LoadBattle(Newtonsoft.Json.Linq.JToken save)
        {
            m_Battles.Add(new Battle(save));
            return m_Battles[m_Battles.Count - 1];
        }

        /// <summary>The current actor picks the skill, then its target, as the player's clicks do.</summary>
        public static void UseSkill(Battle battle, string skillId, uint target)
        {
            EventSkillSelectionChanged.Trigger(true, battle.CurrentActorGuid, skillId, true, false);
            EventSelectActor.Trigger(target, true);
        }

        /// <summary>
        /// Runs the battle until the given number of turns reached skill selection and returns whose
        /// they were. After onTurn(turn number), a turn that chose no skill and target and queued no
        /// state is passed, as the player's pass button does.
        /// </summary>
        public List<uint> PlayTurns(Battle battle, int count, Action<int> onTurn = null)
        {
            var actors = new List<uint>();
            for (int frame = 0; actors.Count < count && frame < 1000; ++frame)
            {
                battle.Update();
                if (battle.CurrentBattleState == BattleState.IN_TURN_SELECT && battle.NextBattleState == null)
                {
                    onTurn?.Invoke(actors.Count);
                    actors.Add(battle.CurrentActorGuid);
                    if (battle.NextBattleState == null && !Library<uint, ActorInstance>.Instance.GetLibraryElement(battle.CurrentActorGuid).GetIsSelectionComplete())
                    {
                        EventBattlePass.Trigger(battle.CurrentActorGuid);
                    }
                }
            }
            return actors;
        }

        public void Dispose()
        {
            m_Battles.ForEach(battle => battle.Destroy(null));
            m_GameManager?.Destroy();
            SingletonMonoBehaviour<RunBhv>.Instance.StressManager.Destroy();
            Singleton<ResourceDatabaseActors>.Instance?.TeardownSingleton();
            Singleton<AddressableReferencesManager>.Instance?.TeardownSingleton();
            StandInCatalog.Clear();
            foreach (BattleTeams teams in m_Teams)
            {
                teams.Destroy(null);
            }
            foreach (ActorInstance actor in m_Actors)
            {
                actor.Destroy();
                // Destroy leaves this one listening (ActorInstance.RemoveEventListeners misses it).
                EventManager.RemoveListener((Action<EventActorRemove>)Delegate.CreateDelegate(typeof(Action<EventActorRemove>), actor, "HandleEventActorRemove"));
            }
            foreach (ISingletonTeardown system in m_Systems.GetComponents<Component>().OfType<ISingletonTeardown>())
            {
                system.TeardownSingleton();
            }
            UnityEngine.Object.DestroyImmediate(m_Systems);
            foreach (UnityEngine.Object resource in m_Resources.Concat<UnityEngine.Object>(m_Skills))
            {
                UnityEngine.Object.DestroyImmediate(resource);
            }
            m_Rules.Dispose();
        }
    }

    /// <summary>
    /// A BattleScope for each test, with no speed roll (the order follows the stats alone), the
    /// rules' extra-turn speed penalty, crit damage multipliers by crit score (one crit source
    /// gives score 1) and one extra turn of a crit dot.
    /// </summary>
    public abstract class BattleTestBase : CombatTestBase, IDisposable
    {
        private protected readonly BattleScope m_Scope;

        // Built in the constructor, after the base has filled the game's tables.
        protected BattleTestBase() => m_Scope = new BattleScope("m_TurnOrderSpeedRollRangeMin,0\nm_TurnOrderSpeedRollRangeMax,0\nm_TurnOrderSpeedRollPerExtraAction,4\nm_CritDamageMultiplications,1,2,3\nm_CritDotExtraDuration,1\n");

        public void Dispose() => m_Scope.Dispose();

        protected static ActorInstance Actor(uint guid) => Library<uint, ActorInstance>.Instance.GetLibraryElement(guid);

        // The class data gives each class its number of turns in a round.
        protected static string Stats(float speed, float tieBreaker = 0, int turns = 1) =>
            $"key_map,speed,speed_tie_breaker,speed_number_of_turns,health_max\nadd_stats,{speed},{tieBreaker},{turns},10\n";
    }

    public class BattleTurnOrderTests : BattleTestBase
    {
        [Fact]
        public void RoundOrdersTurnsBySpeedThenTieBreakerThenTeamOrderAndExtraTurnsComeLaterByTheRulesPenalty()
        {
            uint a = m_Scope.AddActor("a", Stats(3));
            uint b = m_Scope.AddActor("b", Stats(7));
            uint c = m_Scope.AddActor("c", Stats(5));
            uint d = m_Scope.AddActor("d", Stats(5, tieBreaker: 2));
            uint e = m_Scope.AddActor("e", Stats(7));
            uint f = m_Scope.AddActor("f", Stats(10, turns: 2));
            Battle battle = m_Scope.StartBattle(new[] { a, b }, new[] { c, d, e, f });

            // The second turn of "f" rolls at 10 - 4 = 6.
            Assert.Equal(new[] { f, b, e, f, d, c, a }, m_Scope.PlayTurns(battle, 7));
            Assert.Equal(1, battle.CurrentRound);
        }

        [Fact]
        public void AmbushedTeamActsLastInTheFirstRoundOnly()
        {
            uint hero = m_Scope.AddActor("hero", Stats(9));
            uint enemy = m_Scope.AddActor("enemy", Stats(1));
            Battle battle = m_Scope.StartBattle(new[] { hero }, new[] { enemy }, BattleTeams.HERO_TEAM_INDEX);

            Assert.Equal(new[] { enemy, hero, hero, enemy }, m_Scope.PlayTurns(battle, 4));
            Assert.Equal(2, battle.CurrentRound);
        }

        [Fact]
        public void AddedAndRemovedTurnsChangeTheRestOfTheRound()
        {
            uint a = m_Scope.AddActor("a", Stats(9));
            uint b = m_Scope.AddActor("b", Stats(5));
            uint c = m_Scope.AddActor("c", Stats(1));
            Battle battle = m_Scope.StartBattle(new[] { a, c }, new[] { b });

            // As the add and remove turn effects raise them.
            List<uint> turns = m_Scope.PlayTurns(battle, 4, turn =>
            {
                if (turn == 0)
                {
                    EventBattleAddTurn.Trigger(c, 1, false, false);  // right after a
                    EventBattleAddTurn.Trigger(a, 1, true, false);   // at the end of the round
                    EventBattleRemoveTurn.Trigger(b, 1);
                }
                else if (turn == 1)
                {
                    EventBattleAddTurn.Trigger(b, 1, false, false);  // refused during c's extra turn
                }
            });

            Assert.Equal(new[] { a, c, c, a }, turns);
            Assert.Equal(1, battle.CurrentRound);
        }

        [Fact]
        public void SavedBattleResumesItsRoundAtTheSavedTurn()
        {
            uint a = m_Scope.AddActor("a", Stats(9));
            uint b = m_Scope.AddActor("b", Stats(5));
            uint c = m_Scope.AddActor("c", Stats(1));
            Battle battle = m_Scope.StartBattle(new[] { a, c }, new[] { b });
            Newtonsoft.Json.Linq.JToken save = null;
            m_Scope.PlayTurns(battle, 2, turn => save = turn == 1 ? battle.ToJson() : null); // saved in b's turn

            Battle loaded = m_Scope.LoadBattle(save);

            Assert.Equal(new[] { b, c, a }, m_Scope.PlayTurns(loaded, 3));
            Assert.Equal(2, loaded.CurrentRound);
        }

        [Fact]
        public void DeathClassRemovesTheActorsTurnsUnlessItsDataKeepsOrAddsThem()
        {
            uint knight = m_Scope.AddActor("knight", Stats(9));
            uint imp = m_Scope.AddActor("imp", Stats(7), deathClass: m_Scope.AddClass("corpse", Stats(0, turns: 0)));
            uint brute = m_Scope.AddActor("brute", Stats(5), deathClass: m_Scope.AddClass("shade", Stats(0), "m_DeathClassRemovesTurns,false\n"));
            uint ghoul = m_Scope.AddActor("ghoul", Stats(3), deathClass: m_Scope.AddClass("wraith", Stats(0, turns: 0), "m_DeathClassAddsTurn,true\n"));
            uint archer = m_Scope.AddActor("archer", Stats(1));
            Battle battle = m_Scope.StartBattle(new[] { knight, archer }, new[] { imp, brute, ghoul });

            // The knight's turn kills all three enemies.
            var turns = m_Scope.PlayTurns(battle, 7, turn =>
            {
                if (turn == 0)
                {
                    foreach (uint enemy in new[] { imp, brute, ghoul })
                    {
                        Actor(enemy).ApplyHealthDamage(10f, false, false, Actor(knight), DeathType.SKILL, SourceType.SKILL);
                    }
                }
            });

            // The corpse loses its turn, the shade keeps it, the wraith loses its own and takes one at once.
            // In round 2 each class has the turns its data gives: none for the corpse and the wraith.
            Assert.Equal(new[] { knight, ghoul, brute, archer, knight, archer, brute }, turns);
            Assert.Equal(2, battle.CurrentRound);
            Assert.Equal(new[] { "corpse", "shade", "wraith" }, new[] { imp, brute, ghoul }.Select(guid => Actor(guid).ActorDataId));
        }
    }

    public class BuffTests : BattleTestBase
    {
        [Fact]
        public void RoundEndBuffAddsItsStatsForOneRoundThenExpires()
        {
            uint slow = m_Scope.AddActor("slow", Stats(1));
            uint fast = m_Scope.AddActor("fast", Stats(5));
            BuffDefinition haste = m_Scope.AddBuff("haste", "m_DurationType,round_end\nm_DurationAmount,1\n", "key_map,speed\nadd_stats,10\n");
            Actor(slow).BuffContainer.Add(haste, false, SourceType.SKILL_BUFF, null, fast);
            Assert.Equal(11f, Actor(slow).GetClampedStatValue(ActorStatType.SPEED));

            Battle battle = m_Scope.StartBattle(new[] { slow }, new[] { fast });

            // The end of round 1 ticks the buff down, so round 2 is ordered without it.
            Assert.Equal(new[] { slow, fast, fast, slow }, m_Scope.PlayTurns(battle, 4));
            Assert.Equal(0, Actor(slow).BuffContainer.GetNumberOfInstances());
            Assert.Equal(1f, Actor(slow).GetClampedStatValue(ActorStatType.SPEED));
        }

        [Fact]
        public void DescriptionOfABuffWithEffectsAndAVisibleTokenIgnoreShowsTheIgnore()
        {
            Library<string, TokenIgnoreDefinition>.Instance.AddLibraryElement(new TokenIgnoreDefinition("past_guard", "m_IgnoredTokenTypes,guard\nm_IsVisible,true\n"));
            var effects = new ActorDataEffects("keen", "");
            effects.Init("keen");
            Library<string, ActorDataEffects>.Instance.AddLibraryElement(effects);
            BuffDefinition keen = m_Scope.AddBuff("keen", "token_ignores,past_guard\n", "key_map,speed\nadd_stats,1\n");

            Assert.Contains(Localization.Instance.GetString("effect_tooltip_ignore_token"), BuffDescription.GetDescription(new[] { keen }, false));
        }

        [Fact]
        public void ConditionsScaleASubStatMultiplierOnANumberStatToAPercent()
        {
            // The bleed multiplier is 0.1 scaled by its sub-stat's 1: 0.2. The line's text needs a loaded language, so its entry is read.
            BuffDefinition venom = m_Scope.AddBuff("venom", "", "key_map,dot_effect_value_dealt_change\nmultiply_stats,0.1\nsub_stat,dot_effect_value_dealt_change,bleed,,1\n");
            Dictionary<string, BuffDescription.ActorCombinedBuffStat<ActorStatType>> Dict() => new Dictionary<string, BuffDescription.ActorCombinedBuffStat<ActorStatType>>();
            var subMult = Dict();
            typeof(BuffDescription).GetMethod("ProcessStatContainer", BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(typeof(ActorStatType))
                .Invoke(null, new object[] { venom, SourceType.SKILL, null, 0, true, Dict(), Dict(), Dict(), subMult, venom.ActorDataStats.StatContainer, true, new List<string>() });

            Assert.Equal(20f, subMult.Values.Single().value, 3);
        }

        [Fact]
        public void ExternalBuffWithBundledDotDurationsAndAnotherStatIsDescribedWhole()
        {
            BuffDefinition steady = m_Scope.AddBuff("steady", "", "key_map,speed\nadd_stats,1\nsub_stat,dot_extra_duration_dealt,bleed,1\nsub_stat,dot_extra_duration_dealt,blight,1\n");

            Assert.Equal(BuffDescription.GetDescription(steady, false), BuffDescription.GetDataExternalBuffsDescription(new DataExternalBuffs("trinket", "buffs,steady\n")));
        }
    }

    public class DotTests : BattleTestBase
    {
        [Theory]
        [InlineData(false, new[] { 8f, 6f, 6f })]    // two turns of bleed
        [InlineData(true, new[] { 8f, 6f, 4f })]     // a crit lasts the rules' extra turn longer
        public void BleedDealsItsDamageAtEachOfTheTargetsTurnStarts(bool isCrit, float[] hpAfterEachTurn)
        {
            uint target = m_Scope.AddActor("target", "key_map,speed,health_max\nadd_stats,1,10\n");
            uint source = m_Scope.AddActor("source", "key_map,speed,health_max\nadd_stats,2,10\n");
            m_Scope.CreateTeams(new[] { target }, new[] { source });
            DotDefinition bleed = m_Scope.AddDot("bleed", "m_Type,bleed\nm_DurationType,performer_turn_start\nm_DurationAmount,2\neffects,bleed_hit\n", "bleed_hit", "m_HealthDamageAmount,2\n");
            ActorInstance targetActor = Library<uint, ActorInstance>.Instance.GetLibraryElement(target);
            ActorInstance sourceActor = Library<uint, ActorInstance>.Instance.GetLibraryElement(source);

            targetActor.DotContainer.Add(bleed, false, isCrit, SourceType.SKILL, null, sourceActor);

            var hp = new List<float>();
            foreach (float _ in hpAfterEachTurn)
            {
                targetActor.OnStartTurn(target, BattleTeams.HERO_TEAM_INDEX, BattleTurnType.TURN, false);
                hp.Add(targetActor.HpRaw);
            }
            Assert.Equal(hpAfterEachTurn, hp);
            Assert.Equal(0, targetActor.DotContainer.GetNumberOfInstances());
        }
    }

    public class AiTests : CombatTestBase, IDisposable
    {
        private readonly BattleScope m_Scope;
        private readonly List<UnityEngine.Object> m_Assets = new List<UnityEngine.Object>();

        public AiTests() => m_Scope = new BattleScope("");

        public void Dispose()
        {
            foreach (UnityEngine.Object asset in m_Assets)
            {
                UnityEngine.Object.DestroyImmediate(asset);
            }
            m_Scope.Dispose();
        }

        // The graph asset's serialized data: nodes, their port connections and the fields they hold.
        private Assets.Code.RedNodes.RedNode Node(AiGraph graph, Type nodeType, params (string field, object value)[] fields)
        {
            var node = (Assets.Code.RedNodes.RedNode)ScriptableObject.CreateInstance(nodeType);
            node.name = nodeType.Name + graph.m_Nodes.Count;
            foreach (var (field, value) in fields) Set(node, field, value);
            graph.m_Nodes.Add(node);
            m_Assets.Add(node);
            return node;
        }

        private static void Connect(Assets.Code.RedNodes.RedNode from, string port, Assets.Code.RedNodes.RedNode to)
        {
            Set(from.GetPort(port), "m_ConnectedNodes", new[] { to });
        }

        private ResourceZoomInSkill Skill(string id)
        {
            var skill = ScriptableObject.CreateInstance<ResourceZoomInSkill>();
            skill.name = id;
            m_Assets.Add(skill);
            return skill;
        }

        [Theory]
        [InlineData(10f, "attack")] // unhurt: the condition fails
        [InlineData(4f, "heal")]    // below half health
        public void AiGraphPicksTheSkillOfTheBranchItsConditionTakes(float hp, string expectedSkill)
        {
            uint guid = m_Scope.AddActor("ai_enemy", "key_map,speed,health_max\nadd_stats,1,10\n");
            m_Scope.CreateTeams(new uint[0], new[] { guid });
            ActorInstance actor = Library<uint, ActorInstance>.Instance.GetLibraryElement(guid);
            actor.ApplyHealthDamage(10f - hp, false, false, actor, DeathType.SKILL, SourceType.SKILL);
            m_Scope.AddCondition("is_hurt", "m_ConditionType,health_percent\nm_ConditionActorType,PERFORMER\nm_ConditionNumberType,LESS_THAN\nm_ConditionNumber,0.5\n");

            AiGraph graph = ScriptableObject.CreateInstance<AiGraph>();
            m_Assets.Add(graph);
            var start = Node(graph, typeof(Assets.Code.RedNodes.StartNode));
            var isHurt = Node(graph, typeof(AiRunner).Assembly.GetType("Assets.Code.AI.PerformerConditionDefinitionNode"), ("m_ConditionId", "is_hurt"));
            var heal = Node(graph, typeof(SelectSkillNode), ("m_Skill", Skill("heal")));
            var attack = Node(graph, typeof(SelectSkillNode), ("m_Skill", Skill("attack")));
            var end = Node(graph, typeof(Assets.Code.RedNodes.EndNode));
            Connect(start, Assets.Code.RedNodes.RedNode.PORTNAME_OUT, isHurt);
            Connect(isHurt, Assets.Code.RedNodes.RedNode.PORTNAME_OUT, heal);
            Connect(isHurt, ConditionDefinitionNode.PORTNAME_FAILED, attack);
            Connect(heal, Assets.Code.RedNodes.RedNode.PORTNAME_OUT, end);
            Connect(attack, Assets.Code.RedNodes.RedNode.PORTNAME_OUT, end);

            var selected = new List<string>();
            Action<EventSkillSelectionChanged> listener = e => selected.Add(e.m_ActorGuid == guid ? e.m_SkillId : "other");
            EventManager.AddListener(listener);
            try
            {
                var runner = new AiRunner(guid);
                runner.SetAi(graph);
                // One skill each update; the end node after it starts the graph again.
                runner.Update();
                runner.Update();
            }
            finally
            {
                EventManager.RemoveListener(listener);
            }

            Assert.Equal(new[] { expectedSkill, expectedSkill }, selected);
        }
    }

    public class SkillResolutionTests : BattleTestBase
    {
        [Theory]
        [InlineData(0f, 0, 7f)]  // no crit: the skill's 3 damage
        [InlineData(1f, 1, 4f)]  // sure crit, score 1: 3 x 2
        public void SkillDamageReachesTheTargetAndCritsUseTheRulesMultiplier(float critChance, int expectedCrits, float expectedTargetHp)
        {
            ResourceZoomInSkill strike = m_Scope.AddSkill("strike", "launch_ranks,1,2,3,4\ntarget_ranks,1,2,3,4\n", $"key_map,health_damage,crit_chance\nadd_stats,3,{critChance}\n");
            uint performer = m_Scope.AddActor("attacker", Stats(2), skill: strike);
            uint target = m_Scope.AddActor("target", Stats(1));
            Battle battle = m_Scope.StartBattle(new[] { performer }, new[] { target });
            var crits = new List<int>();
            Action<EventSkillFinalizeResults> listener = e => crits.Add(e.m_ActorResults.Count(r => r.IsCrit));
            EventManager.AddListener(listener);
            try
            {
                m_Scope.PlayTurns(battle, 2, turn => { if (turn == 0) BattleScope.UseSkill(battle, "strike", target); });
            }
            finally
            {
                EventManager.RemoveListener(listener);
            }

            Assert.Equal(new[] { expectedCrits }, crits);
            Assert.Equal(expectedTargetHp, Actor(target).HpRaw);
        }

        [Fact]
        public void MultiHitDamagingSkillFailsValidationWhenItsTargetConditionedIgnoreNamesATypeMultiHitsMayNotIgnore()
        {
            m_Scope.AddCondition("target_hurt", "m_ConditionType,health_percent\nm_ConditionActorType,TARGET\nm_ConditionNumberType,LESS_THAN\nm_ConditionNumber,0.5\n");
            Library<string, TokenIgnoreDefinition>.Instance.AddLibraryElement(new TokenIgnoreDefinition("past_crit", "m_IgnoredTokenTypes,crit\nall_conditions,target_hurt\n"));
            m_Scope.AddSkill("sweep", "launch_ranks,1\ntarget_ranks,1,2\nm_IsMultiHit,true\ntoken_ignores,past_crit\n", "key_map,health_damage\nadd_stats,3\n");

            Assert.False(Library<string, ActorDataSkill>.Instance.GetLibraryElement("sweep").Validate());
        }
    }

    public class BattleConditionsTests : BattleTestBase
    {
        // A hero and an enemy; a class marked battle complete no longer counts as standing in its team.
        private (uint hero, uint enemy) Teams(bool heroDone = false, bool enemyDone = false) =>
            (m_Scope.AddActor("hero", Stats(2), heroDone ? "m_IsBattleComplete,true\n" : ""), m_Scope.AddActor("enemy", Stats(1), enemyDone ? "m_IsBattleComplete,true\n" : ""));

        // The turns played and the result the battle announced when it ended, if it did.
        private (List<uint> turns, BattleResult result) Play(Battle battle, int turns, Action<int> onTurn = null)
        {
            BattleResult result = null;
            Action<EventBattleResult> listener = e => result = e.m_BattleResult;
            EventManager.AddListener(listener);
            try
            {
                return (m_Scope.PlayTurns(battle, turns, onTurn), result);
            }
            finally
            {
                EventManager.RemoveListener(listener);
            }
        }

        [Theory]
        [InlineData(false, true, true)]  // only the heroes stand: won
        [InlineData(true, false, false)] // only the enemies stand: over, not won
        [InlineData(true, true, true)]   // nobody stands: over and counted complete (NoTeamBattleCondition)
        public void BattleEndsWhenAtMostOneTeamIsLeftAndTheEnemyStandingMeansNotWon(bool heroDone, bool enemyDone, bool expectedComplete)
        {
            var (hero, enemy) = Teams(heroDone, enemyDone);

            var (turns, result) = Play(m_Scope.StartBattle(new[] { hero }, new[] { enemy }), 1);

            Assert.Empty(turns); // it ends before the first turn
            Assert.Equal(expectedComplete, result.IsFightComplete);
        }

        [Fact]
        public void RoundLimitFromTheConfigurationEndsTheBattleUnwon()
        {
            var (hero, enemy) = Teams();

            var (turns, result) = Play(m_Scope.StartBattle(new[] { hero }, new[] { enemy }, configuration: "m_RoundLimit,2\n"), 3);

            Assert.Equal(new[] { hero, enemy }, turns); // round 2 ends it before its first turn
            Assert.False(result.IsFightComplete);
        }

        [Fact]
        public void RetreatEndsTheBattleUnwon()
        {
            var (hero, enemy) = Teams();
            m_Scope.JoinParty(hero); // the retreat's penalties fall on the party

            // Raised in the hero's turn, as Battle.AttemptRetreat does when its roll succeeds.
            var (turns, result) = Play(m_Scope.StartBattle(new[] { hero }, new[] { enemy }), 2, turn => EventBattleRetreat.Trigger(false));

            Assert.Equal(new[] { hero }, turns);
            Assert.True(result.m_IsRetreat);
            Assert.False(result.IsFightComplete);
        }

        [Fact]
        public void AdditionalBattleNamedByItsIdIsTheOneRolled()
        {
            var extra = new BattleConfigurationDefinition("extra", "m_EnemyActors,enemy\n");
            var main = new BattleConfigurationDefinition("main", "m_EnemyActors,enemy\nm_AdditionalBattleConfigurationId,extra\n");
            Library<string, BattleConfigurationDefinition>.Instance.AddLibraryElement(extra);
            Library<string, BattleConfigurationDefinition>.Instance.AddLibraryElement(main);
            main.PostInit();

            Assert.True(main.HasAdditionalBattle);
            Assert.Same(extra, main.RollAdditionalBattleConfiguration());
        }
    }

    public class ActOutTests : BattleTestBase
    {
        // A hero's act out that snaps at the friend it targets, only while the hero is hurt.
        [Theory]
        [InlineData(0f, false)] // unhurt: its condition fails, though it has an effect to apply
        [InlineData(6f, true)]  // below half health
        public void AnActOutWithAnEffectToApplyCanApplyOnlyWhenItsConditionsHold(float damage, bool expected)
        {
            var effect = new EffectDefinition("snap", "m_HealthDamageAmount,1\n");
            effect.Init();
            Library<string, EffectDefinition>.Instance.AddLibraryElement(effect);
            effect.PostInit();
            m_Scope.AddCondition("is_hurt", "m_ConditionType,health_percent\nm_ConditionActorType,PERFORMER\nm_ConditionNumberType,LESS_THAN\nm_ConditionNumber,0.5\n");
            var snapping = new ActOutDefinition("snapping", "m_Type,banter\nm_ActorType,SELF\nm_Chance,1\neffects,snap\nall_conditions,is_hurt\n");
            uint hero = m_Scope.AddActor("hero", Stats(1));
            uint friend = m_Scope.AddActor("friend", Stats(1));
            Actor(hero).ApplyHealthDamage(damage, false, false, Actor(hero), DeathType.SKILL, SourceType.SKILL);

            var element = new ActOutQueueElement(hero, friend, new SourceDefinition<ActOutDefinition>(snapping, SourceType.DEBUG, "test"));
            element.CalculateApplyEffects();

            Assert.NotEmpty(element.AppliedEffectsOutputs.SelectMany(output => output.EffectInstancesToApply));
            Assert.Equal(expected, element.GetCanApply());
        }
    }

    public class TeamPositionTests : BattleTestBase
    {
        // A lineup of a, b, a locked c and d: d moves two slots toward the front, past the locked c, and lands in b's slot.
        [Fact]
        public void AnActorMovingTowardTheFrontPastALockedOneTakesTheSlotItAimedAt()
        {
            uint[] guids = { m_Scope.AddActor("a", Stats(1)), m_Scope.AddActor("b", Stats(1)), m_Scope.AddActor("c", Stats(1)), m_Scope.AddActor("d", Stats(1)) };
            List<ActorInstance> lineup = guids.Select(Actor).ToList();
            ActorTeamPositionCalculation.SetActorTeamPositions(lineup, true, false);
            typeof(ActorInstance).GetField("m_IsLockedInTeamPosition", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(lineup[2], true);
            lineup[3].MoveTeamPosition(-2, null, 0);

            List<ActorInstance> sorted = ActorTeamPositionCalculation.SortActorsByTargetTeamPositions(lineup);

            Assert.Equal(new[] { "a", "d", "c", "b" }, sorted.Select(actor => actor.ActorDataId));
        }
    }
}

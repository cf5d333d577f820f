using System;
using Assets.Code.Game;
using Assets.Code.Run;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests.Start
{
    public class CombatStartTests
    {
        private readonly ITestOutputHelper m_out;
        public CombatStartTests(ITestOutputHelper output) => m_out = output;

        [Fact]
        public void DevDrive()
        {
            string[] seen = StartHarness.Run<DevCombatPlayer>(frames: 3000, option: "drive");
            foreach (string s in seen) m_out.WriteLine(s);
        }

        [Fact]
        public void DevCombat()
        {
            string[] seen = StartHarness.Run<DevCombatPlayer>(frames: 1500);
            foreach (string s in seen) m_out.WriteLine(s);
        }
    }

    public class DevCombatPlayer : StartedPlayer
    {
        private static object Get(object o, string f) => o?.GetType().GetField(f, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.GetValue(o);
        private int m_step;
        private GameModeType m_last;
        private string m_lastState;
        private bool m_listening;

        private void Awake()
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => Seen.Add("loaded " + scene.name + " frame " + Time.frameCount);
            Application.logMessageReceived += (message, stack, type) =>
            {
                if (type == LogType.Error || type == LogType.Exception) Seen.Add(type + ": " + message + (type == LogType.Exception ? "\n" + stack : ""));
            };
        }

        private void Update()
        {
            if (m_last != GameModeMgr.CurrentMode) { m_last = GameModeMgr.CurrentMode; Seen.Add("mode " + m_last?.GetName()); }
            if (Time.frameCount % 100 == 0) Seen.Add("frame " + Time.frameCount + " changing " + Singleton<GameModeMgr>.Instance.IsChangingState());
            if (Assets.Code.Combat.CombatBhv.HasInstance())
            {
                if (!m_listening)
                {
                    m_listening = true;
            Assets.Code.Events.EventManager.AddListener<Assets.Code.Skill.Events.EventSkillFinalizeResults>(e => Seen.Add("skill results " + e.m_ActorResults.Count));
            Assets.Code.Events.EventManager.AddListener<Assets.Code.Actor.Events.EventSkillSelectionChanged>(e => Seen.Add("skill selected " + e.m_SkillId + " by " + e.m_ActorGuid + " " + e.m_IsSelected));
            Assets.Code.Events.EventManager.AddListener<Assets.Code.Combat.Events.EventBattleResult>(e => Seen.Add("result complete " + e.m_BattleResult.IsFightComplete));
                }
                var cb = Assets.Code.Combat.CombatBhv.Instance;
                var cp = FindObjectOfType<Assets.Code.Combat.Presentation.CombatPresentationBhv>();
                string st = "battle " + cb.CurrentBattleState + " actor " + cb.GetCurrentActor()?.ActorDataId + " round " + cb.CurrentRound + " hp " + string.Join(",", System.Linq.Enumerable.Select(Assets.Code.Actor.LibraryActors.LibraryActorsInstance.GetLibraryElements(), a => a.ActorDataId + ":" + a.HpRaw));
                var current = cb.GetCurrentActor();
                if (cb.CurrentBattleState == Assets.Code.Combat.BattleState.IN_TURN_SELECT && current != null && current.TeamIndex == 0)
                {
                    if (current.SelectedSkillId != "strike")
                    {
                        foreach (var b in FindObjectsOfType<Assets.Code.UI.SelectableSkillButton>())
                            if (b.SkillId == "strike") { Click(b.transform); Seen.Add("clicked strike"); }
                    }
                    else
                    {
                        foreach (var a in Assets.Code.Actor.LibraryActors.LibraryActorsInstance.GetLibraryElements())
                            if (a.TeamIndex == 1 && Assets.Code.UI.Managers.CombatUiBhv.Instance.GetActorInfo(a.ActorGuid) != null) { Click(Assets.Code.UI.Managers.CombatUiBhv.Instance.GetActorInfo(a.ActorGuid).GetHitboxObj().transform); Seen.Add("clicked " + a.ActorDataId); }
                    }
                }
                if (st != m_lastState) { m_lastState = st; Seen.Add("f" + Time.frameCount + " " + st); foreach (var ca in FindObjectsOfType<Assets.Code.Combat.CombatActorBhv>()) { var m = ca.GetActiveMesh(); Seen.Add("  " + ca.name + " mesh " + m?.name + " scene " + m?.scene.name + " roots " + (m == null ? -1 : m.scene.rootCount) + " sorter " + (ca.DepthSorter != null)); } }
            }
            if (GameModeMgr.CurrentMode == GameModeType.RESULTS)
            {
                var lootScreen = FindObjectOfType<Assets.Code.UI.Controllers.LootUiControllerBhv>();
                if (lootScreen != null && Time.frameCount % 10 == 0) { Click(lootScreen.transform.Find("TakeAllButton")); Seen.Add("take all, gold " + Assets.Code.Run.RunBhv.Instance.PlayerInventory.GetItemQty(Assets.Code.Library.Library<string, Assets.Code.Item.ItemDefinition>.Instance.GetLibraryElement("gold"))); }
            }
            if (GameModeMgr.CurrentMode != GameModeType.MAIN_MENU || Singleton<GameModeMgr>.Instance.IsChangingState()) return;
            var screen = FindObjectOfType<MainMenuUiScreenBhv>();
            switch (m_step++)
            {
                case 0: break;
                case 1: Click(screen.transform.Find("gdprDirector/ContinueButton")); break;
                case 2: Click(screen.transform.Find("disclaimerDirector/DisclaimerButton")); break;
                case 3 when Option == "drive": Click(screen.transform.Find("newGameButton")); break;
                case 3:
                    TextBasedEditorPrefs.SetString(TextBasedEditorPrefsBaseType.RUN_TEST_GAME_MODE, "COMBAT");
                    TextBasedEditorPrefs.SetString(TextBasedEditorPrefsBaseType.HERO_PARTY, "hero_a,hero_b");
                    TextBasedEditorPrefs.SetString(TextBasedEditorPrefsBaseType.BATTLE_TEST_BATTLE_CONFIGURATION, "road_fight");
                    TextBasedEditorPrefs.SetString(TextBasedEditorPrefsBaseType.BATTLE_TEST_COMBAT_ARENA, "combat_arena_road");
                    SingletonMonoBehaviour<RunBhv>.Instance.SetNextRunStartType(RunStartType.MAIN_MENU_NEW_RUN);
                    Singleton<GameModeMgr>.Instance.SetMode(GameModeType.COMBAT);
                    break;
            }
        }
    }
}

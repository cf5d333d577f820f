using System.Linq;
using Assets.Code.Actor;
using Assets.Code.Affinity;
using Assets.Code.Campaign;
using Assets.Code.Game;
using Assets.Code.Inn;
using Assets.Code.Run;
using Assets.Code.UI;
using Assets.Code.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// Relationships at embark through the start: on the embark to Coast each pair of the party's heroes (hero_e, the
    /// fifth, among them) rolls a relationship (its leaning level's tag chances: relationship.Group.csv's `bond`); embark
    /// is refused while one is unapplied; each is applied by its button (the relationship test scene plays it), then the
    /// party embarks. In Coast's first battle the two heroes of each pair have its buff (their dots dealt last a turn
    /// longer, once for each relationship); at Coast's inn the relationships are cleared. No sound of the embark's, the
    /// battles' or the sub-screens' is found unset on the way.
    /// </summary>
    public class RelationshipStartTests
    {
        [Fact]
        public void RelationshipsRolledAtEmbarkAreAppliedByTheirButtonsActInTheNextBattleAndClearAtTheNextInn()
        {
            Assert.Equal(new[]
            {
                "embark: 6 relationships rolled", "embark refused", "applied: bond x6",
                "battle: bond x6, dots dealt hero_a 3, hero_b 3, hero_c 3, hero_e 3",
                "inn: relationships 0, previous bond x6",
            }, StartHarness.Run<RelationshipPlayer>(frames: 30000).Where(s => new[] { "embark", "applied:", "battle:", "inn:", "unset" }.Any(s.StartsWith)));
        }
    }

    // Coast's player, noting the relationships at the embark (first the embark button clicked, and refused), in the first
    // battle after it and at the next inn, where it quits; it notes any sound found unset in combat, at the embark or on a
    // sub-screen.
    public class RelationshipPlayer : CoastPlayer
    {
        private int m_step;
        private bool m_battleSeen;

        private void Awake() => Application.logMessageReceived += (message, stack, type) =>
        {
            string at = new[] { "BattleInfoUiBhv", "PassTurnButtonBhv", "RelationshipTestPresentation", "EmbarkRelationshipBtnBhv", "SubScreenCollectionBhv" }.Where(stack.Contains).OrderBy(stack.IndexOf).FirstOrDefault();
            if (message.Contains("Invalid EventReference") && at != null) Seen.Add("unset sound: " + at);
        };

        protected override bool QuitsAfterStops => false;

        // The party picked with the roster's fifth hero (hero_e, reserve_hero.Group.csv) first; hero_d waits in reserve.
        protected override int FirstPicked => 4;

        private static AffinityManager Affinity => RunBhv.Instance.AffinityManager;

        private static string Relationships() => string.Join(", ", Affinity.GetConnectionsWithRelationships().GroupBy(c => c.GetCurrentRelationship().m_Id).Select(g => g.Key + " x" + g.Count()));

        // The party's heroes' dots dealt's extra duration (the bond's buff).
        private static string Dots() => string.Join(", ", CampaignBhv.Instance.Roster.GetPartyActors().OrderBy(a => a.ActorDataId)
            .Select(a => a.ActorDataId + " " + a.GetClampedStatValue(ActorStatType.DOT_EXTRA_DURATION_DEALT)));

        protected override bool RelationshipsApplied()
        {
            var embark = FindObjectOfType<EmbarkUiBhv>();
            switch (m_step)
            {
                case 0:
                    var rolled = FindObjectsOfType<EmbarkRelationshipBtnBhv>().Where(b => b.HasAffinityRelationship() && !b.IsApplied()).ToArray();
                    if (rolled.Length == 0 || rolled.Any(b => !b.GetComponent<UnityEngine.UI.Button>().interactable)) return false;
                    Seen.Add($"embark: {rolled.Length} relationships rolled");
                    Click(embark.transform.Find("mouseEmbarkBtn"));
                    m_wait = 30;
                    m_step++;
                    return false;
                case 1:
                    // The embark button takes no click while a relationship is unapplied: the party is still at the embark.
                    if (GameModeMgr.CurrentMode == GameModeType.EMBARK && !embark.transform.Find("mouseEmbarkBtn").GetComponent<UnityEngine.UI.Button>().interactable) Seen.Add("embark refused");
                    m_step++;
                    return false;
                case 2:
                    if (!base.RelationshipsApplied()) return false;
                    Seen.Add("applied: " + Relationships());
                    m_step++;
                    return true;
            }
            return base.RelationshipsApplied();
        }

        protected override void Update()
        {
            base.Update();
            if (m_step < 3 || !Singleton<GameModeMgr>.HasInstance() || Singleton<GameModeMgr>.Instance.IsChangingState()) return;
            if (GameModeMgr.CurrentMode == GameModeType.COMBAT && !m_battleSeen)
            {
                m_battleSeen = true;
                Seen.Add("battle: " + Relationships() + ", dots dealt " + Dots());
            }
            if (GameModeMgr.CurrentMode == GameModeType.INN && InnBhv.Instance.GetInnState() == InnState.WAIT_ON_PLAYER)
            {
                var previous = Enumerable.Range(0, Affinity.GetNumberOfConnections()).Select(i => Affinity.GetConnectionAtIndex(i).GetPreviousRelationship()?.m_Id).GroupBy(id => id);
                Seen.Add($"inn: relationships {Affinity.GetConnectionsWithRelationships().Count}, previous " + string.Join(", ", previous.Select(g => g.Key + " x" + g.Count())));
                Application.Quit();
            }
        }
    }
}

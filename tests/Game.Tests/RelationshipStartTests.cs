using System.Linq;
using Assets.Code.Affinity;
using Assets.Code.Game;
using Assets.Code.Run;
using Assets.Code.UI;
using Assets.Code.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests.Start
{
    public class RelationshipStartTests
    {
        [Fact]
        public void Debug()
        {
            string[] seen = StartHarness.Run<RelationshipPlayer>(frames: 8000, option: "next region");
            System.IO.File.WriteAllLines("/tmp/h56/seen.txt", seen);
            Assert.Contains("driving in Farm", seen);
        }
    }

    public class RelationshipPlayer : InnPlayer
    {
        private int m_frames;
        private void Start()
        {
            NoteErrors(() => GameModeMgr.CurrentMode == GameModeType.EMBARK);
        }

        protected override void InMode(GameModeType mode)
        {
            if (mode == GameModeType.EMBARK) { var e = FindObjectOfType<EmbarkUiBhv>(); Seen.Add($"inmode applied {e.HasRelationshipsApplied} applying {e.IsApplying} exiting " + typeof(EmbarkUiBhv).GetField("m_exiting", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(e)); }
            base.InMode(mode);
        }

        protected override bool RelationshipsApplied()
        {
            if (++m_frames % 50 == 0)
            {
                var embark = FindObjectOfType<EmbarkUiBhv>();
                AffinityManager affinity = RunBhv.Instance.AffinityManager;
                Seen.Add($"embark ui {embark != null} applied {embark?.HasRelationshipsApplied} applying {embark?.IsApplying} connections {affinity.GetNumberOfConnections()} buttons "
                    + string.Join(",", FindObjectsOfType<EmbarkRelationshipBtnBhv>().Select(b => $"{b.HasAffinityRelationship()}/{b.GetComponent<UnityEngine.UI.Button>().interactable}"))
                    + " pending " + affinity.GetHasConnectionWithPendingRelationship() + " test " + (Assets.Code.Affinity.Presentation.RelationshipTestPresentation.Instance != null)
                    + " showing " + Assets.Code.Affinity.Presentation.RelationshipTestPresentation.Instance?.IsShowing
                    + " co " + (typeof(Assets.Code.Affinity.Presentation.AffinityPresentationBhv).GetField("m_CoroutineAffinityTest", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Assets.Code.Affinity.Presentation.AffinityPresentationBhv.Instance) != null)
                    + " pop " + Assets.Code.UI.PopTextManager.Instance.IsPopTextDisplaying(true) + " bark " + Assets.Code.Bark.BarkSpawnerSingleton.Instance.GetIsBarkSpawned()
                    + " loading " + (typeof(Assets.Code.Affinity.Presentation.RelationshipTestPresentation).GetField("m_AreActorsLoading", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Assets.Code.Affinity.Presentation.RelationshipTestPresentation.Instance)));
            }
            bool applied = base.RelationshipsApplied();
            if (applied && m_frames % 50 == 0)
            {
                var embark = FindObjectOfType<EmbarkUiBhv>();
                Seen.Add("exiting " + typeof(EmbarkUiBhv).GetField("m_exiting", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(embark)
                    + " next " + Singleton<GameModeMgr>.Instance.GetNextMode() + " changing " + Singleton<GameModeMgr>.Instance.IsChangingState()
                    + " mouse " + embark.transform.Find("mouseEmbarkBtn").gameObject.activeInHierarchy + "/" + embark.transform.Find("mouseEmbarkBtn").GetComponent<UnityEngine.UI.Button>().interactable);
            }
            return applied;
        }
    }
}

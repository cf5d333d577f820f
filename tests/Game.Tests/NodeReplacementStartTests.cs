using System.Linq;
using Assets.Code.Bark;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Inn;
using Assets.Code.Inn.Presentation;
using Assets.Code.Item;
using Assets.Code.Map;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Run;
using Assets.Code.UI.Items;
using Assets.Code.UI.Banter;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Tooltips;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// A node replacement through the start: the `hound` (a pet, Excel/pet.Group.csv) carries the run data `hound`
    /// (Excel/node_replacement.Group.csv: its replacement `hound_nose`, hero story stops become caches). Got from the first inn's
    /// store and put on the coach, it is in the run's data when Farm is chosen, so Farm's map is generated with a cache where its
    /// hero story stop stands (as the minimap shows); the coach reaches the cache, and leaving it the replacement's forced bark
    /// shows. The driving HUD's pet icon's tooltip (the hound's description) names the replacement.
    /// </summary>
    public class NodeReplacementStartTests
    {
        [Fact]
        public void ThePetsNodeReplacementPutsACacheInPlaceOfFarmsHeroStoryStopAndItsBarkShowsOnLeavingIt()
        {
            Assert.Equal(new[]
            {
                "exit code 0", "quit", "hound on the coach", "Farm's stops: Gate, Cache, Hospital, Inn", "reached Cache in Farm", "left Cache in Farm",
                "bark bark_node_exit_cache_replace_hound_nose: \"The hound dug this up where the old tale was.\"", "pet tooltip: Hero story stops become Cache stops",
            }, StartHarness.Run<NodeReplacementPlayer>(frames: 9000).Where(s => !s.StartsWith("mode ") && !s.StartsWith("driving in ")
                && s is not ("results shown" or "inn waits on the player" or "next region Farm")));
        }
    }

    // The inn's player on to Farm: at the first inn, once it waits on the player, it gets the hound from the store (a double click),
    // opens the stagecoach tab, double-clicks the hound in the inventory onto the coach and confirms; then it picks Farm and drives
    // on. It notes Farm's stops as the minimap shows them, the stops reached and left in Farm, and the first bark shown after
    // leaving the cache (its key and text); then it hovers the HUD's pet icon, notes its tooltip's replacement line and quits.
    // Errors logged in Farm are noted.
    public class NodeReplacementPlayer : InnPlayer
    {
        private int m_houndStep;
        private bool m_stopsNoted, m_cacheLeft, m_barkNoted;

        protected override bool NextRegion => true;
        protected override bool DrivesOn => true;

        private static bool InFarm => RunBhv.ActiveBiome == BiomeType.FARM;

        private void Awake()
        {
            NoteErrors(() => InFarm);
            EventManager.AddListener<EventReachedNode>(evt => { if (InFarm && evt.m_NodeType != NodeType.GATE) Seen.Add($"reached {evt.m_NodeType.GetName()} in Farm"); });
            EventManager.AddListener<EventExecuteNodeCompleted>(evt =>
            {
                if (!InFarm || evt.m_NodeType == NodeType.GATE) return;
                Seen.Add($"left {evt.m_NodeType.GetName()} in Farm");
                m_cacheLeft |= evt.m_NodeType == NodeType.CACHE;
            });
        }

        protected override void Drive()
        {
            if (InFarm && !m_stopsNoted)
            {
                // The minimap's stops, a row at a time from the region's start to its inn.
                var icon = MapMgrBhv.Instance.GetMinimapMgr().GetMinimapRow(MapMgrBhv.Instance.GetCurrentBiomeIndex(), 0).GetMinimapIcons()[0];
                var stops = new System.Collections.Generic.List<string> { icon.GetNodeType().GetName() };
                while (icon.GetNodeType() != NodeType.INN) stops.Add((icon = icon.NextRowIcon).GetNodeType().GetName());
                Seen.Add("Farm's stops: " + string.Join(", ", stops));
                m_stopsNoted = true;
            }
            if (m_barkNoted)
            {
                string tooltip = string.Join("\n", FindObjectsOfType<TooltipCanvasElementBhv>().Select(t => t.GetComponentInChildren<TMPro.TextMeshProUGUI>().text));
                Seen.Add("pet tooltip: " + string.Join(" / ", tooltip.Split('\n').Where(l => l.Contains("become"))));
                Application.Quit();
                return;
            }
            BarkInstanceBhv bark = m_cacheLeft ? FindObjectOfType<BarkInstanceBhv>() : null;
            if (bark != null)
            {
                string key = bark.GetComponent<DataContextBhv>().GetStringValue("bark_text");
                Seen.Add($"bark {key}: \"{Assets.Code.Locale.Localization.Instance.GetString(key)}\"");
                // The driving HUD's pet icon hovered: its tooltip, the hound's description.
                ExecuteEvents.Execute(FindObjectOfType<DrivingPetIconBhv>().GetComponentInChildren<TextTooltipBhv>().gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
                m_barkNoted = true;
                return;
            }
            base.Drive();
        }

        protected override void InMode(GameModeType mode)
        {
            if (mode != GameModeType.INN || m_houndStep > 5 || InnBhv.Instance.GetInnState() != InnState.WAIT_ON_PLAYER) { base.InMode(mode); return; }
            Transform tabs = FindObjectOfType<InnPresentationBhv>().transform.Find("SubScreens/Buttons");
            switch (m_houndStep++)
            {
                // The sub-screens' tabs: the store's, then the stagecoach's.
                case 0: Click(tabs.GetChild(4).Find("Button")); break;
                case 1:
                    var store = FindObjectOfType<InnStoreUiBhv>();
                    if (store == null || store.IsAnimating || store.ItemContainerBhv.GetElementCount() == 0) { m_houndStep--; break; }
                    Transform hound = Enumerable.Range(0, store.ItemContainerBhv.GetElementCount()).Select(store.ItemContainerBhv.GetElement)
                        .First(i => ItemUtils.IsValid(i.Item) && i.Item.GetItemDefinition().m_id == "hound").transform;
                    Click(hound);
                    Click(hound);
                    break;
                case 2: Click(tabs.GetChild(2).Find("Button")); break;
                case 3:
                    StageCoachConfigUiBhv sheet = CommonUiBhv.Instance.FindStageCoachSheetInstance();
                    if (sheet == null || sheet.IsAnimating || FindObjectOfType<InnStoreUiBhv>() != null) { m_houndStep--; break; }
                    Transform item = FindObjectsOfType<PlayerInventoryItemBhv>().First(i => i.Item?.GetItemDefinition().m_id == "hound").transform;
                    Click(item);
                    Click(item);
                    break;
                case 4:
                    // The pet can't be unequipped: its equip is confirmed.
                    var confirm = FindObjectOfType<ConfirmationDialogBhv>();
                    if (confirm == null) { m_houndStep--; break; }
                    Click(confirm.transform.Find("ConfirmButton"));
                    break;
                case 5:
                    if (!RunBhv.Instance.StageCoach.GetSlotInventory(ItemSlotType.PET).GetValidItems().Any(i => i.GetItemDefinition().m_id == "hound")) { m_houndStep--; break; }
                    Seen.Add("hound on the coach");
                    break;
            }
        }
    }
}

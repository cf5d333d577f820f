using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Actor;
using Assets.Code.Campaign.Events;
using Assets.Code.Events;
using Assets.Code.Game.Events;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Map;
using Assets.Code.Map.Generation;
using Assets.Code.Run;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Story;
using Assets.Code.Utils;
using UnityEngine;
using Xunit;
using Keys = UnityEngine.InputSystem.Key;

namespace Game.Tests.Start
{
    /// <summary>
    /// Forest's stops through the start: the first inn's Forest card embarked on, the stagecoach drives through the five stops
    /// Forest's generation places (the watch tower first, the oasis late) and enters each: the cache's loot is taken into the
    /// inventory; the road store sells a bandage for its cost and refuses the next when the gold is short; the watch tower's
    /// scouting reveals the stops ahead on the minimap; the chirurgeon's story cuts the hero who chooses it, and the oasis's
    /// refreshes the party. One run, shared by the tests (each checks its stop's notes).
    /// </summary>
    public class ForestStopsStartTests
    {
        private static string[] Run => StartHarness.Shared<ForestStopsPlayer>(16000);

        // The notes of one stop, "<stop>: ...", in order.
        private static string[] Notes(string stop) => Run.Where(n => n.StartsWith(stop + ": ")).Select(n => n.Substring(stop.Length + 2)).ToArray();

        // The cache's loot (a bandage, one draw of forest_supplies) is taken into the inventory; the run quits once the five stops
        // are done.
        [Fact]
        public void TheCachesLootIsTakenIntoTheInventory()
        {
            Assert.Equal("quit", Run[1]);
            Assert.Equal(new[] { "bandages {0}", "bandages {1}" }, Numbered(Notes("Cache")));
        }

        // The store's exit prompt is hidden until Backspace is held. Its stock is two draws of forest_supplies; a bandage costs 2
        // gold: the party's 2 buy one, and the next is refused; the store's sounds heard for each.
        [Fact]
        public void TheRoadStoreSellsAnItemForItsCostAndRefusesOneWhenTheGoldIsShort()
        {
            Assert.Equal(new[] { "exit prompt hidden", "Backspace held, exit prompt shown", "stock bandage, bandage; gold 2, bandages {0}", "bought: gold 0, bandages {1}, heard purchase", "refused, insufficient funds: gold 0, bandages {1}", "done, heard insufficientFunds" },
                Numbered(Notes("Store")));
        }

        // The stops after the watch tower up to the inn, none shown before, its scouting reveals.
        [Fact]
        public void TheWatchTowerRevealsTheStopsAheadOnTheMinimap()
        {
            Assert.Equal(new[] { "stops ahead revealed 0 of 5", "stops ahead revealed 5 of 5" }, Notes("WatchTower"));
        }

        // The chirurgeon's story cuts the hero who chooses it for 4 health; the others are as they were.
        [Fact]
        public void TheChirurgeonsStoryCutsTheHeroWhoChoosesIt()
        {
            var (before, after) = Health("GauntChirurgeon");
            string cut = Assert.Single(before.Keys.Where(h => after[h] != before[h]));
            Assert.Equal((before[cut].health - 4, before[cut].max), after[cut]);
        }

        // The oasis's story refreshes every hero of the party: 5 more max health (until the next inn), the health kept in proportion.
        [Fact]
        public void TheOasissStoryRaisesThePartysMaxHealth()
        {
            var (before, after) = Health("Oasis");
            Assert.All(before, hero => Assert.Equal(((int)Math.Round(hero.Value.health * (hero.Value.max + 5) / (double)hero.Value.max), hero.Value.max + 5), after[hero.Key]));
        }

        // The party's health noted at a stop and once it is done: each hero's health and max health.
        private static (Dictionary<string, (int health, int max)>, Dictionary<string, (int health, int max)>) Health(string stop)
        {
            string[] notes = Notes(stop);
            Assert.Equal(2, notes.Length);
            Dictionary<string, (int, int)> Party(string note) =>
                note.Split(", ").Select(h => h.Split(' ', '/')).ToDictionary(h => h[0], h => (int.Parse(h[1]), int.Parse(h[2])));
            return (Party(notes[0]), Party(notes[1]));
        }

        // The bandage counts of the notes replaced by {0}, {1}... from the first seen on.
        private static string[] Numbered(string[] notes)
        {
            int first = -1;
            return notes.Select(n => System.Text.RegularExpressions.Regex.Replace(n, @"bandages (\d+)", m =>
            {
                int count = int.Parse(m.Groups[1].Value);
                if (first < 0) first = count;
                return "bandages {" + (count - first) + "}";
            })).ToArray();
        }
    }

    // The inn's player on to Forest, driving on through its stops: it notes each stop reached and done (the inventory's bandages
    // at the cache; the minimap's revealed stops ahead at the watch tower; the party's health at the oasis and the chirurgeon);
    // at the store it notes the stock, the gold and the bandages, buys the first item left (a double click), tries the next,
    // and closes the store; at a story it holds the button of the hero offered the choice until it is chosen, then lets go. It
    // quits once the five stops are done.
    public class ForestStopsPlayer : InnPlayer
    {
        protected override bool NextRegion => true;
        protected override string Region => "Forest";
        protected override bool DrivesOn => true;

        private int m_storeStep, m_stopsDone;
        private StoryChoiceButtonBhv m_held;

        private void Awake()
        {
            EventManager.AddListener<EventReachedNode>(evt => Note(evt.m_NodeType));
            EventManager.AddListener<EventExecuteNodeCompleted>(evt =>
            {
                Note(evt.m_NodeType);
                if (new[] { NodeType.CACHE, NodeType.STORE, NodeType.WATCH_TOWER, NodeType.OASIS, NodeType.GAUNT_CHIRURGEON }.Contains(evt.m_NodeType) && ++m_stopsDone == 5)
                    StopsDone();
            });
            EventManager.AddListener<EventPurchaseInsufficientFunds>(evt => Seen.Add("Store: refused, insufficient funds: " + Purse()));
        }

        // The five stops done: the run ends (a subclass goes on).
        protected virtual void StopsDone() => Application.Quit();

        private void Note(NodeType type)
        {
            if (type == NodeType.CACHE) Seen.Add("Cache: bandages " + Bandages());
            else if (type == NodeType.WATCH_TOWER) Seen.Add("WatchTower: stops ahead revealed " + RevealedAhead());
            else if (type == NodeType.OASIS || type == NodeType.GAUNT_CHIRURGEON) Seen.Add(type.GetName() + ": " + Party());
        }

        protected override void Update()
        {
            base.Update();
            if (!CommonUiBhv.HasInstance()) return;
            if (CommonUiBhv.Instance.IsDrivingStoreActive) Store();
            else if (CommonUiBhv.Instance.IsStoryScreenActive) ChooseStory(ref m_held);
        }

        private void Store()
        {
            UiScreenBhv screen = CommonUiBhv.Instance.GetActiveStoreInstance();
            var store = screen.GetComponent<StoreUiBhv>();
            if (screen.IsAnimating || !CommonUiBhv.Instance.IsInventoryActive) return;
            var items = Enumerable.Range(0, store.ItemContainerBhv.GetElementCount()).Select(store.ItemContainerBhv.GetElement).Where(e => ItemUtils.IsValid(e.Item)).ToList();
            switch (m_storeStep++)
            {
                // The hold-to-exit prompt, before and as Backspace (HoldExitMenu) is held; let go before the hold is done.
                case 0: Seen.Add("Store: exit prompt " + Prompt(store)); Key(UnityEngine.InputSystem.Key.Backspace, true); break;
                case 1: Seen.Add("Store: Backspace held, exit prompt " + Prompt(store)); Key(UnityEngine.InputSystem.Key.Backspace, false); break;
                case 2:
                    Seen.Add($"Store: stock {string.Join(", ", items.Select(e => e.Item.GetItemDefinition().m_id))}; " + Purse());
                    Click(items[0].transform);
                    Click(items[0].transform);
                    break;
                case 3:
                    Seen.Add("Store: bought: " + Purse() + Heard("purchase"));
                    Click(items[0].transform);
                    Click(items[0].transform);
                    break;
                case 4:
                    Click(store.transform.Find("DoneButton"));
                    Seen.Add("Store: done" + Heard("insufficientFunds"));
                    break;
            }
        }

        private static string Prompt(StoreUiBhv store) => store.transform.Find("exitPrompt").gameObject.activeSelf ? "shown" : "hidden";

        private static int Bandages() => RunBhv.Instance.PlayerInventory.GetItemQty(Library<string, ItemDefinition>.Instance.GetLibraryElement("bandage"));

        // The store's sound, noted while it plays.
        private static string Heard(string sound) => Assets.Code.Audio.AudioEventUtils.IsEventPlaying("event:/sfx/store/" + sound) ? ", heard " + sound : "";

        private static string Purse() => $"gold {RunBhv.Instance.PlayerInventory.GetGoldQty()}, bandages {Bandages()}";

        // The party's heroes: health, max health.
        internal static string Party() => string.Join(", ", Assets.Code.Campaign.CampaignBhv.Instance.Roster.GetPartyActors()
            .Select(h => $"{h.ActorDataId} {h.HpRounded}/{h.GetClampedStatValue(ActorStatType.HEALTH_MAX)}"));

        // Of the region's stops after the watch tower up to its inn (one a row, each icon linked to the next row's), those the minimap shows.
        private static string RevealedAhead()
        {
            var ahead = new List<Assets.Code.Map.Minimap.MinimapIcon>();
            var icon = MapMgrBhv.Instance.GetMinimapMgr().GetMinimapRow(MapMgrBhv.Instance.GetCurrentBiomeIndex(), 0).GetMinimapIcons()[0];
            while (icon.GetNodeType() != NodeType.WATCH_TOWER) icon = icon.NextRowIcon;
            do ahead.Add(icon = icon.NextRowIcon); while (icon.GetNodeType() != NodeType.INN);
            return $"{ahead.Count(i => i.IsRevealed())} of {ahead.Count}";
        }
    }

    // The Forest stops' player stopped once the cache's loot is taken (the cache may be the last of Forest's stops: it goes on):
    // from then on the coach stands and each frame is a step of AfterCache (m_step, from 0).
    public abstract class CacheLootedPlayer : ForestStopsPlayer
    {
        protected int m_step = -1;

        private void Start() => EventManager.AddListener<EventExecuteNodeCompleted>(evt => { if (evt.m_NodeType == NodeType.CACHE) m_step = 0; });

        protected override void StopsDone() { }

        protected override void Drive()
        {
            if (m_step < 0) { base.Drive(); return; }
            Key(Keys.W, false);
            AfterCache();
        }

        protected abstract void AfterCache();
    }
}

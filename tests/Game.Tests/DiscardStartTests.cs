using System.Linq;
using Assets.Code.Run;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Widgets;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Keys = UnityEngine.InputSystem.Key;

namespace Game.Tests.Start
{
    /// <summary>
    /// Discarding through the start: the trinket looted at Forest's cache (TrinketPlayer's run) dragged in the inventory (I) shows the inventory's discard area; dropped on it, the item asks for its confirmation, which declined keeps
    /// the item and accepted takes it out of the inventory. (The Discard key discards the hovered item at once, without it.)
    /// </summary>
    public class DiscardStartTests
    {
        [Fact]
        public void AnItemDroppedOnTheDiscardAreaLeavesTheInventoryOnlyOnceItsConfirmationIsAccepted()
        {
            Assert.Equal(new[]
            {
                "dragging lucky_charm: discard area shown", "confirmation asked", "declined: lucky_charm",
                "dragging lucky_charm: discard area shown", "confirmation asked", "accepted: lucky_charm gone",
            }, StartHarness.Run<DiscardPlayer>(frames: 16000)[^6..]);
        }
    }

    // The Forest stops' player, which once the cache's loot is taken opens the inventory and drags the trinket onto the discard area, the pointer's events as the event system sends them; the confirmation declined once, then accepted.
    public class DiscardPlayer : CacheLootedPlayer
    {
        private PointerEventData m_pointer;
        private PlayerInventoryItemBhv m_item;

        protected override void AfterCache()
        {
            switch (m_step++)
            {
                case 0: Key(Keys.I, true); break;
                case 1: Key(Keys.I, false); break;
                case 2: case 6:
                    m_item = FindObjectsOfType<PlayerInventoryItemBhv>().FirstOrDefault(i => i.Item?.GetItemDefinition().m_id == "lucky_charm");
                    if (m_item == null || m_item.ItemImage == null) { m_step--; break; }
                    m_pointer = new PointerEventData(EventSystem.current) { pointerDrag = m_item.gameObject, dragging = true };
                    ExecuteEvents.Execute(m_item.gameObject, m_pointer, ExecuteEvents.beginDragHandler);
                    break;
                case 3: case 7:
                    var area = FindObjectOfType<DroppableRemovePlayerInventoryItemBhv>();
                    Seen.Add($"dragging lucky_charm: discard area {(area != null ? "shown" : "hidden")}");
                    if (area != null) ExecuteEvents.ExecuteHierarchy(area.gameObject, m_pointer, ExecuteEvents.dropHandler);
                    ExecuteEvents.Execute(m_item.gameObject, m_pointer, ExecuteEvents.endDragHandler);
                    break;
                case 4: case 8:
                    var dialog = FindObjectOfType<ConfirmationDialogBhv>();
                    if (dialog == null) { m_step--; break; }
                    Seen.Add("confirmation asked");
                    Click(dialog.transform.Find(m_step == 5 ? "DeclineButton" : "ConfirmButton"));
                    break;
                case 5: case 9:
                    if (CommonUiBhv.Instance.IsConfirmationDialogActive) { m_step--; break; }
                    string[] items = RunBhv.Instance.PlayerInventory.GetValidItems().Select(i => i.GetItemDefinition().m_id).Where(i => i == "lucky_charm").ToArray();
                    Seen.Add(m_step == 6 ? "declined: " + string.Join(",", items) : "accepted: " + (items.Length == 0 ? "lucky_charm gone" : string.Join(",", items)));
                    if (m_step == 10) Application.Quit();
                    break;
            }
        }
    }
}

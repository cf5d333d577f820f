/*
 * Collects loot rewards for the current run and presents them. AddLoot acts on each reward by its
 * type: items are sorted into lists, provisions change run values and add to per-kind counters,
 * and profile unlocks and quest steps are applied at once. Toast rewards either go straight into
 * the player inventory, with overflow split into kept and trashed items, or wait in the
 * next-window list during combat; other rewards wait in the window list. ShowLoot then empties
 * these lists and counters into the loot window and toasts, so AddLoot must run before ShowLoot
 * for the same event, as AddAndShowLoot does.
 */
using RedExternal;
using Assets.Code.Actor;
using Assets.Code.Analytics;
using Assets.Code.Campaign;
using Assets.Code.Combat;
using Assets.Code.Effect;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Library;
using Assets.Code.Math.Randomizer;
using Assets.Code.Profile;
using Assets.Code.Quest;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Story;
using Assets.Code.UI.Managers;
using Assets.Code.Unlock;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine.Events;


namespace Assets.Code.Loot {

  public class LootManager : IRunSaveFileTarget {
    /// <summary>
    /// Items held back for a later loot window: toast loot gained in combat and inventories emptied
    /// through EmptyInventoryIntoNextWindowLoot. ShowLoot moves them into m_WindowItems only when
    /// it actually opens the window. This is the only field here without DontSerializeToJson.
    /// </summary>
    private List<ItemInstance> m_NextWindowItems = new List<ItemInstance>();
    public IReadOnlyList<ItemInstance> NextWindowItems => m_NextWindowItems;

    /// <summary>
    /// Loot from non-toast reasons, shown and cleared by the next ShowLoot that opens the window.
    /// </summary>
    [DontSerializeToJson] private List<ItemInstance> m_WindowItems = new List<ItemInstance>();
    /// <summary>
    /// Both toast lists build up across AddLoot calls and are emptied by ShowLoot whether or not
    /// the window opens.
    /// </summary>
    [DontSerializeToJson] private List<ItemInstance> m_ToastEventLootRewards = new List<ItemInstance>();
    [DontSerializeToJson] private List<ItemInstance> m_ToastEventTrashedLoot = new List<ItemInstance>();
    [DontSerializeToJson] private List<string> m_SkillsUnlocked = new List<string>();
    /// <summary>
    /// Running totals since the last window; ShowLoot decides from them whether to open the window
    /// and resets them to zero after showing it.
    /// </summary>
    [DontSerializeToJson] private int m_HeroPointsAdded;
    [DontSerializeToJson] private int m_TorchPointsAdded;
    [DontSerializeToJson] private int m_ArmorPointsAdded;
    [DontSerializeToJson] private int m_WheelPointsAdded;
    /// <summary>
    /// Only the last quest step completed by a loot reward is kept; ShowLoot passes it to the UI
    /// and clears it.
    /// </summary>
    [DontSerializeToJson] private string m_LootQuestStepId;

    #region - Save/Load -

    public void InitPreLoad() {
    }

    public void InitPostLoad() {
      //Check Test Value's
      {
        // When test loot ids are set in the editor prefs, they are rolled and granted with the
        // DEBUG reason right after a load.
        string[] lootIdsTest = TextBasedEditorPrefs.GetStrings(TextBasedEditorPrefsBaseType.RUN_TEST_LOOT);
        if (lootIdsTest != null) {
          SingletonMonoBehaviour<RunBhv>.Instance.LootManager.AddAndShowLoot(lootIdsTest, SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory, LootReason.DEBUG, null, SourceType.DEBUG);
        }
      }
    }

    public void Destroy() {
    }

    /// <summary>
    /// Saved field by field; m_NextWindowItems is the only field not marked DontSerializeToJson.
    /// </summary>
    public JToken SaveToJson() {
      return JsonSerializationUtils.PerFieldToJson(this);
    }

    public void LoadFromJson(JObject data) {
      JsonSerializationUtils.PerFieldApplyTo(this, data);
    }

    #endregion

    private void AddUnlockId(string unlockId) {
      // Adds the id of every skill whose unlock id matches; a second call with the same id adds
      // the ids again, since the list is not checked for duplicates.
      foreach (ActorDataSkill actorDataSkill in SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElements(actorDataSkill => actorDataSkill.GetUnlockId() == unlockId)) {
        m_SkillsUnlocked.Add(actorDataSkill.Id);
      }
    }

    /// <summary>
    /// Returns true only if at least one item reward, added or removed, was collected; provision,
    /// unlock and quest-step rewards on their own give false. When lootRewards is not null, reason
    /// is dereferenced, so it must not be null.
    /// </summary>
    public bool AddLoot(IReadOnlyList<Reward<LootType>> lootRewards, SourceType sourceType, LootReason reason, string reasonId) {
      if (reason == LootReason.STORY) {
        // For story rewards, reasonId is a story choice id, and that choice's own unlock is
        // granted as skills for the window.
        StoryChoiceDefinition choiceDef = SingletonMonoBehaviour<Library<string, StoryChoiceDefinition>>.Instance.GetLibraryElement(reasonId);
        if (choiceDef.GetHasUnlock()) {
          AddUnlockId(choiceDef.GetUnlockId());
        }
      }

      if (lootRewards != null) {
        List<ItemInstance> collectedLootItems = new List<ItemInstance>();
        List<ItemInstance> collectedRemovedItems = new List<ItemInstance>();
        foreach (Reward<LootType> lootReward in lootRewards) {
          if (lootReward.m_type == LootType.ITEM) {
            ItemInstance itemInstance = new ItemInstance(SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(lootReward.m_id), lootReward.m_qty);
            // A quantity of zero or below goes to the removed list, which is handed to the
            // inventory after the loop.
            if (lootReward.m_qty > 0) {
              collectedLootItems.Add(itemInstance);
            }
            else {
              collectedRemovedItems.Add(itemInstance);
            }
          }
          else if (lootReward.m_type == LootType.PROVISION) {
            RunValueType runValueType = CustomEnum<RunValueType>.Cast(lootReward.m_id);
            SingletonMonoBehaviour<RunBhv>.Instance.RunValues.ChangeValue(runValueType, lootReward.m_qty, sourceType);
            // ShowLoot shows hero points only when their total is above zero; the other three
            // counters show on any non-zero value.
            if (runValueType == RunValueType.HERO_UPGRADE_POINTS) {
              m_HeroPointsAdded += lootReward.m_qty;
            }
            else if (runValueType == RunValueType.TORCH) {
              m_TorchPointsAdded += lootReward.m_qty;
            }
            else if (runValueType == RunValueType.STAGE_COACH_ARMOR) {
              m_ArmorPointsAdded += lootReward.m_qty;
            }
            else if (runValueType == RunValueType.STAGE_COACH_WHEELS) {
              m_WheelPointsAdded += lootReward.m_qty;
            }
            RedDebug.Log(TextBasedEditorPrefsBaseType.LOOT_TAG, "Gained " + lootReward.m_qty + " " + runValueType.GetName());
          }
          else if (lootReward.m_type == LootType.PROFILE_UNLOCK) {
            SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().AddUnlock(lootReward.m_id);
            AddUnlockId(lootReward.m_id);
            RedDebug.Log(TextBasedEditorPrefsBaseType.LOOT_TAG, "Unlocked " + lootReward.m_id + "on the profile");
          }
          else if (lootReward.m_type == LootType.QUEST_STEP) {
            SingletonMonoBehaviour<CampaignBhv>.Instance.QuestManager.CheckAllCurrentQuestSteps(QuestStepType.LOOT, lootReward.m_id);
            // The step id is kept only if this check completed the step.
            if (SingletonMonoBehaviour<CampaignBhv>.Instance.QuestManager.GetIsQuestStepComplete(lootReward.m_id)) {
              m_LootQuestStepId = lootReward.m_id;
            }
            RedDebug.Log(TextBasedEditorPrefsBaseType.LOOT_TAG, "Completed Quest Step " + lootReward.m_id);
          }
          else {
            UnityEngine.Debug.LogWarningFormat("Loot: Unsuported loot type:{0}", lootReward.m_type.GetName());
          }
        }

        List<ItemInstance> targetlist = null;
        // Toast loot is kept in m_ToastEventLootRewards across calls until ShowLoot clears it.
        // Outside combat only this call's items go to the inventory.
        if (reason.m_IsLootToast) {
          m_ToastEventLootRewards.AddRange(collectedLootItems);

          if (Singleton<GameModeMgr>.Instance.GetCurrentMode() == GameModeType.COMBAT) {
            targetlist = m_NextWindowItems;
          }
          else {
            ItemInventory inventory = SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory;
            if (Singleton<GameModeMgr>.Instance.GetCurrentMode() == GameModeType.DRIVING) {
              // While driving, as much as fits goes in at once and the rest comes back as overflow
              // items.
              List<ItemInstance> overflowItems = inventory.AddAsManyAsPossible(collectedLootItems);
              if (overflowItems != null && overflowItems.Count > 0) {
                List<ItemInstance> validLootItems = new List<ItemInstance>();
                List<ItemInstance> overflowLootItems = new List<ItemInstance>();
                foreach (ItemInstance overflownItem in overflowItems) {
                  // With overflow allowed, every overflow item is forced into the inventory below;
                  // otherwise the collected items are trimmed so the toast lists only what fit.
                  if (reason.m_IsOverflowValid) {
                    overflowLootItems.Add(overflownItem);
                  }
                  else {
                    foreach (ItemInstance itemInstance in collectedLootItems) {
                      if (itemInstance.GetItemDefinition() == overflownItem.GetItemDefinition()) {
                        int originalQty = itemInstance.GetQty();
                        int overflowQty = overflownItem.GetQty();
                        // Example: 5 potions collected and 5 overflowing, so the whole entry is
                        // removed from the toast list below; with only 2 overflowing, the
                        // collected entry is cut by 2 to the 3 that fit.
                        if (originalQty == overflowQty) {
                          validLootItems.Add(itemInstance);
                        }
                        else {
                          itemInstance.RemoveQty(overflowQty);
                        }
                      }
                    }
                  }
                }

                foreach (ItemInstance overflowItem in overflowLootItems) {
                  bool addToInvSilently = false;
                  // Slots are added without notice only while the inventory screen is closed and
                  // an empty slot remains.
                  if (!SingletonMonoBehaviour<CommonUiBhv>.Instance.IsInventoryActive && inventory.GetNumberOfEmptySlots() > 0) {
                    addToInvSilently = true;
                  }
                  if (addToInvSilently) {
                    inventory.AddSlotSilently(overflowItem.GetItemDefinition(), overflowItem.GetQty());
                  }
                  else {
                    inventory.AddSlots(overflowItem.GetItemDefinition(), overflowItem.GetQty());
                  }
                }

                // Whatever remains in overflowItems was not forced in, so it is reported as
                // trashed and raises discard events in ShowLoot; with overflow allowed, nothing
                // remains.
                overflowItems.RemoveRange(overflowLootItems);
                m_ToastEventLootRewards.RemoveRange(validLootItems);
                m_ToastEventTrashedLoot.AddRange(overflowItems);
              }
            }
            else {
              // Other non-combat modes keep no trash report: overflow is either added through
              // AddItemsWithOverflow or returned by AddAsManyAsPossible and not tracked here.
              if (reason.m_IsOverflowValid) {
                foreach (ItemInstance itemInstance in collectedLootItems) {
                  inventory.AddItemsWithOverflow(itemInstance.GetItemDefinition(), itemInstance.GetQty());
                }
              }
              else {
                inventory.AddAsManyAsPossible(collectedLootItems);
              }
            }
          }
        }
        else {
          // Non-toast loot never touches the inventory here; it waits for the window.
          targetlist = m_WindowItems;
        }

        if (targetlist != null && collectedLootItems.Count > 0) {
          targetlist.AddRange(collectedLootItems);
        }

        // Removed items go to the player inventory in every mode and for every reason.
        if (collectedRemovedItems.Count > 0) {
          ItemInventory inventory = SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory;
          if (inventory != null) {
            inventory.AddAsManyAsPossible(collectedRemovedItems);
          }
          else {
            UnityEngine.Debug.LogErrorFormat("Loot: Negative loot collected but has no target inventory");
          }
        }

        return (collectedLootItems.Count > 0 || collectedRemovedItems.Count > 0);
      }
      return false;
    }

    public void EmptyInventoryIntoNextWindowLoot(ItemInventory inventory) {
      // The items end up in the next loot window that ShowLoot opens, together with combat toast
      // loot.
      inventory.PopAllItemsInto(m_NextWindowItems);
    }

    /// <summary>
    /// Opens the loot window when counters, unlocks or items call for it, then shows and clears the
    /// pending toast lists. When the window opens, onFinished goes to the UI; otherwise it is
    /// called here at the end. A null reason never opens the window but still shows the toasts.
    /// </summary>
    public void ShowLoot(LootReason reason, string reasonId = null, CombatSource combatSource = null, UnityAction onFinished = null, bool heroDied = false) {
      bool isNothingToShow = true;
      bool showLoot = false;

      bool hasItems = (m_WindowItems.Count > 0 || m_NextWindowItems.Count > 0);

      if (reason != null) {
        // Example: a torch change of -1 and no items gives showLoot true, unless
        // m_ShowOnlyIfHasItems demands items, which turns it back to false.
        showLoot = (m_HeroPointsAdded > 0 || m_TorchPointsAdded != 0 || m_SkillsUnlocked.Count > 0 || m_ArmorPointsAdded != 0 || m_WheelPointsAdded != 0);
        if (showLoot) {
          if (reason.m_ShowOnlyIfHasItems) {
            showLoot &= hasItems;
          }
        }
        else {
          // Items alone open the window, except effect loot during combat, which stays pending for
          // a later call.
          bool isItemsCombatLoot = (reason == LootReason.EFFECT && GameModeMgr.CurrentMode == GameModeType.COMBAT);

          if (!isItemsCombatLoot) {
            showLoot |= hasItems;
          }
        }
      }

      if (showLoot) {
        // Held-back items join the window only when it opens; otherwise they stay for later.
        if (m_NextWindowItems.Count > 0) {
          m_WindowItems.AddRange(m_NextWindowItems);
          m_NextWindowItems.Clear();
        }

        // Puts trophies first. The sort is not stable, so the order of the other items is not
        // guaranteed.
        m_WindowItems.Sort((ItemInstance x, ItemInstance y) => { return (y.GetItemDefinition().m_slot == ItemSlotType.TROPHY).CompareTo(x.GetItemDefinition().m_slot == ItemSlotType.TROPHY); });
        // The item array and skill list are new copies, so clearing the fields below does not
        // change what the UI received.
        SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowLoot(reason, reasonId, m_WindowItems.ToArray(), m_HeroPointsAdded, m_TorchPointsAdded, m_ArmorPointsAdded, m_WheelPointsAdded, heroDied, new List<string>(m_SkillsUnlocked), combatSource, onFinished, m_LootQuestStepId);
        m_WindowItems.Clear();
        m_HeroPointsAdded = 0;
        m_TorchPointsAdded = 0;
        m_ArmorPointsAdded = 0;
        m_WheelPointsAdded = 0;
        m_SkillsUnlocked.Clear();
        m_LootQuestStepId = null;

        isNothingToShow = false;
      }
      if (m_ToastEventLootRewards.Count > 0) {
        // In combat the combat UI shows the toast; elsewhere the game UI does, when one exists.
        // The list is cleared either way.
        if (GameModeMgr.CurrentMode == GameModeType.COMBAT) {
          SingletonMonoBehaviour<CombatUiBhv>.Instance.ShowLootToast(m_ToastEventLootRewards, false);
        }
        else {
          if (SingletonMonoBehaviour<GameUIBhv>.Instance != null) {
            SingletonMonoBehaviour<GameUIBhv>.Instance.ShowLootToast(m_ToastEventLootRewards, false);
          }
          else {
            UnityEngine.Debug.LogWarning("Loot: Not showing loot toast as ui that handles it does not exist");
          }
        }
        m_ToastEventLootRewards.Clear();
      }
      if (m_ToastEventTrashedLoot.Count > 0) {
        // Each trashed item raises a discard event before the toast, and the list is cleared even
        // if no UI showed it.
        foreach (ItemInstance itemInstance in m_ToastEventTrashedLoot) {
          EventItemDiscarded.Trigger(itemInstance);
        }
        if (SingletonMonoBehaviour<GameUIBhv>.Instance != null) {
          SingletonMonoBehaviour<GameUIBhv>.Instance.ShowLootToast(m_ToastEventTrashedLoot, true);
        }
        else {
          UnityEngine.Debug.LogWarning("Loot: Not showing trashed loot toast as ui that handles it does not exist");
        }
        m_ToastEventTrashedLoot.Clear();
      }

      // onFinished is called here only when the window did not open, because otherwise the UI was
      // handed it.
      if (isNothingToShow && onFinished != null) {
        onFinished();
      }
    }

    public bool AddAndShowLoot(IReadOnlyList<string> lootIds, ItemInventory lootTargetInventory, LootReason reason, string reasonId, SourceType sourceType, UnityAction onFinished = null) {
      // Rolls the loot ids with the LOOT random identifier and no extra check, then grants and
      // shows the result.
      List<Reward<LootType>> collectedLootRewards = LibraryLoot.CollectLoot(lootIds, RandomIdentifier.LOOT, null);
      return AddAndShowLoot(collectedLootRewards, reason, reasonId, sourceType, onFinished);
    }

    public bool AddAndShowLoot(IReadOnlyList<Reward<LootType>> collectedLootRewards, LootReason reason, string reasonId, SourceType sourceType, UnityAction onFinished = null) {
      // Adding runs first so that ShowLoot sees this call's loot; the combat source passed here is
      // null.
      bool newAdds = AddLoot(collectedLootRewards, sourceType, reason, reasonId);
      CombatSource combatSource = null;
      ShowLoot(reason, reasonId, combatSource, onFinished);
      SingletonMonoBehaviour<AnalyticsBhv>.Instance.OnInventoryAddComplete(reason.ToString(), false);
      return newAdds;
    }
  }
}

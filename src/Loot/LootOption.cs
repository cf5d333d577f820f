/*
 * One entry of a loot table, carrying a reward type along with the chance, quantity, tags and
 * condition that the base table option parses. Run stats keyed by the option's tags raise its
 * chance and quantity. Collecting either emits a single reward of the option's own type and id, or
 * recurses into another table through LibraryLoot, rolling it once per rolled quantity or taking
 * all of it. GetIsValidOption and Validate check the id against the item, table, unlock and
 * quest-step libraries.
 */
using Assets.Code.Condition;
using Assets.Code.Item;
using Assets.Code.Math.Randomizer;
using Assets.Code.Utils;
using UnityEngine;
using System;
using System.Collections.Generic;
using Assets.Code.Library;

using Assets.Code.Math;
using Assets.Code.Profile;
using Assets.Code.Quest;
using Assets.Code.Run;
using Assets.Code.Unlock;


namespace Assets.Code.Loot {

  public class LootOption : ConditionTableOption<LootOption, Reward<LootType>> {
    /// <summary>
    /// The ITEM default is replaced in the constructor by the parsed type, which is null when
    /// parsing fails.
    /// </summary>
    public readonly LootType m_type = LootType.ITEM;

    public LootOption(string chanceString, string qtyString, string id, string tagsString, string tableId, string conditionId, string typeString)
      : base(chanceString, qtyString, id, tagsString, tableId, conditionId) {
      m_type = CustomEnum<LootType>.Cast(typeString);
      if (m_type == null) {
        UnityEngine.Debug.LogErrorFormat("Loot Table: {0} has invalid unparsable type {1}", tableId, typeString);
      }
    }

    public static LootOption Parse(string chanceString, string qtyString, string id, string tagsString, string tableId, string conditionId, string typeString) {
      return new LootOption(chanceString, qtyString, id, tagsString, tableId, conditionId, typeString);
    }

    protected override float GetAdditionalChance() {
      float additionalChance = 0;
      if (m_Tags != null) {
        foreach (string tag in m_Tags) {
          // Only positive boosts count; example: tags with boosts 0.1 and -0.2 add 0.1 to the
          // chance.
          float boost = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue(RunStatType.LOOT_CHANCE, tag);
          if (boost > 0) {
            additionalChance += boost;
          }
        }
      }
      return additionalChance;
    }

    protected override float GetAdditionalQty() {
      float additionalQty = 0;
      if (m_Tags != null) {
        foreach (string tag in m_Tags) {
          float boost = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue(RunStatType.LOOT_QTY, tag);
          if (boost > 0) {
            // Each boost is cut to a whole number before summing: boosts 1.7 and 0.9 add 1, not 2.
            additionalQty += (int)boost;
          }
        }
      }
      return additionalQty;
    }

    public override bool Collect(IRandomIdentifierContainer randomIdentifier, List<Reward<LootType>> outLoot) {
      int qty = GetQty(randomIdentifier);
      if (m_type == LootType.SUB_TABLE || m_type == LootType.EXCLUSIVE_SUB_TABLE || m_type == LootType.ALL_SUB_TABLE) {
        List<Reward<LootType>> subTableCollection = new List<Reward<LootType>>();
        // All-sub-tables are collected whole, once, regardless of the rolled quantity.
        if (m_type.m_IsAll) {
          LibraryLoot.CollectAll(m_Id, randomIdentifier, subTableCollection, null);
        }
        else {
          // Example: qty 3 rolls the sub table three times into the temporary list; if the second
          // roll fails, false is returned and outLoot is left untouched.
          for (int i = 0; i < qty; i++) {
            if (!LibraryLoot.CollectLoot(m_Id, randomIdentifier, subTableCollection, null)) {
              return false; // full bail- nothing will be collected
            }
          }
        }
        // Add all loot after the full collection await passes, so that in cases where a sub table checks for things like inventory overflow,
        // the loot being collected 'now' doesn't overflow the inventory which would cause invalidations
        outLoot.AddRange(subTableCollection);
      }
      else if (m_type == LootType.ITEM || m_type == LootType.PROVISION || m_type == LootType.PROFILE_UNLOCK || m_type == LootType.QUEST_STEP) {
        // Direct rewards carry the rolled quantity.
        outLoot.Add(new Reward<LootType>(m_type, m_Id, qty));
      }
      else if (m_type == LootType.NOTHING) {
        // explicit empty option - return true so that we get to this level of the chain and something will be returned
      }
      // Any other type, NOTHING included, adds nothing and still reports success.
      return true;
    }

    // Additional Check allows checks when the loot rolls - eg. preventing character specific loot drops from dropping if not with that character, inventory overflow checks are valid so that a third item does not break a min=2, max=4 roll
    public override bool Collect(IRandomIdentifierContainer randomIdentifier, List<Reward<LootType>> outLoot, Func<Reward<LootType>, bool> additionalCheck) {
      // Unlike the overload without a check, sub-table rolls write straight into outLoot, and
      // additionalCheck is passed down to each nested roll.
      int qty = GetQty(randomIdentifier);
      if (m_type == LootType.SUB_TABLE || m_type == LootType.EXCLUSIVE_SUB_TABLE || m_type == LootType.ALL_SUB_TABLE) {
        if (m_type.m_IsAll) {
          LibraryLoot.CollectAll(m_Id, randomIdentifier, outLoot, additionalCheck);
        }
        else {
          for (int i = 0; i < qty; i++) {
            if (!LibraryLoot.CollectLoot(m_Id, randomIdentifier, outLoot, additionalCheck)) {
              return false; // full bail- nothing will be collected
            }
          }
        }
      }
      else if (m_type == LootType.ITEM || m_type == LootType.PROVISION || m_type == LootType.PROFILE_UNLOCK || m_type == LootType.QUEST_STEP) {
        Reward<LootType> collectionTest = new Reward<LootType>(m_type, m_Id, qty);
        // additionalCheck is called without a null test, so it must be set for direct reward
        // types; the reward is tested with its rolled quantity before it is added.
        if (additionalCheck(collectionTest)) {
          outLoot.Add(collectionTest);
        }
        else {
          return false; // full bail - we have to be sure
        }
      }
      else if (m_type == LootType.NOTHING) {
        // explicit empty option - return true so that we get to this level of the chain and something will be returned
      }
      return true;
    }

    /// <summary>
    /// Lists what this option can drop without rolling: direct rewards with quantity 1, and sub
    /// tables expanded recursively into the same set; NOTHING adds nothing.
    /// </summary>
    public override void CollectAllPossible(bool isValidOnly, HashSet<Reward<LootType>> outAll) {
      if (m_type == LootType.SUB_TABLE || m_type == LootType.EXCLUSIVE_SUB_TABLE || m_type == LootType.ALL_SUB_TABLE) {
        LibraryLoot.CollectAllPossibleLoot(m_Id, isValidOnly, outAll);
      }
      else if (m_type == LootType.ITEM || m_type == LootType.PROVISION || m_type == LootType.PROFILE_UNLOCK || m_type == LootType.QUEST_STEP) {
        outAll.Add(new Reward<LootType>(m_type, m_Id, 1));
      }
      else if (m_type == LootType.NOTHING) {
        // explicit empty option
      }
    }

    public override bool GetIsValidOption(bool checkCondition, bool checkUnlock, ref bool isExclusive) {
      // Condition/Unlock checking just for current Profile
      bool result = base.GetIsValidOption(checkCondition, checkUnlock, ref isExclusive);
      // The extra checks only narrow a result the base already accepted.
      if (result) {
        if (m_type == LootType.ITEM) {
          if (checkUnlock) {
            ItemDefinition itemDefinition = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(m_Id);
            // An item id missing from the library does not make the option invalid here; Validate
            // reports it instead.
            if (itemDefinition != null) {
              result &= itemDefinition.GetIsUnlocked();
            }
          }
        }
        else if (m_type == LootType.SUB_TABLE) {
          // Only the plain SUB_TABLE type checks its table's unlock; exclusive and all-sub-tables
          // skip that check.
          Table<LootOption, Reward<LootType>> subTable = SingletonMonoBehaviour<Library<string, Table<LootOption, Reward<LootType>>>>.Instance.GetLibraryElement(m_Id);
          if (subTable != null) {
            if (checkUnlock) {
              result &= subTable.GetIsUnlocked();
            }
          }
        }
        // isExclusive is only ever set to true here, never reset, so a caller sharing the flag
        // across options learns whether any valid one was exclusive.
        if (m_type.m_IsExclusive) {
          isExclusive = true;
        }
      }
      return result;
    }

    public override bool Validate() {
      // Each type's id is checked against its library; every failure is logged and makes the
      // result false, and a base failure is kept. NOTHING needs no id, and any other type fails.
      bool result = base.Validate();
      if (m_type == LootType.PROVISION) {
        if (CustomEnum<RunValueType>.Cast(m_Id) == null) {
          UnityEngine.Debug.LogErrorFormat("LootOption: Invalid Provision Type {0}", m_Id);
          result = false;
        }
      }
      else if (m_type == LootType.ITEM) {
        if (SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(m_Id) == null) {
          UnityEngine.Debug.LogErrorFormat("LootOption: Invalid Item {0}", m_Id);
          result = false;
        }
      }
      else if (m_type == LootType.SUB_TABLE || m_type == LootType.EXCLUSIVE_SUB_TABLE || m_type == LootType.ALL_SUB_TABLE) {
        if (SingletonMonoBehaviour<Library<string, Table<LootOption, Reward<LootType>>>>.Instance.GetLibraryElement(m_Id) == null) {
          UnityEngine.Debug.LogErrorFormat("LootOption: Invalid SubTable {0}", m_Id);
          result = false;
        }
      }
      else if (m_type == LootType.PROFILE_UNLOCK) {
        if (!SingletonMonoBehaviour<Library<string, UnlockDefinition>>.Instance.GetHasLibraryKey(m_Id)) {
          UnityEngine.Debug.LogErrorFormat("LootOption: Invalid Profile Unlock: {0}", m_Id);
          result = false;
        }
      }
      else if (m_type == LootType.QUEST_STEP) {
        if (!SingletonMonoBehaviour<Library<string, QuestStepDefinition>>.Instance.GetHasLibraryKey(m_Id)) {
          UnityEngine.Debug.LogErrorFormat("LootOption: Invalid Quest Step: {0}", m_Id);
          result = false;
        }
      }
      else if (m_type != LootType.NOTHING) {
        UnityEngine.Debug.LogErrorFormat("LootOption: Invalid ItemType {0} for {1}", m_type, m_Id);
        result = false;
      }
      return result;
    }

  }

}

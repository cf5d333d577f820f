/*
 * Rolls loot once when created and keeps the resulting rewards, so the same rewards can be saved
 * and read back later. Only the id and reward list are saved; m_IsLooted carries
 * DontSerializeToJson.
 */
using Assets.Code.Combat;
using Assets.Code.Game;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Loot;
using Assets.Code.Math.Randomizer;
using Assets.Code.Source;
using Assets.Code.Story;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;


namespace Assets.Code.Loot {
  public class LootPreRoll : IJsonSerializable {

    public readonly string m_Id;
    [DontSerializeToJson] private bool m_IsLooted;
    private List<Reward<LootType>> m_LootRewards;


    public LootPreRoll() {
    }

    public LootPreRoll(string id, IReadOnlyList<string> lootIds) {
      m_Id = id;
      m_IsLooted = false;
      m_LootRewards = LibraryLoot.CollectLoot(lootIds, RandomIdentifier.LOOT, null);
    }

    public JToken ToJson() {
      return JsonSerializationUtils.PerFieldToJson(this);
    }

    public static LootPreRoll FromJson(JToken data) {
      LootPreRoll lootPreRoll = JsonSerializationUtils.PerFieldFromJson<LootPreRoll>(data);

      // On load, item rewards whose id is no longer in the item library are logged and removed;
      // other reward types are kept as saved.
      bool RemovePredicate(Reward<LootType> lootReward) {
        bool result = false;
        if (lootReward.m_type == LootType.ITEM && !SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetHasLibraryKey(lootReward.m_id)) {
          result = true;
          Debug.LogError("LootPreRoll: Deprecated item found called " + lootReward.m_id);
        }
        return result;
      }

      lootPreRoll.m_LootRewards.RemoveAll(RemovePredicate);

      return lootPreRoll;
    }

    public void SetIsLooted() {
      m_IsLooted = true;
    }

    public bool IsLooted => m_IsLooted;
    public IReadOnlyList<Reward<LootType>> LootRewards => m_LootRewards;


  }

}

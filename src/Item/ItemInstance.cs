/*
 * Holds one stack of an item during a run: its definition, quantity, how much of that quantity was
 * purchased, remaining duration, display name and a new/viewed flag. AddQty, IsStackable, IsMaxed
 * and Combine compare against a max quantity taken from RunBhv.Instance for the definition, and
 * RollDiscardGameScore reads stats from the same singleton, so it must exist before those calls.
 * ToJson and FromJson store the definition by id and resolve it again through the item library
 * singleton. Score rolls multiply the quantity by a per-quantity value after a random chance
 * check.
 */
using Assets.Code.Cost;
using Assets.Code.Duration;
using Assets.Code.Game;
using Assets.Code.Run;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;
using Assets.Code.Math;

namespace Assets.Code.Item
{
    public class ItemInstance : IReadOnlyItemInstance, ICloneable, IJsonSerializable
    {
        public const string JSON_KEY_QTY = "qty";
        public const string JSON_KEY_PURCHASED_QTY = "pQty";
        public const string JSON_KEY_DEFINITION = "def";
        public const string JSON_KEY_DURATION_AMOUNT_REMAINING = "duration_amount_remaining";
        public const string JSON_KEY_NAME = "name";

        private ItemDefinition m_Definition;
        private int m_Qty;
        private int m_PurchasedQty;
        /// <summary>
        /// Set from the definition's m_DurationAmount only when the definition has a duration type,
        /// otherwise it stays 0; counted down by DecrementDuration.
        /// </summary>
        private int m_DurationAmountRemaining;
        private bool m_IsNew;
        private string m_Name;
        
        /// <summary>
        /// Used only by FromJson, which assigns fields directly, so the name is not taken from the
        /// definition title and m_IsNew stays false.
        /// </summary>
        private ItemInstance()
        {

        }

        public ItemInstance(ItemDefinition definition, int qty, int purchasedQty = 0, bool isNew = true)
        {
            m_Definition = definition;
            m_Qty = qty;
            m_PurchasedQty = purchasedQty;
            m_IsNew = isNew;
            // The title is copied once here; SetName can replace it later, and the stored name is
            // what gets saved.
            m_Name = definition.GetTitle();

            if(definition.m_DurationType != null)
            {
                m_DurationAmountRemaining = definition.m_DurationAmount;
            }
        }

        public int GetQty()
        {
            return m_Qty;
        }

        public int GetPurchasedQty()
        {
            return m_PurchasedQty;
        }

        public void SetQty(int qty, int purchasedQty)
        {
            m_Qty = qty;
            m_PurchasedQty = purchasedQty;
        }

        /// <summary>
        /// Returns the overflow rather than the amount added. Example: quantity 3, max 5, adding 4
        /// gives 7, so 2 is returned and the quantity becomes 5. With ignoreMaxQty the quantity may
        /// pass the max and 0 is returned.
        /// </summary>
        public int AddQty(int qty, bool isPurchase = false, bool ignoreMaxQty = false)
        {
            // return the amount not added if max is reached.
            int qtyNotAdded = 0;

            m_Qty += qty;

            if(!ignoreMaxQty)
            {
                int maxQty = GetMaxQty();

                if (m_Qty > maxQty)
                {
                    qtyNotAdded = m_Qty - maxQty;
                    m_Qty = maxQty;
                }
            }

            if(isPurchase)
            {
                // Only the part actually kept counts as purchased: in the example above purchased
                // grows by 2, not 4.
                m_PurchasedQty += qty - qtyNotAdded;
            }           

            return qtyNotAdded;
        }

        public int RemoveQty(int qty)
        {
            // return the amount not removed if qty goes below 0.
            int qtyNotRemoved = 0;
            // Returns the shortfall. Example: quantity 2, removing 5 gives -3, so 3 is returned
            // and the quantity becomes 0.
            m_Qty -= qty;

            if(m_Qty < 0)
            {
                qtyNotRemoved = -m_Qty;
                m_Qty = 0;
            }

            // Purchased quantity drops by the full requested amount, not the amount actually
            // removed, and is floored at 0.
            m_PurchasedQty = Mathf.Max(m_PurchasedQty - qty, 0);

            return qtyNotRemoved;
        }

        public ItemDefinition GetItemDefinition()
        {
            return m_Definition;
        }

        public bool IsStackable()
        {
            // Uses the same computed max as AddQty, so the answer follows whatever RunBhv returns
            // for this definition.
            return GetMaxQty() > 1;
        }

        public bool IsCombinable()
        {
            return m_Definition.m_combinable;
        }

        public bool IsConsumable()
        {
            return m_Definition.m_isConsumable;
        }

        public bool HasBuyCost { get { return m_Definition.IsBuyable(); } }

        public bool HasSellCost { get { return m_Definition.IsSellable(); } }

        public CostDefinition BuyCostDefinition { get { return m_Definition.BuyCostDefinition; } }

        public CostDefinition SellCostDefinition { get { return m_Definition.SellCostDefinition; } }

        public bool IsMaxed()
        {
            // Tests exact equality, so a stack pushed above the max through ignoreMaxQty reports
            // false.
            return GetQty() == GetMaxQty();
        }

        public bool Is(ItemDefinition itemDef)
        {
            bool isMatch = false;
            if (itemDef != null)
            {
                // Matching is by definition id; a null definition on either side gives false.
                isMatch = Is(itemDef.m_id);
            }
            return isMatch;
        }

        public bool Is(string itemId)
        {
            bool isMatch = false;
            if (m_Definition != null)
            {
                isMatch = m_Definition.m_id == itemId;
            }
            return isMatch;
        }

        public bool IsSame(IReadOnlyItemInstance other)
        {
            // Compares definition references, unlike Is, which compares ids.
            return other.GetItemDefinition() == GetItemDefinition();
        }

        public int GetMaxQty()
        {
            return RunBhv.Instance.GetItemCalculatedMaxQty(m_Definition);
        }

        public ItemType GetItemType()
        {
            return m_Definition.m_type;
        }

        public override string ToString()
        {
            return m_Qty.ToString() + " " + m_Definition.GetKey();
        }

        /// <summary>
        /// The other instance is not changed; the caller must apply leftoverQty and
        /// leftoverPurchasedQty to it. Example: this has 3 (1 purchased), other has 4 (4
        /// purchased), max 5. The sums are 7 and 5, the leftover is 2 and the purchased leftover is
        /// max(0, 5 - 5) = 0, so this keeps 5 with 5 purchased.
        /// </summary>
        public void Combine(ItemInstance other, out int leftoverQty, out int leftoverPurchasedQty, bool ignoreMaxQty = false)
        {
            leftoverQty = 0;
            leftoverPurchasedQty = 0;
            
            m_Qty += other.m_Qty;
            m_PurchasedQty += other.m_PurchasedQty;

            if (ignoreMaxQty == false)
            {
                int maxQty = RunBhv.Instance.GetItemCalculatedMaxQty(m_Definition);

                if (m_Qty > maxQty)
                {
                    leftoverQty = m_Qty - maxQty;
                    leftoverPurchasedQty = Mathf.Max(0, m_PurchasedQty - maxQty);

                    m_Qty = maxQty;
                    m_PurchasedQty -= leftoverPurchasedQty;                    
                }
            }            
        }

        #region ICloneable impl

        public object Clone()
        {
            // Goes through the public constructor, so the duration restarts at the definition's
            // amount and the name is reset to the title instead of being copied.
            return new ItemInstance(m_Definition, m_Qty, m_PurchasedQty, m_IsNew);
        }

        #endregion

        #region IJsonSerializable impl

        public JToken ToJson()
        {
            // The definition is written as its id only; the new/viewed flag is not written.
            JObject data = new JObject
            {
                {JSON_KEY_DEFINITION, m_Definition.m_id },
                {JSON_KEY_QTY, m_Qty },
                { JSON_KEY_PURCHASED_QTY, m_PurchasedQty },
                { JSON_KEY_DURATION_AMOUNT_REMAINING, m_DurationAmountRemaining },
                { JSON_KEY_NAME, m_Name }
            };

            return data;
        }

        public static ItemInstance FromJson(JToken data)
        {
            string defId = data[ItemInstance.JSON_KEY_DEFINITION].Value<string>();

            // we dont know what definitions may have been removed since the save.
            // in that case just ignore them, they won't bring any trouble
            ItemDefinition def = SingletonMonoBehaviour<Library.Library<string, ItemDefinition>>.Instance.GetLibraryElement(defId);

            // Callers must handle a null return for ids no longer in the library.
            if(def == null)
            {
                Debug.LogError("ItemInstance: Deprecated item found called " + defId);
                return null;
            }

            ItemInstance instance = new ItemInstance();
            instance.m_Definition = def;

            // Each missing key leaves its field at the default (0, or a null name), so saves that
            // lack a key still load.
            var qty = data[ItemInstance.JSON_KEY_QTY];
            if(qty != null) { instance.m_Qty = qty.Value<int>(); }

            var purchaseQty = data[ItemInstance.JSON_KEY_PURCHASED_QTY];
            if(purchaseQty != null) { instance.m_PurchasedQty = purchaseQty.Value<int>(); }

            var duration = data[ItemInstance.JSON_KEY_DURATION_AMOUNT_REMAINING];
            if(duration != null) { instance.m_DurationAmountRemaining = duration.Value<int>(); }

            var nameJToken = data[ItemInstance.JSON_KEY_NAME];
            if (nameJToken != null) { instance.m_Name = nameJToken.Value<string>(); }

            return instance;
        }
        #endregion

        public bool IsNew()
        {
            return m_IsNew;
        }

        public void SetViewed(bool viewed)
        {
            m_IsNew = !viewed;
        }

        /// <summary>
        /// Passes a chance of 1 to the same roll that RollDiscardGameScore uses; items with no
        /// positive per-quantity value score 0 without rolling.
        /// </summary>
        public int RollRunEndGameScore()
        {
            int gameScoreValue = 0;
            if (m_Definition != null)
            {
                if(m_Definition.m_RunEndGameScorePerQty > 0)
                {
                    gameScoreValue = RollGameScore(1, m_Definition.m_RunEndGameScorePerQty);
                }
            }
            return gameScoreValue;
        }

        public int RollDiscardGameScore()
        {
            int gameScoreValue = 0;
            if (m_Definition != null)
            {
                if (m_Definition.m_DiscardGameScorePerQty > 0)
                {
                    // The chance is the sum of two run stats, one keyed by the type name and one
                    // by the type-and-subtype id; with neither stat present it stays 0.
                    float discardGameScoreChance = 0f;
                    discardGameScoreChance += RunBhv.Instance.RunManager.GetStatValue(RunStatType.ITEM_DISCARD_GAME_SCORE_CHANCE, m_Definition.m_type.GetName());
                    discardGameScoreChance += RunBhv.Instance.RunManager.GetStatValue(RunStatType.ITEM_DISCARD_GAME_SCORE_CHANCE, m_Definition.GetTypeAndSubTypeId());
                    gameScoreValue = RollGameScore(discardGameScoreChance, m_Definition.m_DiscardGameScorePerQty);
                }
            }
            return gameScoreValue;
        }

        /// <summary>
        /// Gives quantity times per-quantity score when the check on the GAME_SCORE random source
        /// passes. Example: quantity 3 at 2.5 each gives 7.5, turned into an int by RoundToInt.
        /// </summary>
        private int RollGameScore(float chance, float gameScorePerQty)
        {
            int gameScoreValue = 0;
            bool hasScore = RandomContainer.CheckValue(RandomIdentifier.GAME_SCORE, chance);
            if (hasScore)
            {
                if (gameScorePerQty > 0)
                {
                    gameScoreValue += (m_Qty * gameScorePerQty).RoundToInt();
                }
            }
            return gameScoreValue;
        }

        public int GetDurationAmount()
        {
            return m_DurationAmountRemaining;
        }

        public bool GetIsDurationComplete()
        {
            bool isComplete = false;
            // Infinite durations never complete, and neither do definitions without a duration;
            // all others complete only when the remaining amount is exactly 0.
            if (m_Definition.m_DurationType == DurationType.INFINITE)
            {
                isComplete = false;
            }
            else if (m_Definition.GetHasDuration())
            {
                isComplete = m_DurationAmountRemaining == 0;
            }
            return isComplete;
        }

        public void DecrementDuration()
        {
            // Has no lower bound; GetIsDurationComplete reports completion only at exactly 0.
            m_DurationAmountRemaining--;
        }

        public void SetName(string name)
        {
            m_Name = name;
        }
        
        public string GetName()
        {
            return m_Name;
        }
    }
}

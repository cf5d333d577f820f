/*
 * Refresh reads hero upgrade points and gold for the current run and writes them as text into a
 * data context. It then adds up how many of six region currency items the player holds and writes
 * that total under a third key. Nothing here calls Refresh, so the owner must call it whenever the
 * values may have changed. It needs RunBhv.Instance and the item library to exist when it runs.
 */
using Assets.Code.Data;
using UnityEngine;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Player;
using Assets.Code.Run;
using Assets.Code.Utils;
using UnityEngine.Assertions;

namespace Assets.Code.UI
{
    public class CurrencyContainerBhv : MonoBehaviour
    {
        /// <summary>
        /// Keys in the data context that bound UI text reads these values from.
        /// </summary>
        private const string DATA_CONTEXT_RELIC_LABEL = "currency_relic_amount";
        private const string DATA_CONTEXT_HEROPOINT_LABEL = "currency_heropoint_amount";
        private const string DATA_CONTEXT_TRIANGLE_LABEL = "currency_triangle_amount";
        /// <summary>
        /// Library ids of the six region currency items whose quantities are added into the
        /// triangle total.
        /// </summary>
        private const string CURRENCY_CAVE = "cave_dirt";
        private const string CURRENCY_FOREST = "forest_medals";
        private const string CURRENCY_FARM = "farm_spoons";
        private const string CURRENCY_CITY = "city_books";
        private const string CURRENCY_COAST = "coast_starfish";
        private const string CURRENCY_VALLEY = "valley_baubles";
        [SerializeField] private DataContextBhv m_dataContextBhv = null;

        public void Refresh()
        {

            // The run value is a float, and the cast drops the fraction toward zero, so 3.9 points
            // shows as 3.
            int heroPointQty = (int) RunBhv.Instance.RunValues.GetValue(RunValueType.HERO_UPGRADE_POINTS);
            int relicQty = RunBhv.Instance.PlayerInventory.GetGoldQty();
            // The gold quantity is shown under the relic label.
            m_dataContextBhv.SetStringValue(DATA_CONTEXT_RELIC_LABEL, relicQty.ToString());
            m_dataContextBhv.SetStringValue(DATA_CONTEXT_HEROPOINT_LABEL, heroPointQty.ToString());

            //Medals
            PlayerItemInventory inventory = RunBhv.Instance.PlayerInventory;
            // Each definition is looked up by id in the shared item library, and the inventory
            // then reports how many of that item the player holds.
            ItemDefinition dirtItemDef = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(CURRENCY_CAVE);
            ItemDefinition medalsItemDef = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(CURRENCY_FOREST);
            ItemDefinition spoonsItemDef = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(CURRENCY_FARM);
            ItemDefinition booksItemDef = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(CURRENCY_CITY);
            ItemDefinition starfishItemDef = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(CURRENCY_COAST);
            ItemDefinition baublesItemDef = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(CURRENCY_VALLEY);
            var dirtQty = inventory.GetItemQty(dirtItemDef);
            var medalsQty = inventory.GetItemQty(medalsItemDef);
            var spoonsQty = inventory.GetItemQty(spoonsItemDef);
            var booksQty = inventory.GetItemQty(booksItemDef);
            var starfishQty = inventory.GetItemQty(starfishItemDef);
            var baublesQty = inventory.GetItemQty(baublesItemDef);
            // For example, 2 dirt and 1 medal with none of the others gives a total of 3.
            var totalTriangles = dirtQty + medalsQty + spoonsQty + booksQty + starfishQty + baublesQty;
            m_dataContextBhv.SetStringValue(DATA_CONTEXT_TRIANGLE_LABEL, totalTriangles.ToString());
        }


    }

}

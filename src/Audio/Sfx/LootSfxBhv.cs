/*
 * Plays a reward sound for each looted item. Both the reward-window item event and the road-event
 * toast event go through one Play helper, which builds the FMOD event from the item definition, a
 * road-event flag and the item's resource entry. After the last item of a reward, the embark sound
 * also plays. Listeners are registered in Start and removed in OnDestroy.
 */
using Assets.Code.Events;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.UI.Events;
using Assets.Code.Utils;
using FMODUnity;
using UnityEngine;

namespace Assets.Code.Audio.Sfx {

    public class LootSfxBhv : MonoBehaviour {
        private void Start() {
            AddListeners();
        }

        private void OnDestroy() {
            RemoveListeners();
        }

        private void AddListeners() {
            EventManager.AddListener<EventLootItemReceived>(HandleEventLootItemReceived);
            EventManager.AddListener<EventLootToastPresented>(HandleEventLootToastPresented);
        }

        private void RemoveListeners() {
            EventManager.RemoveListener<EventLootItemReceived>(HandleEventLootItemReceived);
            EventManager.RemoveListener<EventLootToastPresented>(HandleEventLootToastPresented);
        }

        private void HandleEventLootItemReceived(EventLootItemReceived evt) {
            Play(evt.m_itemDef, isRoadEvent: false);
            // The embark sound follows the item's own sound and plays only when the event marks
            // this item as the last one.
            if (evt.m_wasLastItem) {
                AudioMgr.Instance.Play(AudioPathsBhv.RewardWindowEmbark);
            }
        }

        private void HandleEventLootToastPresented(EventLootToastPresented evt) {
            Play(evt.m_item.GetItemDefinition(), isRoadEvent: true);
        }

        private void Play(ItemDefinition itemDef, bool isRoadEvent) {
            EventReference eventRef = AudioPathUtils.MakeRewardItemEvent(itemDef, isRoadEvent,
                ResourceDatabaseItem.Instance.GetResource(itemDef.m_id));
            AudioMgr.Instance.Play(eventRef);
        }
    }

}

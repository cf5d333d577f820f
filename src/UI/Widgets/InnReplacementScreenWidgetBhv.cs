/*
 * Lists the campaign's reserve heroes as pooled entries on the inn replacement screen, tracked by
 * actor guid. Opening spawns one entry per reserve actor and makes the character sheet's inventory
 * non-interactable; with a controller it also disables the inn's floating UI. Closing restores
 * both and hides the character sheet, and the entries go back to the pool only when closing
 * completes. The last selected guid sets the inn presentation's select-on-empty target and the
 * controller focus once opening completes.
 */
using System.Collections.Generic;
using Assets.Code.CommonLogic.Pooling;
using UnityEngine;
using Assets.Code.Campaign;
using Assets.Code.Utils;
using Assets.Code.UI.Screens;
using Assets.Code.Library;
using Assets.Code.Actor;
using Assets.Code.UI.Managers;
using UnityEngine.EventSystems;
using Assets.Code.Inn.Presentation;
using Assets.Code.Inputs;
using Assets.Code.Locale.Events;

namespace Assets.Code.UI.Widgets
{
    public class InnReplacementScreenWidgetBhv : UiScreenWidgetBhv
    {
        [SerializeField] private GameObjectPoolBhv m_replacementHeroPool;
        /// <summary>
        /// Must be a key of m_replacementObjectsAdded, since several methods index the dictionary
        /// with it directly.
        /// </summary>
        private uint m_lastSelectedActorGuid;
        /// <summary>
        /// Keyed by actor guid, plus key 0 for the extra entry; cleared only in RecycleHeroes.
        /// </summary>
        private Dictionary<uint, GameObject> m_replacementObjectsAdded = new Dictionary<uint, GameObject>();
        
        public uint LastSelectedActorGuid
        {
            get { return m_lastSelectedActorGuid; }
        }

        protected override void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
        {
            base.HandleEventLanguageFallbacksSet(obj);

            foreach (var item in m_replacementObjectsAdded.Values)
            {
                item.GetComponent<InnReplacementActorBhv>().RefreshText();
            }
        }

        public override void OnScreenOpenStart()
        {
            base.OnScreenOpenStart();
            IReadOnlyList<uint> uniqueReserveActorGuids = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(RosterStatusType.RESERVE);
            foreach (uint actor in uniqueReserveActorGuids)
            {
                GameObject replacementObject = m_replacementHeroPool.Spawn(m_replacementHeroPool.transform);
                InnReplacementActorBhv replacementActorBhv = replacementObject.GetComponent<InnReplacementActorBhv>();
                replacementActorBhv.Init(actor);
                m_replacementObjectsAdded[actor] = replacementObject;
            }

            // An extra entry initialised with guid 0 and stored under key 0 is added only when
            // there is more than one reserve actor, so two reserves give three entries and one
            // reserve gives one.
            if (uniqueReserveActorGuids.Count > 1)
            {
                GameObject replacementObject = m_replacementHeroPool.Spawn(m_replacementHeroPool.transform);
                InnReplacementActorBhv replacementActorBhv = replacementObject.GetComponent<InnReplacementActorBhv>();
                replacementActorBhv.Init(0);
                m_replacementObjectsAdded[0] = replacementObject;
            }

            // The first reserve guid becomes the initial selection, so at least one reserve actor
            // is required; the guid 0 entry is never chosen first.
            m_lastSelectedActorGuid = uniqueReserveActorGuids[0];
            SingletonMonoBehaviour<InnPresentationBhv>.Instance.SetSelectOnEmptyObject(m_replacementObjectsAdded[m_lastSelectedActorGuid]);

            // make the character sheet non-interactable
            UiScreenBhv characterSheetBhv = SingletonMonoBehaviour<CommonUiBhv>.Instance.GetActiveInventoryInstance();
            if (characterSheetBhv != null)
            {
                characterSheetBhv.GetWidget<InventoryUiBhv>().SetInventoryInteractable(false);
            }

            if (SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
            {
                SingletonMonoBehaviour<InnPresentationBhv>.Instance.SetFloatingUIInteractable(false);
            }
        }

        public override void OnScreenOpenCompleted()
        {
            base.OnScreenOpenCompleted();

            if (SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
            {
                // Focus is set only after opening completes, and only for a controller.
                EventSystem.current.SetSelectedGameObject(m_replacementObjectsAdded[m_lastSelectedActorGuid]);
            }
        }

        public override void OnScreenCloseStart()
        {
            base.OnScreenCloseStart();

            UiScreenBhv characterSheetBhv = SingletonMonoBehaviour<CommonUiBhv>.Instance.GetActiveInventoryInstance();
            if (characterSheetBhv != null)
            {
                characterSheetBhv.GetWidget<InventoryUiBhv>().SetInventoryInteractable(true);
            }
            SingletonMonoBehaviour<CommonUiBhv>.Instance.HideCharacterSheet();
            SingletonMonoBehaviour<InnPresentationBhv>.Instance.SetFloatingUIInteractable(true);
            // Cleared here because the entries it could point to are recycled once closing
            // completes.
            SingletonMonoBehaviour<InnPresentationBhv>.Instance.SetSelectOnEmptyObject(null);
        }

        public override void OnScreenCloseCompleted()
        {
            base.OnScreenCloseCompleted();
            // Recycling waits until closing completes, so the entries stay in place during the
            // close transition.
            RecycleHeroes();
        }

        private void RecycleHeroes()
        {
            foreach (GameObject item in m_replacementObjectsAdded.Values)
            {
                m_replacementHeroPool.Recycle(item);
            }
            m_replacementObjectsAdded.Clear();
        }

        public void SetLastSelectedActor(uint actorGuid)
        {
            m_lastSelectedActorGuid = actorGuid;
            // Throws if the guid has no entry, because the dictionary is indexed directly.
            SingletonMonoBehaviour<InnPresentationBhv>.Instance.SetSelectOnEmptyObject(m_replacementObjectsAdded[m_lastSelectedActorGuid]);
        }

        public void SelectActor(uint actorGuid)
        {
            // The previous entry is deselected explicitly before focus moves; this method does not
            // itself update m_lastSelectedActorGuid.
            m_replacementObjectsAdded[m_lastSelectedActorGuid].GetComponent<InnReplacementActorBhv>().OnDeselect(null);
            EventSystem.current.SetSelectedGameObject(m_replacementObjectsAdded[actorGuid]);
        }
    }
}

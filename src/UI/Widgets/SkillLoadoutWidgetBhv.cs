/*
 * Shows the skill loadouts of one actor, whose guid comes from the screen's push params on open or
 * from PopulateNewActor. Loadouts from PlayerLoadoutMgr are spawned as pooled LoadoutSelectBhv
 * objects and tracked in m_objectsAdded. Each add or delete recycles every entry and spawns the
 * list again. Closing the screen recycles the entries and saves the loadout manager. The save
 * button is enabled only while the count is below the HeroRules limit.
 */
using UnityEngine;
using Assets.Code.Actor;
using Assets.Code.Library;
using Assets.Code.Loadout;
using Assets.Code.Utils;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.UI.Screens;
using System.Collections.Generic;
using UnityEngine.UI;
using Assets.Code.Game;
using Assets.Code.Rules;
using UnityEngine.EventSystems;
using Assets.Code.Utils.Serialization;
using Assets.Code.UI.Managers;

namespace Assets.Code.UI.Widgets
{
    /// <summary>
    /// Push parameters naming the actor whose loadouts the screen lists.
    /// </summary>
    public class SkillLoadoutPushParams : UiScreenPushParams
    {
        public uint m_actorGuid;

        public SkillLoadoutPushParams(uint actorGuid)
        {
            m_actorGuid = actorGuid;
        }
    }

    public class SkillLoadoutWidgetBhv : UiScreenWidgetBhv
    {
        [SerializeField] private UiScreenBhv m_screenBhv = null;
        [SerializeField] private GameObjectPoolBhv m_loadoutObjPool = null;
        [SerializeField] private Button m_saveLoadoutButton = null;

        /// <summary>
        /// Objects taken from m_loadoutObjPool by PopulateLoadouts; RecycleLoadouts returns them
        /// and clears this list.
        /// </summary>
        private List<GameObject> m_objectsAdded = new List<GameObject>();
        private ActorInstance m_actorInstance;
        /// <summary>
        /// True while any spawned loadout entry reports text input; false when no entries exist.
        /// </summary>
        public bool IsInputtingText
        {
            get
            {
                foreach(GameObject obj in m_objectsAdded)
                {
                    LoadoutSelectBhv selectWidget = obj.GetComponent<LoadoutSelectBhv>();

                    if(selectWidget.IsInputtingText)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public override void OnScreenOpenStart()
        {
            base.OnScreenOpenStart();

            // The cast expects the screen to have been pushed with SkillLoadoutPushParams.
            var loadoutParams = (SkillLoadoutPushParams)m_screenBhv.PushParams;
            uint actorGuid = loadoutParams.m_actorGuid;

            // get actor from guid
            m_actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);

            RepopulateLoadouts();
        }

        // Used when we have opened this screen before and want to re-populate it with a new actor
        public void PopulateNewActor(uint actorGuid)
        {
            // Update the actor in the push params
            ((SkillLoadoutPushParams)m_screenBhv.PushParams).m_actorGuid = actorGuid;

            // get the actor object
            m_actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);

            RepopulateLoadouts();
        }

        public override void OnScreenCloseCompleted()
        {
            base.OnScreenCloseCompleted();

            RecycleLoadouts();

            SaveUtils.SavePlayerLoadoutManager();
        }

        public void OnSaveLoadout()
        {
            SingletonMonoBehaviour<PlayerLoadoutMgr>.Instance.AddActorLoadout(m_actorInstance, true, false);
            RepopulateLoadouts();
        }

        /// <summary>
        /// Recycling first keeps entries from being listed twice.
        /// </summary>
        public void RepopulateLoadouts()
        {
            RecycleLoadouts();
            PopulateLoadouts();
        }

        private void PopulateLoadouts()
        {
            IReadOnlyList<Assets.Code.Loadout.ActorLoadout> loadouts = SingletonMonoBehaviour<PlayerLoadoutMgr>.Instance.GetActorLoadouts(m_actorInstance.ActorDataId, false);

            // create our new buttons
            int buttonIndex = 0;
            foreach (Assets.Code.Loadout.ActorLoadout loadout in loadouts)
            {
                GameObject loadoutObj = m_loadoutObjPool.Spawn(m_loadoutObjPool.transform);
                LoadoutSelectBhv loadoutSelect = loadoutObj.GetComponent<LoadoutSelectBhv>();
                // buttonIndex is the entry's position in the list; after the loop it equals the
                // number of loadouts.
                loadoutSelect.InitActorLoadout(m_actorInstance, loadout, buttonIndex);

                m_objectsAdded.Add(loadoutObj);
                buttonIndex++;
            }

            HeroRules rules = RulesManager.GetRules<HeroRules>();
            if (rules != null)
            {
                // Example: with a limit of 5 and 5 loadouts the button is disabled. Without
                // HeroRules the button keeps its previous state.
                m_saveLoadoutButton.interactable = buttonIndex < rules.m_MaxNumSkillLoadouts;
            }
        }

        private void RecycleLoadouts()
        {
            foreach (GameObject obj in m_objectsAdded)
            {
                LoadoutSelectBhv loadoutSelect = obj.GetComponent<LoadoutSelectBhv>();
                // Each entry is told it is being recycled before it goes back to the pool.
                loadoutSelect.OnRecycle();
                m_loadoutObjPool.Recycle(obj);
            }

            m_objectsAdded.Clear();
        }

        public void OnAddLoadoutButton()
        {
            var loc = SingletonMonoBehaviour<PlayerLoadoutMgr>.Instance.GetActorLoadouts(m_actorInstance.ActorDataId, false);
            var cnt = loc.Count;

            HeroRules rules = RulesManager.GetRules<HeroRules>();
            // Applies the same limit as the save button, and adds nothing when HeroRules is absent
            // or the limit is reached.
            if (rules != null && cnt < rules.m_MaxNumSkillLoadouts)
            {
                SingletonMonoBehaviour<PlayerLoadoutMgr>.Instance.AddActorLoadout(m_actorInstance, true, false);
                RepopulateLoadouts();
            }
        }

        public void OnDeleteLoadoutButton(LoadoutSelectBhv loadoutSelect)
        {
            // Selection is cleared before the entries are recycled, then moved to the first
            // remaining entry, if any.
            EventSystem.current.SetSelectedGameObject(null);
            SingletonMonoBehaviour<PlayerLoadoutMgr>.Instance.RemoveActorLoadout(loadoutSelect.SkillLoadout);
            RepopulateLoadouts();

            if (m_objectsAdded.Count > 0)
            {
                EventSystem.current.SetSelectedGameObject(m_objectsAdded[0]);
            }
        }
    }
}

/*
 * Builds a scrolling list of class unlock-track entries from a GameObject pool each time the
 * sub-screen is pushed, and returns them to the pool when it is popped. Awake spawns and
 * immediately recycles one entry per roster class that has a track definition, so the pool already
 * holds those objects before the first push. On push, a coroutine sorts the roster classes by
 * descending roster priority, initializes an entry for each class that has a definition, then
 * appends one locked entry per actor id of every unowned DLC. m_trackObjs holds the entries
 * currently spawned; popping, language changes and re-initialization all walk it.
 */
using Assets.Code.Actor;
using Assets.Code.Audio;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.DLC;
using Assets.Code.Locale;
using Assets.Code.Locale.Events;
using Assets.Code.Library;
using Assets.Code.Unlock;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Assets.Code.UI.Widgets;
using Assets.Code.AltarOfHope;
using Assets.Code.Inputs;

namespace Assets.Code.UI.Screens
{
    public class AltarClassSubScreenBhv : SubScreenElementBhv
    {
        #region Private Variables		
		[SerializeField] private GameObjectPoolBhv m_classObjectPool;
        [SerializeField] ScrollRect m_scrollRect;

        /// <summary>
        /// Entries spawned from m_classObjectPool and currently on screen. Every path that recycles
        /// them also clears this list, so no entry is recycled twice.
        /// </summary>
        List<AltarClassHeroBhv> m_trackObjs = new List<AltarClassHeroBhv>();
        #endregion
        #region Mono Behaviour Functions
        protected override void Awake()
        {
            base.Awake();
            // The pool is initialized before anything is spawned from it.
            m_classObjectPool.Init();
            List<ActorDataClass> classes = SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElements(actorDataClass => actorDataClass.IsPopulateInRoster) as List<ActorDataClass>;

            for (int i = 0; i < classes.Count; i++)
            {
                // A class whose id has no track definition (a null lookup) gets no entry, both
                // here and on push.
                UnlockTrackDefinition definition = SingletonMonoBehaviour<Library<string, UnlockTrackDefinition>>.Instance.GetLibraryElement(classes[i].Id);

                if (definition != null)
                {
                    AltarClassHeroBhv tempObj = m_classObjectPool.Spawn(m_classObjectPool.transform).GetComponent<AltarClassHeroBhv>();
                    
                    // Passes the unlock count, so each prewarmed entry is sized for its track
                    // before it goes back to the pool.
                    tempObj.PrewarmMilestones(definition.Unlocks.Count);

                    m_trackObjs.Add(tempObj);
                }
            }

            // Everything spawned above is recycled at once and the list ends empty, so the first
            // push starts clean.
            foreach (var trackObj in m_trackObjs)
            {
                trackObj.OnRecycle();

                m_classObjectPool.Recycle(trackObj.gameObject);
            }

            m_trackObjs.Clear();
        }
        #endregion
        #region Private Functions
        private void Init()
        {
            // Recycles whatever a previous push left, so pushing the screen again doesn't stack a
            // second set of entries.
            foreach (var progressObj in m_trackObjs)
            {
                progressObj.OnRecycle();

                m_classObjectPool.Recycle(progressObj.gameObject);
            }

            m_trackObjs.Clear();


            StartCoroutine(InitializeProgressTracks());
        }

        private IEnumerator InitializeProgressTracks()
        {
       
            List<ActorDataClass> classes = SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElements(actorDataClass => actorDataClass.IsPopulateInRoster) as List<ActorDataClass>;

            // Negating the comparison sorts by m_RosterOrderPriority in descending order:
            // priorities 1, 5, 3 come out as 5, 3, 1.
            classes.Sort((a, b) =>
            {
                return -a.m_RosterOrderPriority.CompareTo(b.m_RosterOrderPriority);                
            });

            for (int i = 0; i < classes.Count; i++)
            {
                UnlockTrackDefinition definition = SingletonMonoBehaviour<Library<string, UnlockTrackDefinition>>.Instance.GetLibraryElement(classes[i].Id);

                if (definition != null)
                {                    
                    AltarClassHeroBhv tempObj = m_classObjectPool.Spawn(m_classObjectPool.transform).GetComponent<AltarClassHeroBhv>();

                    tempObj.Init(definition, m_scrollRect);

                    m_trackObjs.Add(tempObj);

                    // Only the first sorted class can take the initial selection, and only when it
                    // has a definition. If it has none, no entry is selected here.
                    if (i == 0)
                    {
                        EventSystem.current.SetSelectedGameObject(tempObj.GetButtonObject());
                    }
                }
            }

            // Add DLC info

            foreach (var dlcconfig in DLCManager.Instance.GetUnownedDLCConfigs())
            {
                // One locked entry per actor id, so a DLC with three actors adds three entries
                // after the class entries.
                foreach (var id in dlcconfig.ActorIDs)
                {
                    AltarClassHeroBhv tempObj = m_classObjectPool.Spawn(m_classObjectPool.transform).GetComponent<AltarClassHeroBhv>();
                    tempObj.InitDLCLocked(dlcconfig);
                    m_trackObjs.Add(tempObj);
                }
            }

            // All spawning happens before this single yield, in the frame the coroutine starts.
            yield return 0;
        }
        #endregion


        #region Public Functions

        public override void OnScreenPushed(UiScreenPushParams pushParams = null)
        {
            base.OnScreenPushed(pushParams);

            Init();
        }

        public override void OnScreenPopped()
        {
            base.OnScreenPopped();

            // Entries are recycled before the altar buttons are rechecked and the game mode is
            // saved.
            foreach (var progressObj in m_trackObjs)
            {
                progressObj.OnRecycle();

                m_classObjectPool.Recycle(progressObj.gameObject);
            }

            m_trackObjs.Clear();
            SingletonMonoBehaviour<AltarOfHopeBhv>.Instance.CheckToEnableSubScreenButtons();

            SaveUtils.SaveCurrentGameMode();
        }


        public void OnClassButtonHoverChanged()
        {
            GameObject currentSelectedGo = EventSystem.current.currentSelectedGameObject;
            // Auto-scrolling happens only with controller input and a current selection, and it
            // centres the selected entry in m_scrollRect.
            if (currentSelectedGo != null && SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
            {
                RectTransform selectableRectTransform = currentSelectedGo.GetComponent<RectTransform>();

                m_scrollRect.ScrollToCeneter(selectableRectTransform);
            }
        }
        #endregion
        #region Event Handler Functions

        protected override void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
        {
            base.HandleEventLanguageFallbacksSet(obj);

            // Forwards the language change to every entry currently spawned. Recycled entries are
            // not touched.
            foreach (var progressObj in m_trackObjs)
            {                
                progressObj.HandleLanguageChange();
            }
        }

        #endregion
    }
}

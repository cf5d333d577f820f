/*
 * Builds the altar memory sub-screen. On push it initializes the "memory" unlock track. It then
 * spawns one pooled memory entry for each actor instance that passes a filter, and shows a
 * placeholder object when none pass. Spawned entries are kept in a list so that pop, re-push and
 * language changes can reach each one, and ClearActorObjects returns them all to the pool. One
 * director animates the memory button: the hover timeline plays forward on enter and in reverse on
 * exit, while a milestone click switches it to the click timeline. GoBack first closes an open
 * selection panel and reselects the slot that opened it.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Campaign;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Inputs;
using Assets.Code.Library;
using Assets.Code.Locale.Events;
using Assets.Code.Unlock;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using UnityEngine;
using UnityEngine.Playables;

namespace Assets.Code.UI.Screens
{
    public class AltarMemorySubScreenBhv : SubScreenElementBhv
    {
        [SerializeField] private AltarProgressTrackBaseBhv m_memoryProgressTrack;
        [SerializeField] private GameObjectPoolBhv m_actorMemoryPool;
        [SerializeField] private AltarMemorySelectionPanelBhv m_selectionPanel;
        [SerializeField] private PlayableDirector m_memoryButtonDirector;
        [SerializeField] private PlayableAsset m_hoverAsset;
        [SerializeField] private PlayableAsset m_clickAsset;
        [SerializeField] private ResourceDatabaseUnlockTrack m_resourceDatabaseUnlockTrack;
        [SerializeField] private GameObject m_noMemoriedActorsObj;
        
        /// <summary>
        /// Set by the panel's OnOpenPanel event. GoBack reselects this slot after closing the
        /// panel.
        /// </summary>
        private GameObject m_previouslyOpenedMemorySlot;
        /// <summary>
        /// Every entry spawned from m_actorMemoryPool since the last clear. ClearActorObjects
        /// recycles them and empties this list.
        /// </summary>
        private List<GameObject> m_actorObjectsAdded = new List<GameObject>();

        public override void OnScreenPushed(UiScreenPushParams pushParams = null)
        {
            base.OnScreenPushed(pushParams);
            var unlockTrackDef = SingletonMonoBehaviour<Library<string, UnlockTrackDefinition>>.Instance.GetLibraryElement("memory");
            // Passed to the progress track as its milestone-click callback. It switches the button
            // director from hover to the click timeline.
            void OpenSelectionPanelOnMilestoneClick()
            {
                //By default the memory button will start the hover pose, reset that to the beginning and then play the click pose
                m_memoryButtonDirector.extrapolationMode = DirectorWrapMode.None;
                // Extrapolation is set to None, unlike hover's Hold, and the director is rewound
                // so the click timeline starts from time zero.
                PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_memoryButtonDirector);
                m_memoryButtonDirector.Play(m_clickAsset);
            }

            // When the editor pref is set, every actor whose roster status is not HIRE passes.
            // Otherwise only actors with at least one RUN_SURVIVE count pass. Only one of the two
            // conditions is ever applied.
            bool MemoryActorPredicate(ActorInstance actor)
            {
                var result = true;
                if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.ALTAR_OF_HOPE_ALL_MEMORIES))
                {
                    result &= SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetReadOnlyRosterEntryByActorGuid(actor.ActorGuid).GetRosterStatus() != RosterStatusType.HIRE;
                }
                else
                {
                    result &= actor.GetActorCount(ActorCountType.RUN_SURVIVE) > 0;
                }
                return result;
            }

            m_memoryProgressTrack.Init(unlockTrackDef, null, OpenSelectionPanelOnMilestoneClick);
            m_memoryProgressTrack.SetMilestoneAutoAnchoringActive(false);
            
            // Clearing before spawning keeps a re-push from piling a second set of entries on the
            // first.
            ClearActorObjects();

            var memoriedActorInstances = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElements(MemoryActorPredicate);
            
            if (memoriedActorInstances.Count > 0)
            {
                foreach (var memoriedActorInstance in memoriedActorInstances)
                {
                    // Each entry is parented under the pool's own transform and given the actor
                    // guid plus the shared selection panel.
                    var actorMemoryObj = m_actorMemoryPool.Spawn(m_actorMemoryPool.transform);
                    actorMemoryObj.GetComponent<AltarMemoryActorBhv>().Init(memoriedActorInstance.ActorGuid, m_selectionPanel);
                    m_actorObjectsAdded.Add(actorMemoryObj);
                }
            }
            
            // The placeholder shows only when no actor passed the filter.
            m_noMemoriedActorsObj.SetActive(memoriedActorInstances.Count == 0);
        }

        public override void OnScreenPopped()
        {
            base.OnScreenPopped();
            ClearActorObjects();
            // Releases the progress track's own objects, alongside the recycled memory entries.
            m_memoryProgressTrack.OnRecycle();
            SaveUtils.SaveCurrentGameMode(null);
        }

        protected override void AddListeners()
        {
            base.AddListeners();
            // Records which slot opened the panel so that GoBack can return focus to it.
            m_selectionPanel.OnOpenPanel += PanelOpened;
            InputSystemBhv.AddListener("CharacterSheet", HandleInputCharacterSheetUi);
        }

        protected override void RemoveListeners()
        {
            base.RemoveListeners();
            m_selectionPanel.OnOpenPanel -= PanelOpened;
            InputSystemBhv.RemoveListener("CharacterSheet", HandleInputCharacterSheetUi);
            
			//Close the character sheet (it is possible that a memory actor character sheet is open but off screen)
			if (SingletonMonoBehaviour<CommonUiBhv>.Instance.IsCharacterSheetOpen)
			{
				SingletonMonoBehaviour<CommonUiBhv>.Instance.HideCharacterSheet();
			}
        }

        /// <summary>
        /// Forwards a language-fallback change to the progress track and to each spawned memory
        /// entry so they can re-render their text.
        /// </summary>
        protected override void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
        {
            base.HandleEventLanguageFallbacksSet(obj);
            m_memoryProgressTrack.HandleLanguageChange();
            foreach (var memoryActorObj in m_actorObjectsAdded)
            {
                memoryActorObj.GetComponent<AltarMemoryActorBhv>().HandleLanguageChange();
            }
        }

        private void PanelOpened(GameObject obj)
        {
            m_previouslyOpenedMemorySlot = obj;
        }

        /// <summary>
        /// Returns false while the selection panel is open: the panel closes and focus returns to
        /// its slot, but the screen stays. Returns true otherwise, so the back action proceeds.
        /// </summary>
        public override bool GoBack()
        {
            if (m_selectionPanel.IsActive)
            {
                m_selectionPanel.Close();
                StartCoroutine(CommonUiBhv.WaitThenSelect(m_previouslyOpenedMemorySlot));
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// On the performed phase, toggles the shared character sheet, opening on the Skills tab by
        /// default.
        /// </summary>
        private void HandleInputCharacterSheetUi(string actionName, InputActionDelegateValues values)
        {
            if (values.m_performed)
            {
                var commonUiBhv = SingletonMonoBehaviour<CommonUiBhv>.Instance;
                commonUiBhv.ToggleCharacterSheetWithDefault(CharacterSheetUiBhv.Tab.Skills, false);
            }
        }

        /// <summary>
        /// Called when the pointer enters the memory button. A leftover click timeline is forced to
        /// its end and replaced by hover. A hover still reversing from an exit stops reversing and
        /// resumes. Hold then keeps the hover pose at its last frame.
        /// </summary>
        public void OnMemoryButtonEnter()
        {
            if (m_memoryButtonDirector.playableAsset == m_clickAsset)
            {
                PlayableDirectorUtil.ForceDirectorToEndOfTimeline(m_memoryButtonDirector);
                m_memoryButtonDirector.playableAsset = m_hoverAsset;
            }
                
            if (PlayableDirectorUtil.IsPlayingReverse(m_memoryButtonDirector) && m_memoryButtonDirector.playableAsset == m_hoverAsset)
            {
                PlayableDirectorUtil.StopPlayReverse(m_memoryButtonDirector);
                m_memoryButtonDirector.Resume();
            }
            
            m_memoryButtonDirector.extrapolationMode = DirectorWrapMode.Hold;
            m_memoryButtonDirector.Play(m_hoverAsset);
        }

        public void OnMemoryButtonExit()
        {
            //Once the click asset starts don't play anymore hovor timeline stuff, it will reset and prematurely play the fill
            if (m_memoryButtonDirector.playableAsset == m_clickAsset)
            {
                return;
            }
            
            //Turn off the packs display whenever either the button or the unlock track item exits, whichever happens 1st
            m_memoryProgressTrack.OnIconHoverExit();
            
            // Extrapolation is set to None and hover is played in reverse, so the pose unwinds
            // back to the start.
            m_memoryButtonDirector.extrapolationMode = DirectorWrapMode.None;
            if (m_memoryButtonDirector.playableAsset == m_hoverAsset)
            {
                PlayableDirectorUtil.PlayReverse(m_memoryButtonDirector);
            }
        }
        
        /// <summary>
        /// Each entry's OnRecycle runs before it goes back to the pool. The list is emptied
        /// afterwards so that no recycled object stays referenced.
        /// </summary>
        private void ClearActorObjects()
        {
            foreach (var memoryActorObj in m_actorObjectsAdded)
            {
                memoryActorObj.GetComponent<AltarMemoryActorBhv>().OnRecycle();
                m_actorMemoryPool.Recycle(memoryActorObj);
            }
            m_actorObjectsAdded.Clear();
        }
    }
}

/*
 * Loads quest step definitions from a text resource database, then runs two follow-up validation
 * passes that depend on the inn bonus and loot libraries. Each pass runs as soon as its library is
 * ready: directly in InitInternal if that library has already finished initializing, otherwise
 * when an EventLibraryLoaded for it arrives. Two flags keep each pass to one run per load.
 * DestroyInternal clears the flags and unsubscribes, so a later init starts again from a clean
 * state.
 */
using FMODUnity;
using UnityEngine;
using Assets.Code.Actor;
using Assets.Code.Events;
using Assets.Code.Inn;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Loot;
using Assets.Code.Math.Randomizer;
using Assets.Code.Quirk;
using Assets.Code.Resource;
using Assets.Code.UI;
using Assets.Code.Unlock;
using Assets.Code.Utils;

namespace Assets.Code.Quest
{
    public class LibraryQuestStep : Library<string, QuestStepDefinition>
    {
        [SerializeField]
        private ResourceDatabaseText m_ResourceDatabase;

        /// <summary>
        /// Guards for the two follow-up passes; each is set on the first run and reset only in
        /// DestroyInternal.
        /// </summary>
        private bool m_IsPostInnBonusLibraryLoadCalled = false;
        private bool m_IsPostLootLibraryLoadCalled = false;

        protected override void InitInternal()
        {
            int numOfElements = m_ResourceDatabase.GetNumberOfResources();
            for (int i = 0; i < numOfElements; i++)
            {
                ResourceText resourceDefinition = m_ResourceDatabase.GetResourceAtIndex(i);
                QuestStepDefinition newLibraryElement = new QuestStepDefinition(resourceDefinition.m_Name, resourceDefinition.m_Data);
                newLibraryElement.Init();
                // All steps are added before either follow-up pass, because each pass walks the
                // full element list.
                this.AddLibraryElement(newLibraryElement);
            }

            // post data-driven library loading
            if (SingletonMonoBehaviour<Library<string, InnBonusDefinition>>.Instance.IsInitializationFinished())
            {
                // The inn bonus library already finished before this one, so no load event for it
                // will come; the pass has to run now.
                PostInnBonusLibraryLoad();
            }
            if (SingletonMonoBehaviour<Library<string, Table<LootOption, Reward<LootType>>>>.Instance.IsInitializationFinished())
            {
                PostLootLibraryLoad();
            }
            // Subscribed after the direct checks. If a library that was already handled raises its
            // load event again, the flag turns the second call into a no-op.
            EventManager.AddListener<EventLibraryLoaded>(OnLibraryLoad);
        }

        protected override void DestroyInternal()
        {
            this.m_IsPostInnBonusLibraryLoadCalled = false;
            this.m_IsPostLootLibraryLoadCalled = false;
            EventManager.RemoveListener<EventLibraryLoaded>(OnLibraryLoad);
        }

        private void OnLibraryLoad(EventLibraryLoaded evt)
        {
            // Matches on the concrete library types, while InitInternal's readiness checks go
            // through the generic singleton types.
            if (evt.m_LibraryType == typeof(LibraryInnBonus))
            {
                PostInnBonusLibraryLoad();
            }
            if (evt.m_LibraryType == typeof(Assets.Code.Loot.LibraryLoot))
            {
                PostLootLibraryLoad();
            }
        }

        public void PostInnBonusLibraryLoad()
        {
            if (!m_IsPostInnBonusLibraryLoadCalled)
            {
                // The flag is set before the loop, so the pass is already marked as done even if a
                // step's validation throws partway.
                m_IsPostInnBonusLibraryLoadCalled = true;
                foreach (QuestStepDefinition questStepDefinition in this.GetLibraryElements())
                {
                    // Per-step check that the shown code runs only after the inn bonus library is
                    // loaded.
                    questStepDefinition.PostInnBonusLibraryLoadValidate();
                }
            }
        }

        public void PostLootLibraryLoad()
        {
            if (!m_IsPostLootLibraryLoadCalled)
            {
                m_IsPostLootLibraryLoadCalled = true;
                foreach (QuestStepDefinition questStepDefinition in this.GetLibraryElements())
                {
                    // Same pattern as the inn bonus pass, for checks that need the loot table
                    // library.
                    questStepDefinition.PostLootLibraryLoadValidate();
                }
            }
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return this.m_ResourceDatabase;
        }

        /// <summary>
        /// Returns true to the base Library's empty-elements hook, as LibraryQuest does.
        /// </summary>
        protected override bool GetIsEmptyElementsValid()
        {
            return true;
        }
    }
}

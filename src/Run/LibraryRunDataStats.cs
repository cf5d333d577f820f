/*
 * Keeps RunDataStats parsed from CSV and checks them against five other libraries. Each check runs
 * only once its library is ready. On init, every library that has already finished is validated at
 * once, and the class then listens for EventLibraryLoaded to catch the rest. One flag per pass
 * limits each pass to one run per init. DestroyInternal clears the flags and unsubscribes, so a
 * later init starts over. The DEBUG_SKIP_VALIDATION editor pref skips the checks but still marks
 * the pass as done.
 */
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Loot;
using Assets.Code.Map.Generation.Route;
using Assets.Code.Math.Randomizer;
using Assets.Code.Utils;

namespace Assets.Code.Run
{
    public class LibraryRunDataStats : LibraryDataContainerCsv<RunDataStats>
    {
        /// <summary>
        /// A flag turns true once its pass has run or been skipped. Later triggers from init or
        /// from a load event then do nothing.
        /// </summary>
        private bool m_IsPostLootLibraryLoadInitialized;
        private bool m_IsPostBattleConfigurationTableLibraryLoadInitialized;
        private bool m_IsPostItemLibraryLoadInitialized;
        private bool m_IsPostRunValueTransactionLoadInitialized;
        private bool m_IsPostRouteLibraryLoadInitialized;

        public LibraryRunDataStats() : base((parseId, csvText) => new RunDataStats(parseId, csvText))
        {
        }

        protected override void InitInternal()
        {
            // The passes below iterate GetLibraryElements, so they see whatever the base init has
            // loaded by this point.
            base.InitInternal();

            // A library that finished before this one is validated now instead of waiting for its
            // event. If its event still arrives later, the flag turns that second call into a
            // no-op.
            if(SingletonMonoBehaviour<Library<string, Table<LootOption, Reward<LootType>>>>.Instance.IsInitializationFinished())
            {
                PostLootLibraryLoadInit();
            }
            if (SingletonMonoBehaviour<Library<string, Table<BattleConfigurationOption, string>>>.Instance.IsInitializationFinished())
            {
                PostBattleConfigurationTableLibraryLoadInit();
            }
            if (SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.IsInitializationFinished())
            {
                PostItemLibraryLoadInit();
            }
            if (SingletonMonoBehaviour<Library<string, RunValueTransactionDefinition>>.Instance.IsInitializationFinished())
            {
                PostRunValueTransactionLibraryLoadInit();
            }
            if (SingletonMonoBehaviour<Library<string, RouteDefinition>>.Instance.IsInitializationFinished())
            {
                PostRouteLibraryLoadInit();
            }

            // Subscribing after the immediate checks lets libraries that are still loading trigger
            // their pass when their load event fires.
            EventManager.AddListener<EventLibraryLoaded>(OnLibraryLoad);
        }

        protected override void DestroyInternal()
        {
            // Clearing the flags lets the next InitInternal run every pass again. Removing the
            // listener stops this library from reacting to load events after it is destroyed.
            base.DestroyInternal();

            m_IsPostLootLibraryLoadInitialized = false;
            m_IsPostBattleConfigurationTableLibraryLoadInitialized = false;
            m_IsPostItemLibraryLoadInitialized = false;
            m_IsPostRunValueTransactionLoadInitialized = false;
            m_IsPostRouteLibraryLoadInitialized = false;

            EventManager.RemoveListener<EventLibraryLoaded>(OnLibraryLoad);
        }

        /// <summary>
        /// Matches the event's exact library class against each known class. An event for any other
        /// library type falls through every if and is ignored.
        /// </summary>
        private void OnLibraryLoad(EventLibraryLoaded evnt)
        {
            if (evnt.m_LibraryType == typeof(LibraryLoot))
            {
                PostLootLibraryLoadInit();
            }
            if(evnt.m_LibraryType == typeof(LibraryBattleConfigurationTables))
            {
                PostBattleConfigurationTableLibraryLoadInit();
            }
            if(evnt.m_LibraryType == typeof(LibraryItem))
            {
                PostItemLibraryLoadInit();
            }
            if(evnt.m_LibraryType == typeof(LibraryRunValueTransaction))
            {
                PostRunValueTransactionLibraryLoadInit();
            }
        }

        /// <summary>
        /// If the skip pref is on, the flag is still set. Turning the pref off afterwards does not
        /// bring the pass back until the library is destroyed and initialized again.
        /// </summary>
        private void PostLootLibraryLoadInit()
        {
            if (!m_IsPostLootLibraryLoadInitialized)
            {
                if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION))
                {
                    foreach (RunDataStats runDataStats in GetLibraryElements())
                    {
                        runDataStats.PostLootLibraryLoadValidate();
                    }
                }

                m_IsPostLootLibraryLoadInitialized = true;
            }
        }

        /// <summary>
        /// Same guard as the loot pass, so a repeated event or the init check runs this validation
        /// at most once.
        /// </summary>
        private void PostBattleConfigurationTableLibraryLoadInit()
        {
            if (!m_IsPostBattleConfigurationTableLibraryLoadInitialized)
            {
                if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION))
                {
                    foreach (RunDataStats runDataStats in GetLibraryElements())
                    {
                        runDataStats.PostBattleConfigurationTableLibraryLoadValidate();
                    }
                }

                m_IsPostBattleConfigurationTableLibraryLoadInitialized = true;
            }
        }

        private void PostItemLibraryLoadInit()
        {
            if (!m_IsPostItemLibraryLoadInitialized)
            {
                if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION))
                {
                    foreach (RunDataStats runDataStats in GetLibraryElements())
                    {
                        runDataStats.PostItemLibraryLoadValidate();
                    }
                }

                m_IsPostItemLibraryLoadInitialized = true;
            }
        }

        /// <summary>
        /// Uses its own flag, which DestroyInternal also resets. The set of reset flags must stay
        /// in step with the passes.
        /// </summary>
        private void PostRunValueTransactionLibraryLoadInit()
        {
            if (!m_IsPostRunValueTransactionLoadInitialized)
            {
                if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION))
                {
                    foreach (RunDataStats runDataStats in GetLibraryElements())
                    {
                        runDataStats.PostRunValueTransactionLoadValidate();
                    }
                }

                m_IsPostRunValueTransactionLoadInitialized = true;
            }
        }

        /// <summary>
        /// Runs over every loaded RunDataStats, so stats loaded after this pass has run are not
        /// checked by it.
        /// </summary>
        private void PostRouteLibraryLoadInit()
        {
            if (!m_IsPostRouteLibraryLoadInitialized)
            {
                if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION))
                {
                    foreach (RunDataStats runDataStats in GetLibraryElements())
                    {
                        runDataStats.PostRouteLibraryLoadValidate();
                    }
                }

                m_IsPostRouteLibraryLoadInitialized = true;
            }
        }
    }
}

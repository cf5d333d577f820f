/*
 * Loads every condition definition from a text resource database, then runs cross-library
 * validation on the definitions once each dependent library has finished loading. Dependencies
 * already finished when InitInternal runs are validated at once. Dependencies that finish later
 * are caught through EventLibraryLoaded, which OnLibraryLoad routes by exact library type. One
 * bool per dependency makes each Post*Init pass run at most once, whichever path reaches it first.
 * DestroyInternal clears the flags of the six libraries InitInternal checks and unsubscribes, so a
 * later InitInternal can run those passes again.
 */
using Assets.Code.Actor;
using Assets.Code.Affinity;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Dot;

using Assets.Code.Quest;
using Assets.Code.Resource;
using Assets.Code.Token;
using Assets.Code.Utils;

namespace Assets.Code.Condition
{
    class LibraryCondition : Library<string, ConditionDefinition>
    {
        /// <summary>
        /// Source of the raw condition text, and also what GetResourceDatabase returns.
        /// </summary>
        public ResourceDatabaseText m_ResourceDatabase;

        /// <summary>
        /// Each flag is set after its pass, so a library found finished in InitInternal and later
        /// announced by an event is still validated only once.
        /// </summary>
        private bool m_IsPostItemLibraryLoadInitialized;
        private bool m_IsPostTokenLibraryLoadInitialized;
        private bool m_IsPostDotLibraryLoadInitialized;
        private bool m_IsPostSkillLibraryLoadInitialized;
        private bool m_IsPostActorClassLibraryLoadInitialized;
        private bool m_IsPostAffinityRelationshipLibraryLoadInitialize;
        private bool m_IsPostQuestLibraryLoadInitialize;
        private bool m_IsPostQuestStepLibraryLoadInitialize;

        protected override void InitInternal()
        {
            // Each resource becomes one ConditionDefinition built from resource.m_Name and
            // resource.m_Data. All definitions are added before any validation pass, so every pass
            // sees the complete set.
            int numberOfResources = m_ResourceDatabase.GetNumberOfResources();
            for (int i = 0; i < numberOfResources; i++)
            {
                ResourceText resource = m_ResourceDatabase.GetResourceAtIndex(i);
                ConditionDefinition condition = new ConditionDefinition(resource.m_Name, resource.m_Data);
                AddLibraryElement(condition);
            }

            // These checks cover dependencies already finished. The listener registered at the end
            // handles the ones that finish later. Affinity relationship validation is reached only
            // from this check, not from OnLibraryLoad.
            if(SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.IsInitializationFinished())
            {
                PostItemLibraryLoadInit();
            }

            if(SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.IsInitializationFinished())
            {
                PostTokenLibraryLoadInit();
            }

            if(SingletonMonoBehaviour<Library<string, DotDefinition>>.Instance.IsInitializationFinished())
            {
                PostDotLibraryLoadInit();
            }

            if(SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.IsInitializationFinished())
            {
                PostSkillLibraryLoadInit();
            }

            if(SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.IsInitializationFinished())
            {
                PostActorClassLibraryLoadInit();
            }

            if(SingletonMonoBehaviour<Library<string, AffinityRelationshipDefinition>>.Instance.IsInitializationFinished())
            {
                PostAffinityRelationshipLibraryLoadInit();
            }

            // Registered after the checks above. A dependency reached both ways is still validated
            // once because of the per-library flags.
            Assets.Code.Events.EventManager.AddListener<Assets.Code.Library.EventLibraryLoaded>(OnLibraryLoad);
        }

        /// <summary>
        /// Resetting these flags before removing the listener lets a fresh InitInternal repeat the
        /// six passes it triggers directly.
        /// </summary>
        protected override void DestroyInternal()
        {
            m_IsPostItemLibraryLoadInitialized = false;
            m_IsPostTokenLibraryLoadInitialized = false;
            m_IsPostDotLibraryLoadInitialized = false;
            m_IsPostSkillLibraryLoadInitialized = false;
            m_IsPostActorClassLibraryLoadInitialized = false;
            m_IsPostAffinityRelationshipLibraryLoadInitialize = false;
            Assets.Code.Events.EventManager.RemoveListener<Assets.Code.Library.EventLibraryLoaded>(OnLibraryLoad);
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return this.m_ResourceDatabase;
        }

        /// <summary>
        /// Compares against the exact concrete library type, so a subclass would not match. Quest
        /// and quest step validation are reached only from here.
        /// </summary>
        private void OnLibraryLoad(EventLibraryLoaded evnt)
        {
            if (evnt.m_LibraryType == typeof(LibraryItem))
            {
                PostItemLibraryLoadInit();
            }
            else if (evnt.m_LibraryType == typeof(LibraryToken))
            {
                PostTokenLibraryLoadInit();
            }
            else if (evnt.m_LibraryType == typeof(LibraryDot))
            {
                PostDotLibraryLoadInit();
            }
            else if (evnt.m_LibraryType == typeof(LibraryActorDataSkill))
            {
                PostSkillLibraryLoadInit();
            }
            else if (evnt.m_LibraryType == typeof(LibraryActorDataClass))
            {
                PostActorClassLibraryLoadInit();
            }
            else if (evnt.m_LibraryType == typeof(LibraryQuest))
            {
                PostQuestLibraryLoadInit();
            }
            else if (evnt.m_LibraryType == typeof(LibraryQuestStep))
            {
                PostQuestStepLibraryLoadInit();
            }
        }

        /// <summary>
        /// With DEBUG_SKIP_VALIDATION set, the pass does nothing but still sets the flag, so the
        /// pref is read only once for each dependency.
        /// </summary>
        private void PostItemLibraryLoadInit()
        {
            if (m_IsPostItemLibraryLoadInitialized == false)
            {
                if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION) == false)
                {
                    // Every loaded definition gets its PostItemLibraryLoadValidate call. The
                    // token, dot, skill and actor class passes below follow the same pattern with
                    // their own validate methods.
                    foreach (ConditionDefinition conditionDefinition in GetLibraryElements())
                    {
                        conditionDefinition.PostItemLibraryLoadValidate();
                    }
                }

                m_IsPostItemLibraryLoadInitialized = true;
            }
        }

        private void PostTokenLibraryLoadInit()
        {
            if (m_IsPostTokenLibraryLoadInitialized == false)
            {
                if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION) == false)
                {
                    foreach (ConditionDefinition conditionDefinition in GetLibraryElements())
                    {
                        conditionDefinition.PostTokenLibraryLoadValidate();
                    }
                }

                m_IsPostTokenLibraryLoadInitialized = true;
            }
        }

        private void PostDotLibraryLoadInit()
        {
            if (m_IsPostDotLibraryLoadInitialized == false)
            {
                if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION) == false)
                {
                    foreach (ConditionDefinition conditionDefinition in GetLibraryElements())
                    {
                        conditionDefinition.PostDotLibraryLoadValidate();
                    }
                }

                m_IsPostDotLibraryLoadInitialized = true;
            }
        }

        private void PostSkillLibraryLoadInit()
        {
            if (m_IsPostSkillLibraryLoadInitialized == false)
            {
                if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION) == false)
                {
                    foreach (ConditionDefinition conditionDefinition in GetLibraryElements())
                    {
                        conditionDefinition.PostSkillLibraryLoadValidate();
                    }
                }

                m_IsPostSkillLibraryLoadInitialized = true;
            }
        }

        private void PostActorClassLibraryLoadInit()
        {
            if (m_IsPostActorClassLibraryLoadInitialized == false)
            {
                if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION) == false)
                {
                    foreach (ConditionDefinition conditionDefinition in GetLibraryElements())
                    {
                        conditionDefinition.PostActorClassLibraryLoadValidate();
                    }
                }

                m_IsPostActorClassLibraryLoadInitialized = true;
            }
        }

        /// <summary>
        /// Called only from InitInternal, when the affinity relationship library is already
        /// finished. It calls PostAffinityRelationshipLibraryLoadValidate on every definition.
        /// </summary>
        private void PostAffinityRelationshipLibraryLoadInit()
        {
            if (m_IsPostAffinityRelationshipLibraryLoadInitialize == false)
            {
                foreach (ConditionDefinition conditionDefinition in GetLibraryElements())
                {
                    conditionDefinition.PostAffinityRelationshipLibraryLoadValidate();
                }

                m_IsPostAffinityRelationshipLibraryLoadInitialize = true;
            }
        }

        /// <summary>
        /// Triggered when OnLibraryLoad sees LibraryQuest. It walks every definition the same way
        /// as the passes above.
        /// </summary>
        private void PostQuestLibraryLoadInit()
        {
            if (m_IsPostQuestLibraryLoadInitialize == false)
            {
                foreach (ConditionDefinition conditionDefinition in GetLibraryElements())
                {
                    conditionDefinition.PostQuestLibraryLoadValidate();
                }

                m_IsPostQuestLibraryLoadInitialize = true;
            }
        }

        /// <summary>
        /// Triggered when OnLibraryLoad sees LibraryQuestStep.
        /// </summary>
        private void PostQuestStepLibraryLoadInit()
        {
            if (m_IsPostQuestStepLibraryLoadInitialize == false)
            {
                foreach (ConditionDefinition conditionDefinition in GetLibraryElements())
                {
                    conditionDefinition.PostQuestStepLibraryLoadValidate();
                }

                m_IsPostQuestStepLibraryLoadInitialize = true;
            }
        }
    }
}

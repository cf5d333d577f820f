/*
 * Computes unlock-completion fractions from the current profile and pushes them into scriptable
 * float parameters. It does this once after the main installer has run, and again on every profile
 * change or unlock event that asks for a refresh. Each configured group gets the average progress
 * of its unlock ids. The roster classes get their own average. The total is the plain mean of all
 * group averages plus the class average. Listeners are added in Initialize and removed in
 * Deinitialize, and m_IsInitialized stops a second setup.
 */
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Profile.Events;
using Assets.Code.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Code.Actor;
using Assets.Code.Game;
using Assets.Code.Utils.Serialization;
using Assets.Code.Run.Events;
using UnityEngine.Serialization;
using Assets.Code.Item.Events;
using Assets.Code.Skill.Events;
using Assets.Code.Story.Events;
using Assets.Code.Run;
using Assets.Code.Quest;
using Assets.Code.Library;

namespace Assets.Code.Profile
{
    public class InjectProfileValuesBhv : MonoBehaviour
    {
        /// <summary>
        /// Groups a set of unlock ids with the parameter that receives their average progress.
        /// </summary>
        [Serializable]
        public class UnlockPair
        {
            [SerializeField]
            private StringValues m_unlockIds;

            [SerializeField]
            private ScriptableFloatParameter m_progressFloatParameter;

            public IReadOnlyList<string> UnlockIds => m_unlockIds.values;

            public void InjectProgress(float progress)
            {
                // A group may have no parameter assigned. Its average is still computed and still
                // counts toward the total.
                if (m_progressFloatParameter == null)
                {
                    return;
                }

                m_progressFloatParameter?.SetValue(progress);
            }
        }

        /// <summary>
        /// The count of groups sets the divisor of the total, because the divisor is the group
        /// count plus one for the class average.
        /// </summary>
        [SerializeField]
        private List<UnlockPair> m_unlockPairs;

        /// <summary>
        /// Receives the average unlock progress over all classes flagged to populate the roster.
        /// </summary>
        [SerializeField]
        private ScriptableFloatParameter m_classProgressFloatParameter;

        [SerializeField]
        private ScriptableFloatParameter m_totalProgressFloatParameter;

        /// <summary>
        /// Set only after listeners are added and the first values are injected. Deinitialize
        /// checks it so listeners are only removed once added.
        /// </summary>
        private bool m_IsInitialized;

        private void Start()
        {
            // Outside play mode nothing registers, so an edit-mode instance never hooks events or
            // touches the profile.
            var isPlaying = Application.IsPlaying(this);
            if (!isPlaying)
            {
                return;
            }

            // Initialize is deferred until the main installer has finished, because it reads
            // ProfileBhv and the class library.
            Globals.RegisterPostInstallerCallback<IMainInstaller>(Initialize);
        }

        private void Initialize()
        {
            if (m_IsInitialized)
            {
                return;
            }

            AddListeners();

            InjectCurrentValues();

            m_IsInitialized = true;
        }

        private void OnDestroy()
        {
            Deinitialize();
        }

        private void OnApplicationQuit()
        {
            Deinitialize();
        }

        private void Deinitialize()
        {
            if (!m_IsInitialized)
            {
                return;
            }

            RemoveListeners();
        }

        private void InjectCurrentValues()
        {
            var profile = ProfileBhv.Instance.GetCurrentProfile();

            float progress = 0;

            // Runs from the last group to the first. The sum is the same in either order.
            for (var i = m_unlockPairs.Count - 1; i > -1; i--)
            {
                float thisProgress = 0;

                var pair = m_unlockPairs[i];

                var count = 0;
                foreach (var unlockId in pair.UnlockIds)
                {
                    thisProgress += profile.GetUnlockCollectionProgress(unlockId);
                    count++;
                }

                // Example: ids at 1.0 and 0.5 give 1.5 / 2 = 0.75 for this group.
                var finalProgress = thisProgress / (count * 1f);
                m_unlockPairs[i].InjectProgress(finalProgress);

                progress += finalProgress;
            }

            // Only classes whose IsPopulateInRoster is true count toward class progress.
            var playerClasses = Library<string, ActorDataClass>.Instance.GetLibraryElements(actorDataClass =>
            {
                return actorDataClass.IsPopulateInRoster;
            });
            var classProgress = 0f;
            var classCount = 0;
            foreach (var playerClass in playerClasses)
            {
                classProgress += profile.GetUnlockCollectionProgress(playerClass.Id);
                classCount++;
            }

            var finalClassProgress = classProgress / (classCount * 1f);
            m_classProgressFloatParameter.SetValue(finalClassProgress);

            progress += finalClassProgress;

            // Example: two groups at 0.75 and 0.25 with class progress 0.5 give (0.75 + 0.25 +
            // 0.5) / (2 + 1) = 0.5.
            var finalTotalProgress = progress / (m_unlockPairs.Count + 1);
            m_totalProgressFloatParameter?.SetValue(finalTotalProgress);
        }

        private void AddListeners()
        {
            EventManager.AddListener<EventProfileUnlock>(Handle_EventProfileUnlock);
            EventManager.AddListener<EventCurrentProfileChanged>(Handle_EventCurrentProfileChanged);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventProfileUnlock>(Handle_EventProfileUnlock);
            EventManager.RemoveListener<EventCurrentProfileChanged>(Handle_EventCurrentProfileChanged);
        }

        private void Handle_EventProfileUnlock(EventProfileUnlock evt)
        {
            // Unlock events without the save-or-refresh flag are ignored, so a batch of such
            // unlocks causes no recalculation.
            if (evt.m_ShouldSaveOrRefresh)
            {
                InjectCurrentValues();
            }
        }

        private void Handle_EventCurrentProfileChanged(EventCurrentProfileChanged evt)
        {
            InjectCurrentValues();
        }
    }
}

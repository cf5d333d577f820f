/*
 * Abstract base for a timeline presentation on an object that also has a PlayableDirector and a
 * PartyPresentationBhv. Awake hides every child and registers InitDebug as a post-install callback
 * for GameInstaller. When no starting scene is named, or the starting scene is this object's
 * scene, InitDebug turns on debug mode, poses the first frame and shows the children. Subclasses
 * run RunPresentationTimeline as a coroutine. It rewinds and plays the director, runs the subclass
 * start hook, waits for the director and then calls the completion hook.
 */
using Assets.Code.Animation;
using Assets.Code.Loading;
using Assets.Code.Tests;
using Assets.Code.Utils;
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;

namespace Assets.Code.Presentation
{
    [RequireComponent(typeof(PlayableDirector), typeof(PartyPresentationBhv))]
    public abstract class HeroPresentationController : MonoBehaviour, IMonobehaviourValidationTest
    {
        /// <summary>
        /// Only InitDebug sets this flag to true.
        /// </summary>
        private bool m_IsDebug;

        private PartyPresentationBhv m_PartyPresentation;

        protected bool IsDebug
        {
            get
            {
                return m_IsDebug;
            }
        }

        protected PartyPresentationBhv PartyPresentation
        {
            get
            {
                if (m_PartyPresentation == null)
                {
                    // The component is fetched lazily and cached. RequireComponent guarantees that
                    // it exists on the same object.
                    m_PartyPresentation = GetComponent<PartyPresentationBhv>();
                }
                return m_PartyPresentation;
            }
        }

        private PlayableDirector m_PlayableDirector;

        protected PlayableDirector PlayableDirector
        {
            get
            {
                if (m_PlayableDirector == null)
                {
                    m_PlayableDirector = GetComponent<PlayableDirector>();
                    // Hold is set on first access only, so once the timeline ends the director
                    // keeps its last frame.
                    m_PlayableDirector.extrapolationMode = DirectorWrapMode.Hold;
                }
                return m_PlayableDirector;
            }
        }

        protected virtual void Awake()
        {
            // Children stay hidden from Awake onward; within this class, only the debug path shows
            // them again.
            SetChildrenActive(false);
            Globals.RegisterPostInstallerCallback<GameInstaller>(InitDebug);
        }

        protected virtual void Start()
        {

        }

        void InitDebug()
        {
            string startingSceneName = TalbeVikSceneManagerBhv.Instance.StartingSceneName;
            // For example, an empty starting scene name, or one that equals this object's scene
            // name, switches on debug mode.
            if (string.IsNullOrEmpty(startingSceneName) ||
                startingSceneName.Equals(gameObject.scene.name))
            {
                m_IsDebug = true;
                // Setting time to 0 and calling Evaluate poses the first frame without starting
                // playback.
                PlayableDirector.time = 0;
                PlayableDirector.Evaluate();
                SetChildrenActive(true);
            }
        }

        protected virtual IEnumerator RunPresentationTimeline()
        {
            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(PlayableDirector);
            PlayableDirector.Play();
            // Yielding the nested enumerator runs OnTimelineStarted to completion while the
            // timeline plays, and only then does the wait on the director begin.
            yield return OnTimelineStarted();
            yield return new WaitForPlayableDirector(PlayableDirector);
            OnTimelineComplete();
        }

        protected abstract IEnumerator OnTimelineStarted();

        protected abstract void OnTimelineComplete();

        /// <summary>
        /// Set Children active or inactive
        /// </summary>
        protected virtual void SetChildrenActive(bool active)
        {
            // Only direct children are toggled. Deeper descendants keep their own active flags and
            // are hidden through their parent.
            for (int i = this.transform.childCount - 1; i > -1; --i)
            {
                this.transform.GetChild(i).gameObject.SetActive(active);
            }
        }

#region IMonobehaviourValidationTest
        /// <summary>
        /// Empty by default, so subclasses override it to validate their serialized fields.
        /// </summary>
        public virtual void SerializedFieldValidationTest()
        {

        }
#endregion IMonobehaviourValidationTest
    }
}

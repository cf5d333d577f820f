/*
 * Lets an input action skip the PlayableDirector's timeline to its end, but only when the
 * configured conditions hold against an IParameterSource on the same object. Update subscribes to
 * the input on its first run rather than in Start. After a skip, Update clears m_HasSkipped once
 * the director is no longer playing, so a later playback can be skipped again. A skip sets the
 * director's time to its duration and plays one fixed state on every child Animator that has a
 * controller.
 */
using Assets.Code.CommonLogic;
using Assets.Code.Inputs;
using UnityEngine;
using UnityEngine.Playables;

namespace Assets.Code.Debugging
{
    [RequireComponent(typeof(PlayableDirector))]
    public class SkipTimelineBhv : MonoBehaviour
    {
        [SerializeField]
        private string            m_InputActionName  = "Skip";
        [SerializeField]
        private string            m_AnimatorSkippedState = "idle_neutral";
        [SerializeField]
        private DynamicConditions m_Conditions;
        [SerializeField]
        private string            m_EditorPrefsOverride = "";

        private PlayableDirector  m_CachedPlayableDirector;
        private IParameterSource  m_ParameterSource;
        private bool              m_AttemptSkipTillSuccessful;
        private bool              m_HasSkipped;
        private bool              m_IsSubscribed;

        void Start()
        {
            m_CachedPlayableDirector = GetComponent<PlayableDirector>();
            m_ParameterSource = GetComponent<IParameterSource>();
        }

        void OnDestroy()
        {
            UnSubscribeEvents();
        }

        void Update()
        {
            if (m_HasSkipped && m_CachedPlayableDirector.state != UnityEngine.Playables.PlayState.Playing)
                m_HasSkipped = false;

            if (!m_IsSubscribed)
                SubscribeEvents();
            else if (!m_HasSkipped && m_AttemptSkipTillSuccessful)
                AttemptSkip();
        }

        void SubscribeEvents()
        {
            InputSystemBhv.AddListener(m_InputActionName, HandleInputSkipButton);
            m_IsSubscribed = true;
        }

        void UnSubscribeEvents()
        {
            // This guard means that if OnDestroy runs before the first Update, it does not remove
            // a listener that was never added.
            if (m_IsSubscribed)
            {
                InputSystemBhv.RemoveListener(m_InputActionName, HandleInputSkipButton);
                m_IsSubscribed = false;
            }
        }

        void HandleInputSkipButton(string inputName, InputActionDelegateValues values)
        {
            if (values.m_performed)
                AttemptSkip();
        }

        void AttemptSkip()
        {
            // Without an IParameterSource on the object, the conditions are never checked and no
            // skip happens.
            if (m_ParameterSource != null && m_Conditions.CheckConditions(m_ParameterSource))
            {
                m_CachedPlayableDirector.time = m_CachedPlayableDirector.duration;

                var animators = GetComponentsInChildren<Animator>();
                // The state name is hashed once per attempt and the hash is reused for all
                // animators.
                var hashedState = Animator.StringToHash(m_AnimatorSkippedState);

                foreach (var animator in animators)
                {
                    // Animators without a controller are skipped, since there is no state to play
                    // on them.
                    if (animator.runtimeAnimatorController != null)
                        animator.Play(hashedState);
                }

                m_HasSkipped = true;
            }
        }
    }
}

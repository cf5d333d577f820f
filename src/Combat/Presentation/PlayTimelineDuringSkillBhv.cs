/*
 * Plays this object's PlayableDirector each time a combat skill presentation uses the configured
 * skill. Listening starts once the combat game mode has finished entering, and stops when combat
 * starts exiting or the object is destroyed. A flag makes sure the listener is added and removed
 * at most once.
 */
using Assets.Code.Actor;
using Assets.Code.Combat.Events;
using Assets.Code.Events;
using Assets.Code.Game;
using UnityEngine;
using UnityEngine.Playables;

namespace Assets.Code.Combat.Presentation
{
    [RequireComponent(typeof(PlayableDirector))]
    public class PlayTimelineDuringSkillBhv : MonoBehaviour, IGameModeEnterComplete, IGameModeExitStart
    {
        [SerializeField]
        private ResourceSkillBase m_triggerSkill;

        private PlayableDirector m_PlayableDirector;

        private bool m_subscribed;

        private void Awake()
        {
            // Cached once; RequireComponent makes sure the director exists.
            m_PlayableDirector = GetComponent<PlayableDirector>();
        }

        private void AddListeners()
        {
            if(m_subscribed)
            {
                return;
            }

            EventManager.AddListener<EventCombatSkillPresentation>(Handle_EventCombatSkillPresentation);
            m_subscribed = true;
        }

        private void RemoveListeners()
        {
            if(!m_subscribed)
            {
                return;
            }

            EventManager.RemoveListener<EventCombatSkillPresentation>(Handle_EventCombatSkillPresentation);
            m_subscribed = false;
        }

        private void Handle_EventCombatSkillPresentation(EventCombatSkillPresentation evt)
        {
            // Skills are matched by asset name rather than by reference, so any skill asset with
            // the same name also triggers the director.
            if (evt.m_SkillPresentationData.SkillResource.name == m_triggerSkill.name)
            {
                m_PlayableDirector.Play();
            }
        }

        private void OnDestroy()
        {
            RemoveListeners();
        }

        public void OnGameModeEnterComplete(GameModeType enteringGameMode, bool isLoad)
        {
            // Other game modes are ignored, which limits listening to combat.
            if (enteringGameMode != GameModeType.COMBAT)
            {
                return;
            }

            AddListeners();
        }

        public void OnGameModeExitStart(GameModeType exitingGameMode)
        {
            if(exitingGameMode != GameModeType.COMBAT)
            {
                return;
            }

            RemoveListeners();
        }
    }
}

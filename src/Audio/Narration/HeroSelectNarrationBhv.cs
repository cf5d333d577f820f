/*
 * Queues recruit narration when a hero is added to the roster on the hero select screen. Its
 * listener is active only between entering and leaving the HERO_SELECT game mode. The added
 * actor's data id is the only tag.
 */
using UnityEngine;
using RedExternal;

using Assets.Code.Actor;
using Assets.Code.Campaign.Events;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Utils;

namespace Assets.Code.Audio.Narration
{
    public class HeroSelectNarrationBhv : MonoBehaviour, IGameModeEnterStart, IGameModeExitComplete
    {
        private void AddListeners()
        {
            EventManager.AddListener<EventHeroSelectRosterChanged>(HandleEventHeroSelectRosterChanged, priority: -1000);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventHeroSelectRosterChanged>(HandleEventHeroSelectRosterChanged);
        }

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (ReferenceEquals(enteringGameMode, GameModeType.HERO_SELECT))
            {
                AddListeners();
            }
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (ReferenceEquals(exitingGameMode, GameModeType.HERO_SELECT))
            {
                RemoveListeners();
            }
        }

        private void HandleEventHeroSelectRosterChanged(EventHeroSelectRosterChanged evt)
        {
            // Events can opt out of narration; those are logged and skipped before any lookup.
            if (!evt.m_playNarration)
            {
                RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Skipping recruit narration for actor \"{evt.m_actorGuid}\".", gameObject);
                return;
            }

            // Only additions queue narration; a removal from the roster does nothing.
            if (evt.m_addedToRoster)
            {
                ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(evt.m_actorGuid);
                // A missing actor instance is logged as a warning and skips the narration.
                if (actorInstance == null)
                {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Couldn't get {nameof(ActorInstance)} for actor GUID {evt.m_actorGuid} for hero select roster narration.", gameObject);
                    return;
                }

                var narrationTags = new System.Collections.Generic.List<string>()
                {
                    actorInstance.ActorDataId
                };
                NarrationMgr.Instance.Queue(NarrationType.RECRUIT_HERO, narrationTags);
            }
        }
    }
}

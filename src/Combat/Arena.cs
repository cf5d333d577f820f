/*
 * Tracks the single arena modifier active in combat, along with a cooldown that blocks a new one
 * from starting. Start and stop events set or clear the modifier by id, each round end ticks its
 * duration, and each round start reduces the cooldown. Changes are announced through
 * EventArenaModifierChanged. Both constructors register event listeners, so Destroy must be called
 * to remove them. The JSON constructor restores state before re-announcing the loaded modifier.
 */
using Assets.Code.Combat.ArenaModifier;
using Assets.Code.Combat.Events;
using Assets.Code.Duration;
using Assets.Code.Events;
using Assets.Code.Library;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Assets.Code.Combat
{
    public class Arena : IJsonSerializable
    {
        /// <summary>
        /// Null means no modifier is active, and CurrentArenaModifierId is derived from it.
        /// </summary>
        private ArenaModifierInstance m_ArenaModifierInstance;
        /// <summary>
        /// Rounds left before a new modifier may start; SetArenaModifier only starts one when this
        /// is exactly 0.
        /// </summary>
        private int m_ArenaModifierCooldown = 0;

        public Arena()
        {
            PostCreate(false);
        }

        private void PostCreate(bool isLoad)
        {
            // On load, the restored modifier is re-announced with a null previous id and the load
            // flag set.
            if (isLoad && m_ArenaModifierInstance != null && m_ArenaModifierInstance.m_Definition.m_Id != null)
            {
                EventArenaModifierChanged.Trigger(null, m_ArenaModifierInstance.m_Definition.m_Id, isLoad);
            }
            AddEventListeners();
        }

        public void Destroy()
        {
            RemoveEventListeners();
        }

        public Arena(JToken data)
        {
            // Fields are applied before PostCreate so that the load-time announcement sees the
            // restored modifier and cooldown.
            JsonSerializationUtils.PerFieldApplyTo(this, data);
            PostCreate(true);
        }

        public JToken ToJson()
        {
            return JsonSerializationUtils.PerFieldToJson(this);
        }

        public void AddEventListeners()
        {
            EventManager.AddListener<EventArenaModifierStart>(HandleEventArenaModifierStart);
            EventManager.AddListener<EventArenaModifierStop>(HandleEventArenaModifierStop);
            EventManager.AddListener<EventBattleStartRound>(HandleEventBattleStartRound);
            EventManager.AddListener<EventBattleEndRound>(HandleEventBattleEndRound);
        }

        public void RemoveEventListeners()
        {
            EventManager.RemoveListener<EventArenaModifierStart>(HandleEventArenaModifierStart);
            EventManager.RemoveListener<EventArenaModifierStop>(HandleEventArenaModifierStop);
            EventManager.RemoveListener<EventBattleStartRound>(HandleEventBattleStartRound);
            EventManager.RemoveListener<EventBattleEndRound>(HandleEventBattleEndRound);
        }

        public void HandleEventArenaModifierStart(EventArenaModifierStart arenaModifierStartEvent)
        {
            // Ignored when the same id is already active, so a repeated start does not replace the
            // instance and restart its duration.
            if (CurrentArenaModifierId != arenaModifierStartEvent.m_ArenaModifierId)
            {
                SetArenaModifier(arenaModifierStartEvent.m_ArenaModifierId);
            }
        }

        public void HandleEventArenaModifierStop(EventArenaModifierStop arenaModifierStopEvent)
        {
            // A stop for any other id leaves the current modifier in place.
            if (CurrentArenaModifierId == arenaModifierStopEvent.m_ArenaModifierId)
            {
                SetArenaModifier(null);
            }
        }

        public void HandleEventBattleStartRound(EventBattleStartRound battleStartRoundEvent)
        {
            // Decremented only while positive, so the cooldown stops at 0.
            if (m_ArenaModifierCooldown > 0)
            {
                --m_ArenaModifierCooldown;
            }
        }

        public void HandleEventBattleEndRound(EventBattleEndRound battleEndRoundEvent)
        {
            if (m_ArenaModifierInstance != null)
            {
                UpdateDuration(DurationType.ROUND_END);
            }
        }

        private void UpdateDuration(DurationType durationType)
        {
            // The modifier ends when the instance's UpdateDuration returns true, and the cooldown
            // is stored before clearing. For example, a definition cooldown of 2 falls to 1 at the
            // next round start and to 0 at the one after, and only then can a start event succeed.
            if (m_ArenaModifierInstance != null && m_ArenaModifierInstance.UpdateDuration(durationType))
            {
                if (m_ArenaModifierInstance.m_Definition.m_Cooldown > 0)
                {
                    m_ArenaModifierCooldown = m_ArenaModifierInstance.m_Definition.m_Cooldown;
                }
                SetArenaModifier(null);
            }
        }

        private void SetArenaModifier(string arenaModifierId)
        {
            string initialValue = CurrentArenaModifierId;

            bool load = true;
            // Clearing always goes ahead and raises the changed event. Setting goes ahead only
            // when the cooldown is 0; otherwise the request is dropped without an event rather
            // than queued.
            if (arenaModifierId != null)
            {
                load = m_ArenaModifierCooldown == 0;
                if (load)
                {
                    ArenaModifierDefinition arenaModifierDef = Library<string, ArenaModifierDefinition>.Instance.GetLibraryElement(arenaModifierId);
                    if (arenaModifierDef != null)
                    {
                        m_ArenaModifierInstance = new ArenaModifierInstance(arenaModifierDef);
                    }
                    else
                    {
                        Debug.LogError("Arena: Invalid Arena Modifier: " + arenaModifierId + ", cant set");
                    }
                }
            }
            else
            {
                m_ArenaModifierInstance = null;
            }

            if (load)
            {
                EventArenaModifierChanged.Trigger(initialValue, arenaModifierId, false);
            }
        }

        public string CurrentArenaModifierId
        {
            get
            {
                if (m_ArenaModifierInstance == null)
                {
                    return null;
                }
                else
                {
                    return m_ArenaModifierInstance.m_Definition.m_Id;
                }
              
            }
        }
    }
}

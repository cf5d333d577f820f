/*
 * Runs the driving-mode side of a run as a scene singleton: every frame, while the game mode is
 * DRIVING and the run has started, it asks the run's bark manager to process pending triggers. It
 * also listens for battle results and debug loot requests. It offers health and stress changes for
 * an actor given by guid, each tagged with the DRIVING source, and rebroadcasts node arrival and
 * departure as events. Listeners are registered in Initialize and removed in DoShutdown, so the
 * two must stay paired.
 */
using Assets.Code.Actor;
using Assets.Code.Combat;
using Assets.Code.Combat.Events;
using Assets.Code.CommonLogic;
using Assets.Code.Effect;
using Assets.Code.Events;
using Assets.Code.Game.Events;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Map.Generation;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.UI;
using Assets.Code.UI.Events;
using Assets.Code.Utils;
using LoadingSequencer.Src;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;


namespace Assets.Code.Game
{
    /// <summary>
    /// Unity adds a ParametersBhv to the same GameObject when this component is added in the
    /// editor, if one is not already there.
    /// </summary>
    [RequireComponent(typeof(ParametersBhv))]
    public class DrivingSimulationBhv : SingletonMonoBehaviour<DrivingSimulationBhv>, IGameModeEnterStart
    {
        // -------------------
        // MEMBERS
        // -------------------
        private bool m_updateBanter = true;
        /// <summary>
        /// Holds the most recent battle result; each EventBattleResult overwrites it.
        /// </summary>
        private BattleResult m_prevBattleResult;

        // -------------------
        // LIFETIME
        // -------------------
        [RunInMainThread]
        protected override void Initialize()
        {
            base.Initialize();

            AddEventListeners();
        }

        protected override void DoShutdown()
        {
            RemoveEventListeners();
        }

        protected override void MonoUpdate()
        {
            // Both checks are needed: outside DRIVING mode, or before the run has started, no bark
            // trigger is attempted this frame.
            if (GameModeMgr.CurrentMode == GameModeType.DRIVING && RunBhv.Instance.IsRunStarted)
            {
                RunBhv.Instance.BarkManager.AttemptProcessTrigger();
            }
        }

        private void AddEventListeners()
        {
            EventManager.AddListener<EventBattleResult>(HandleEventBattleResult);
            EventManager.AddListener<EventDebugAddLoot>(HandleEventDebugAddLoot);
        }

        private void RemoveEventListeners()
        {
            EventManager.RemoveListener<EventBattleResult>(HandleEventBattleResult);
            EventManager.RemoveListener<EventDebugAddLoot>(HandleEventDebugAddLoot);
        }

        // -------------------
        // EVENT HANDLERS
        // -------------------
        private void HandleEventBattleResult(EventBattleResult battleResultEvent)
        {
            m_prevBattleResult = battleResultEvent.m_BattleResult;
        }

        private void HandleEventDebugAddLoot(EventDebugAddLoot debugAddLootEvent)
        {
            List<string> lootIds = new List<string>();
            lootIds.Add(debugAddLootEvent.m_LootId);

            // AddAndShowLoot takes a list, so the single debug loot id is wrapped in one; the loot
            // goes into the player inventory with DEBUG as both reason and source.
            SingletonMonoBehaviour<RunBhv>.Instance.LootManager.AddAndShowLoot(lootIds, SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory, Loot.LootReason.DEBUG, null, SourceType.DEBUG, null);
        }

        // -------------------
        // INTERFACE METHODS
        // -------------------
        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            // True only when entering DRIVING, and any other mode clears it; the isLoad flag does
            // not change the result.
            m_updateBanter = (enteringGameMode == GameModeType.DRIVING);
        }

        public void ApplyDmg(uint actorGuid, float amount)
        {
            // Each of the four health and stress methods looks the actor up by guid; an unknown
            // guid only logs an error, and nothing is applied.
            ActorInstance actorInstance = Library<uint, ActorInstance>.Instance.GetLibraryElement(actorGuid);
            if (actorInstance != null)
            {
                // The actor is passed as its own damage source, with DEBUG death type and DRIVING
                // source type.
                actorInstance.ApplyHealthDamage(amount, false, false, actorInstance, DeathType.DEBUG, SourceType.DRIVING, null, false);
            }
            else
            {
                Debug.LogError(string.Format("Actor {0} does not exist.", actorGuid));
            }

        }

        public void Heal(uint actorGuid, float amount)
        {
            ActorInstance actorInstance = Library<uint, ActorInstance>.Instance.GetLibraryElement(actorGuid);
            if (actorInstance != null)
            {
                actorInstance.ApplyHealthHeal(amount, false, SourceType.DRIVING, false);
            }
            else
            {
                Debug.LogError(string.Format("Actor {0} does not exist.", actorGuid));
            }
        }

        public void ApplyStress(uint actorGuid, float amount)
        {
            ActorInstance actorInstance = Library<uint, ActorInstance>.Instance.GetLibraryElement(actorGuid);
            if (actorInstance != null)
            {
                actorInstance.ApplyStressDamage(amount, SourceType.DRIVING);
            }
            else
            {
                Debug.LogError(string.Format("Actor {0} does not exist.", actorGuid));
            }

        }

        public void HealStress(uint actorGuid, float amount)
        {
            ActorInstance actorInstance = Library<uint, ActorInstance>.Instance.GetLibraryElement(actorGuid);
            if (actorInstance != null)
            {
                actorInstance.ApplyStressHeal(amount, SourceType.DRIVING);
            }
            else
            {
                Debug.LogError(string.Format("Actor {0} does not exist.", actorGuid));
            }
        }

        public void OnReachedNode(NodeType nodeType)
        {
            // Arrival and departure carry only the node type; the listeners of these events do the
            // work.
            EventReachedNode.Trigger(nodeType);
        }

        public void OnExitedNode(NodeType nodeType)
        {
            EventLeftNode.Trigger(nodeType);
        }
    }
}

/*
 * Generic base for spawners that show one pop graphic per event of type T. It listens only while
 * enabled. For each event it spawns a graphic for the event's actor GUID and passes the graphic to
 * the subclass's Populate. GetPrefabs exposes only the single serialized prefab.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Events;
using Assets.Code.UI;
using Assets.Code.UI.Events;
using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
    public abstract class SimplePopGraphicSpawnerBhv<T, I> : PopGraphicSpawnerBaseBhv<I> 
        where T : EventPopGraphicBase 
        where I : PopGraphicBase
    {
        [SerializeField] 
        private PopGraphicBase m_Prefab;
        
        /// <summary>
        /// Subclasses copy the event's data into the spawned graphic here.
        /// </summary>
        protected abstract void Populate(T evt, I popComponent);

        protected virtual void OnEnable()
        {
            AddListeners();
        }

        /// <summary>
        /// Removing the listener on disable means a disabled spawner ignores events.
        /// </summary>
        protected virtual void OnDisable()
        {
            RemoveListeners();
        }
        
        private void AddListeners()
        {
            EventManager.AddListener<T>(Handle_PopEvent, false, -100);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<T>(Handle_PopEvent);
        }
        
        private void Handle_PopEvent(T evt)
        {
            var textPop = Spawn(evt.m_ActorGuid, 0);
            Populate(evt, textPop);
        }

        protected override List<PopGraphicBase> GetPrefabs()
        {
            // A new one-element list is built on each call.
            return new List<PopGraphicBase>() { m_Prefab };
        }
    }
}

/*
 * Routes typed events to callbacks registered per event type, each list kept in descending
 * priority order. The static AddListener, RemoveListener and TriggerEvent forward to the singleton
 * instance. TriggerEvent marks the event as invoking and calls the listeners for its runtime type.
 * It then moves up the base types until it reaches a direct subclass of EventBase, so listeners on
 * a base event also receive derived events, after the derived listeners. A listener can call End
 * on the event to cut off everything after it. One-shot callbacks are removed right after their
 * first invocation.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static UnityEngine.EventSystems.EventTrigger;
using LoadingSequencer.Src;

namespace Assets.Code.Events {
    [AutoInitialize]
    public class EventManager : Singleton<EventManager> {
        /// <summary>
        /// Higher values run first: a VERY_HIGH (1000) listener runs before a DEFAULT (0) one.
        /// </summary>
        public const int PRIORITY_VERY_HIGH = 1000;
        public const int PRIORITY_HIGH = 100;
        public const int PRIORITY_MEDIUM = 0;
        public const int PRIORITY_LOW = -100;
        public const int PRIORITY_VERY_LOW = -1000;
        public const int PRIORITY_DEFAULT = PRIORITY_MEDIUM;

        /// <summary>
        /// Initial capacity of each per-type callback list.
        /// </summary>
        private const int NUM_PREALLOCATED_CALLBACKS = 5;

        /// <summary>
        /// Event type to (callback, priority) pairs, sorted by descending priority; a type's entry
        /// is dropped when its last callback is removed.
        /// </summary>
        private Dictionary<Type, List<(Delegate, int)>> m_registeredEvents = new Dictionary<Type, List<(Delegate, int)>>();
        /// <summary>
        /// Callbacks to remove after their first invocation, shared across all event types.
        /// </summary>
        private HashSet<Delegate> m_oneShots = new HashSet<Delegate>();

        // Scratch space so we can have recursion while trying to mutate the tuple array
        private List<(Delegate, int)> m_tempList = new List<(Delegate, int)>( 100 );
        /// <summary>
        /// Each dispatch level takes its own snapshot list from here, so a listener that triggers
        /// another event gets a separate copy.
        /// </summary>
        private Pool<List<(Delegate, int)>> m_tempListPool = new Pool<List<(Delegate, int)>>( 1 );

        [SystemStart]
        protected void Initialize() {

        }

        [ExperimentalPlaymodeRestart]
        public void Restart() {
            // Drops every registration and one-shot flag, so nothing from the previous play
            // session gets called.
            m_registeredEvents.Clear();
            m_oneShots.Clear();
            m_tempList.Clear();
        }

        /// <summary>
        /// Adds a function callback to be called when event is fired.
        /// Note higher number priorities means the callback will be called first.
        /// </summary>
        /// <param name="callback">Callback function called when event is triggered</param>
        /// <param name="oneShot">Should this event only be triggered once then removed</param>
        /// <param name="priority">Listeners are invoked in a priority manner</param>
        public static void AddListener<T>( Action<T> callback, bool oneShot = false, int priority = PRIORITY_DEFAULT ) where T : EventBase {
            Type eventType = typeof( T );

            if ( EventManager.Instance != null ) {
                // Registration is keyed by the static type T, while dispatch walks the runtime
                // type hierarchy of the fired event.
                EventManager.Instance.AddListener_Internal( eventType, callback, oneShot, priority );
            }
            else {
                UnityEngine.Debug.LogError( "Fix Me - There should always be an instance available" );
            }
        }

        private void AddListener_Internal( Type eventType, Delegate callback, bool oneShot, int priority ) {
            List<(Delegate, int)> tuples;
            // Creates the list for an event type lazily, on its first registration.
            if ( !m_registeredEvents.TryGetValue( eventType, out tuples ) ) {
                tuples = new List<(Delegate, int)>( NUM_PREALLOCATED_CALLBACKS );
                m_registeredEvents.Add( eventType, tuples );
            }            

            int numTuples = tuples.Count;
            bool delegateIsRegistered = false;
            // Delegate == compares target and method, so the same method on the same object counts
            // as a duplicate even from a new delegate instance.
            for ( int tupleIndex = 0; tupleIndex < numTuples; tupleIndex++ ) {
                if ( tuples[ tupleIndex ].Item1 == callback ) {
                    delegateIsRegistered = true;
                    break;
                }
            }

            // A duplicate keeps its original priority. The oneShot flag below is still applied, so
            // re-adding with oneShot true turns the existing registration into a one-shot.
            if ( delegateIsRegistered ) {
                Debug.LogError( $"Event: callback {callback} already regitered for event {eventType}" );
            }
            else {
                // Find the first entry with priority lower than the one being added, and insert the new handler before it
                int index = tuples.FindIndex( tuple => tuple.Item2 < priority );
                // Example: with priorities [100, 0, 0, -100], adding a 0 finds index 3 and lands
                // after the existing 0s, so equal priorities run in registration order.
                if ( index >= 0 ) {
                    tuples.Insert( index, (callback, priority) );
                }
                else {
                    // Nothing has a lower priority, or the list is empty, so the callback goes at
                    // the end.
                    tuples.Add( (callback, priority) );
                }
            }

            if ( oneShot ) {
                m_oneShots.Add( callback );
            }
        }

        public static void RemoveListener<T>( Action<T> callback ) where T : EventBase {
            Type eventType = typeof( T );

            if ( EventManager.Instance != null ) {
                EventManager.Instance.RemoveListener_Internal( eventType, callback );
            }
            // else this may be called during application quit

        }

        private void RemoveListener_Internal( Type eventType, Delegate callback ) {
            List<(Delegate, int)> tuples;
            if ( m_registeredEvents.TryGetValue( eventType, out tuples ) ) {
                // Removes only the first match, found with delegate equality (same target and
                // method).
                int index = tuples.FindIndex( tuple => tuple.Item1.Equals( callback ) );
                if ( index != -1 ) {
                    tuples.RemoveAt( index );
                    if ( tuples.Count == 0 ) {
                        // Keeps the dictionary free of empty lists.
                        m_registeredEvents.Remove( eventType );
                    }
                }

                // The one-shot flag is cleared whether or not the callback was in the list, but
                // only when the type has a list.
                m_oneShots.Remove( callback );
            }
        }

        public static void TriggerEvent<T>( T evt ) where T : EventBase {
            // Events fired while the application quits are dropped without a log.
            if ( ApplicationUtils.IsApplicationQuitting ) {
                return;
            }

            if ( EventManager.Instance == null ) {
                UnityEngine.Debug.LogError( "Couldn't fire " + typeof( T ).Name + " because EventManager is null" );
                return;
            }

            EventManager.Instance.TriggerEvent_Internal( evt );
        }

        private void TriggerEvent_Internal<T>( T evt ) where T : EventBase {
            // IsInvoking brackets the whole dispatch; the dispatch starts at evt.GetType(), not at
            // T.
            evt.StartInvoke();
            TriggerEvent_Recursive( evt.GetType(), evt );
            evt.End();
        }

        /// <summary>
        /// Invokes one type's listeners from a snapshot, then recurses into the base type unless
        /// the event was ended.
        /// </summary>
        private void TriggerEvent_Recursive<T>( Type t, T evt ) where T : EventBase {
            List<(Delegate, int)> tuples;
            if ( m_registeredEvents.TryGetValue( t, out tuples ) ) {
                List<(Delegate, int)> temp;
                lock ( m_tempListPool ) {
                    temp = m_tempListPool.Create();
                }
                // The snapshot lets listeners add or remove listeners during dispatch. A listener
                // removed mid-dispatch is still called this time; one added mid-dispatch is not.
                temp.AddRange( tuples );

                for ( int tupleIndex = 0; tupleIndex < temp.Count; tupleIndex++ ) {
                    var tuple = temp[ tupleIndex ];

                    // Checked before each callback, so a listener that calls End stops the rest of
                    // this list and the base-type dispatch.
                    if ( !evt.IsInvoking ) {
                        break;
                    }

                    ProfilerUtils.BeginSample( "TriggerEvent", tuple.Item1 );
                    // Direct call when the delegate is compatible with Action<T>; otherwise it
                    // falls back to the slower reflection-based DynamicInvoke.
                    if ( tuple.Item1 is Action<T> action ) {
                        action.Invoke( evt );
                    }
                    else {
                        tuple.Item1.DynamicInvoke( evt );
                    }
                    ProfilerUtils.EndSample();

                    // One-shots are removed from the live list, not the snapshot, after they have
                    // run.
                    if ( m_oneShots.Contains( tuple.Item1 ) ) {
                        if ( !tuples.Remove( tuple ) ) {
                            // Reached when the callback already removed itself during its own
                            // invocation.
                            Debug.LogWarning( "TriggerEvent_Recursive: no " + t.Name + " tuple to remove." );
                        }

                        m_oneShots.Remove( tuple.Item1 );
                    }
                }

                // Emptied before going back to the pool so the next dispatch starts from an empty
                // list.
                temp.Clear();
                lock ( m_tempListPool ) {
                    m_tempListPool.Free( temp );
                }

            }

            // Trigger base event
            if ( evt.IsInvoking && t.BaseType != typeof( EventBase ) ) {
                TriggerEvent_Recursive( t.BaseType, evt );
            }
        }
    }
}

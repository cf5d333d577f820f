/*
 * Gives each concrete subclass T a single static instance reached through Instance, since static
 * fields in a generic class exist separately for every closed type. An object registers with
 * InstallerRegister in Awake, claims the instance in Initialize, and gives it up in Shutdown or
 * OnDestroy. Callers that run before an instance exists can queue work with CallOnInstance. Queued
 * callbacks run once, when Initialize claims the instance or HasInstance(true) finds one in the
 * scene, and are then dropped. While initialized, MonoUpdate stays registered with
 * MonoBehaviourRunner.
 */
using System;
using UnityEngine;

using Assets.Code.Loading.Installers;
using Assets.Code.Management;
using Assets.Code.Utils.Interfaces;

using LoadingSequencer.Src;

namespace Assets.Code.Utils
{
    public class SingletonMonoBehaviour<T> : SingletonMonoBehaviourBase, ISingletonTeardown
        where T : SingletonMonoBehaviour<T>
    {
        protected static T s_instance;
        public static bool IsInitialized => s_isInitialized;
        static bool s_isInitialized;
        /// <summary>
        /// Callbacks waiting for an instance; after they are invoked the field is set to null, so
        /// each one runs at most once.
        /// </summary>
        static event Action<T> s_callbacks;
        public static T Instance => s_instance;

        protected virtual void Awake()
        {
            InstallerRegister.AddReference(this);
        }

        protected virtual void Start()
        {
            
        }

        protected virtual void OnDestroy()
        {
            // Only the object held as the instance clears the shared state, so destroying a second
            // copy of T leaves the live one untouched.
            if (s_instance == this)
            {
                // For some reason its getting destroyed a second time in some cases.
                Shutdown();
            }
        }

        /// <summary>
        /// With tryToFind, an empty slot is filled from the scene and pending callbacks run, but
        /// s_isInitialized stays false and MonoUpdate is not registered until Initialize runs on
        /// that object.
        /// </summary>
        public static bool HasInstance(bool tryToFind = false)
        {
            if (tryToFind && s_instance == null)
            {
                s_instance = GameObject.FindObjectOfType<T>();
                if (s_instance != null)
                {
                    s_callbacks?.Invoke(s_instance);
                    s_callbacks = null;
                }
            }
            return s_instance != null;
        }

        public static bool TryGetInstance(out T instance)
        {
            instance = default;
            // No scene search is done here, so this reports only an instance that is already set.
            if (HasInstance())
            {
                instance = s_instance;
                return true;
            }
            return false;
        }

        public static void CallOnInstance(Action<T> callback)
        {
            if (s_instance != null)
            {
                callback(s_instance);
            }
            else
            {
                // Stored until an instance is set; see Initialize and HasInstance.
                s_callbacks += callback;
            }
        }
        
        [SystemStart]
        protected virtual void Initialize()
        {
            // Claims the slot when it is empty, or when HasInstance(true) stored this object
            // without initializing it; a second T finds the slot taken and does nothing.
            if (s_instance == null || (s_instance == this && !s_isInitialized))
            {
                s_instance = this as T;
                s_isInitialized = true;
                s_callbacks?.Invoke(s_instance);
                s_callbacks = null;
                MonoBehaviourRunner.RegisterUpdate(MonoUpdate);
            }
        }
        
        protected virtual void MonoUpdate()
        {
            
        }
        
        [SystemStop]
        protected void Shutdown()
        {
            if (s_instance != null)
            {
                // DoShutdown runs while s_instance is still set, so overrides can still reach
                // Instance.
                DoShutdown();
                TeardownSingleton();
            }
        }

        protected virtual void DoShutdown()
        {
            
        }
        
        
        [ExperimentalPlaymodeRestart]
        protected void ReregisterMonoUpdate()
        {
            if (s_instance != null)
            {
                // Force OnEnable to re-run by toggling the game object.
                gameObject.SetActive(false);
                gameObject.SetActive(true);
                
                // Unregistering before registering again replaces the earlier registration instead
                // of adding a second one.
                MonoBehaviourRunner.UnregisterUpdate(MonoUpdate);
                MonoBehaviourRunner.RegisterUpdate(MonoUpdate);
            }
        }

        public void TeardownSingleton()
        {
            if (s_instance != null)
            {
                // Clearing the instance and the flag lets a later Initialize claim the slot again;
                // RemoveReference undoes the AddReference made in Awake.
                MonoBehaviourRunner.UnregisterUpdate(MonoUpdate);
                s_instance = null;
                s_isInitialized = false;
                InstallerRegister.RemoveReference(this);
            }
        }
    }
}

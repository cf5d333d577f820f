/*
 * Adds a single data-context key to the listener base. The key is registered and unregistered
 * along with any other keys, and its value is pushed to the abstract OnChange once at Start and
 * again on each change notification. Both paths require the main installer to exist and be in the
 * Loaded state. Start also needs a non-empty key and a DataContextBhv among the parents.
 */
using Assets.Code.Data;
using UnityEngine;

namespace Assets.Code.UI.DataContext
{
    public abstract class UiDisplayDataContextElement  : UiDisplayDataContextElementBase
    {
        [SerializeField] protected string m_Key;

        protected override void Start()
        {
            // base.Start registers the listeners and sets IsInitialized before the first value is
            // read.
            base.Start();

            if (!string.IsNullOrEmpty(m_Key) && !InstallerExtensions.IsNULL(Globals.MainInstaller) && Globals.MainInstaller.State == InstallerState.Loaded)
            {
                if (DataContext == null)
                {
                    return;
                }
                
                IReadDataContextValue value = DataContext.GetValue(m_Key);
                OnChange(value);
            }
        }

        protected override void AddKeyListeners()
        {
            base.AddKeyListeners();
            AddListener(m_Key);
        }

        protected override void RemoveKeyListeners()
        {
            base.RemoveKeyListeners();
            RemoveListener(m_Key);
        }

        protected override void OnDataContextChange(DataContextBhv dataContext, IReadDataContextValue value)
        {
            // Notifications that arrive before Start has finished, or while the installer is
            // missing or not loaded, are dropped rather than queued; the display updates only on a
            // later notification.
            if (!IsInitialized || InstallerExtensions.IsNULL(Globals.MainInstaller) || Globals.MainInstaller.State != InstallerState.Loaded)
            {
                return;
            }
            
            OnChange(value);
        }

        protected abstract void OnChange(IReadDataContextValue value);

        private void Handle_GameInstallerInitialized()
        {
            if (string.IsNullOrEmpty(m_Key) || !IsInitialized)
            {
                return;
            }

            OnChange(DataContext.GetValue(m_Key));
        }
        
        protected virtual void OnValidate()
        {
            // This runs only during play on an enabled, active object. After an inspector edit,
            // listeners are registered for the current m_Key and its value is pushed through the
            // same filters as a live change.
            if (Application.IsPlaying(gameObject) && enabled && gameObject.activeInHierarchy)
            {
                if (IsListening)
                {
                    RemoveKeyListeners();
                }

                AddKeyListeners();
                if (DataContext != null)
                {
                    IReadDataContextValue value = DataContext.GetValue(m_Key);
                    OnDataContextChange(DataContext, value);
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }
    }
}

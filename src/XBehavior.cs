/*
 * Base MonoBehaviour that maps enable, disable and destroy onto a pair of overridable subscription
 * hooks and offers empty overridable gizmo, logging and editor hooks. Subscribe calls
 * EditorSubscribe every time, then runs Subscriptions or Unsubscriptions only when the requested
 * state differs from Subscribed, so disabling and then destroying unsubscribes once. OnDrawGizmos
 * draws the icon whenever IconPath is set and calls DrawGizmos only when AlwaysDrawGizmos is true;
 * selecting the object calls DrawGizmos regardless.
 */
using UnityEngine;

namespace Assets.Code
{
    public abstract class XBehavior : MonoBehaviour
    {
        protected virtual void OnEnable()
        {
            Subscribe(true);
        }

        protected virtual void OnDisable()
        {
            Subscribe(false);
        }

        protected virtual void OnDestroy()
        {
            Subscribe(false);
        }

        /// <summary>
        /// Subscribed is updated after the hook runs, so if a hook throws, the state is unchanged
        /// and the next call runs it again.
        /// </summary>
        protected void Subscribe(bool subscribe)
        {
            // I realize this is currently a nop, unless derived classes do anything
            EditorSubscribe(subscribe);
            if (subscribe != Subscribed)
            {
                if (subscribe)
                {
                    Subscriptions();
                }
                else
                {
                    Unsubscriptions();
                }
                Subscribed = subscribe;
            }
        }

        protected virtual void Subscriptions()
        {
        }

        protected virtual void Unsubscriptions()
        {
        }

        protected virtual void ManualUpdate(float deltaTime)
        {
        }

        protected virtual void OnDrawGizmosSelected()
        {
            DrawGizmos();
        }

        protected virtual void OnDrawGizmos()
        {
            if (!string.IsNullOrEmpty(IconPath))
            {
                Gizmos.DrawIcon(IconCenter, IconPath, true);
            }
            if (AlwaysDrawGizmos)
            {
                DrawGizmos();
            }
        }

        protected virtual void DrawGizmos()
        {
        }

        /// <summary>
        /// The guard in Subscribe relies on this keeping the assigned value.
        /// </summary>
        protected virtual bool Subscribed { get; set; } = false;
        public virtual bool Verbose { get; set; } = false;
        protected virtual bool AlwaysDrawGizmos => false;
        protected virtual bool SubscribeToEditor => false;
        protected virtual string IconPath => null;
        protected virtual Vector3 IconCenter => transform.position;
        protected static bool IsPlaying => Application.isPlaying;
        /// <summary>
        /// Overridable step, deltaTime by default; DeltaTime below cannot be overridden.
        /// </summary>
        protected virtual float UnityTime => Time.deltaTime;
        protected float DeltaTime => Time.deltaTime;

        private bool editorSubbed = false;

        /// <summary>
        /// Logs only when Verbose; the output reads as the object's name, a colon, then msg
        /// formatted with args.
        /// </summary>
        public virtual void Log(string msg, params object[] args)
        {
            if (Verbose)
            {
                Debug.LogFormat(string.Format("{0}: {1}", name, string.Format(msg, args)));
            }
        }

        public virtual void Dirty(string undoMessage = null)
        {
        }

        protected virtual void EditorSubscribe(bool subscribe)
        {
        }

        protected bool MoveComponentUp()
        {
            return false;
        }

        protected bool MoveComponentDown()
        {
            return false;
        }

        protected virtual void OnEnterEditMode()
        {
        }

        protected virtual void OnExitEditMode()
        {
        }

        private float lastLoopTime = 0;
        private void EditorUpdate()
        {
        }
    }
}

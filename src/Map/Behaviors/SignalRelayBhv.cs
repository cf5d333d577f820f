/*
 * Forwards every timeline notification it receives to all INotificationReceiver components on
 * GameObjects carrying the configured tag, passing origin, notification and context unchanged.
 */
using Assets.Code.Utils.Attributes;
using UnityEngine;
using UnityEngine.Playables;

namespace Assets.Code.Map.Behaviors
{
    public class SignalRelayBhv : MonoBehaviour, INotificationReceiver
    {
        [SerializeField]
        [Tag]
        [Tooltip("Signals will be sent to INotificationReceiver components on GameObjects with this tag")]
        private string m_TargetTag;

        #region INotificationReceiver

        public void OnNotify(Playable origin, INotification notification, object context)
        {
            // Tagged objects are looked up on every notification, so the set follows the current
            // scene; FindGameObjectsWithTag returns active objects only.
            var taggedObjects = GameObject.FindGameObjectsWithTag(m_TargetTag);
            foreach(var taggedObject in taggedObjects)
            {
                // Only components on the tagged object itself are reached, not those on its
                // children.
                var notificationReceivers = taggedObject.GetComponents<INotificationReceiver>();
                foreach(var receiver in notificationReceivers)
                {
                   receiver.OnNotify(origin, notification, context);
                }
            }
        }

        #endregion
    }
}

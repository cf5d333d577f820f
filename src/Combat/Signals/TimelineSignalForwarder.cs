/*
 * Relays each Timeline notification it receives to the notification receivers found on a list of
 * target objects.
 */
using System.Collections.Generic; 
using UnityEngine; 
 
using UnityEngine.Playables; 
using UnityEngine.Timeline;

namespace Assets.Code.Combat.Signals {
    public class TimelineSignalForwarder : MonoBehaviour, INotificationReceiver
    {
        [SerializeField]
        GameObject[] m_Targets;

        INotificationReceiver[] m_Receivers;

        /// <summary>
        /// Receivers are resolved once in Start. Targets without a receiver are skipped, and only
        /// the first receiver on each target is used.
        /// </summary>
        void Start()
        {
            var a_Found = new List<INotificationReceiver>(m_Targets.Length);
            foreach (var target in m_Targets)
            {
                var receiver = target.GetComponent<INotificationReceiver>();
                if (receiver != null)
                {
                    a_Found.Add(receiver);
                }
            }
            m_Receivers = a_Found.ToArray();
        }

        /// <summary>
        /// Passes the origin, notification and context on unchanged, in target order.
        /// </summary>
        public void OnNotify(Playable origin, INotification notification, object context)
        {
            foreach (var receiver in m_Receivers)
            {
                receiver.OnNotify(origin, notification, context);
            }
        }
    }
}

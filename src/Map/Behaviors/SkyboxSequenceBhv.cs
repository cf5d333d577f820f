/*
 * Turns a timeline signal or a trigger execution into a skybox signal for the configured tag, sent
 * through SkyboxSignalUtil. With a trigger asset assigned, only a SignalEmitter whose asset
 * matches it fires. With none assigned, only SetTriggerState with Executed fires. LoadTriggerState
 * does nothing, so restoring a saved trigger state sends no signal.
 */
using Assets.Code.Game;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Map.Behaviors
{
    /// <summary>
    /// Sends <see cref="ISignalSkyboxChange"/> when the signal is hit.
    /// </summary>
    public class SkyboxSequenceBhv : MonoBehaviour, INotificationReceiver, ITriggerStateChange
    {
        [SerializeField]
        private SignalAsset m_TriggerAsset = null;
        [SerializeField]
        private string m_Tag;

        #region INotificationReceiver

        public void OnNotify(Playable origin, INotification notification, object context)
        {
            // The as cast yields null for notifications that are not a SignalEmitter, and the null
            // check then skips them.
            var signalReceived = notification as SignalEmitter;
            if (signalReceived != null && signalReceived.asset == m_TriggerAsset)
            {
                SkyboxSignalUtil.SendSkyboxSignal(m_Tag);
            }
        }

        public void SetTriggerState(TriggerState triggerState)
        {
            if (m_TriggerAsset == null && triggerState == TriggerState.Executed)
            {
                SkyboxSignalUtil.SendSkyboxSignal(m_Tag);
            }
        }

        public void LoadTriggerState(TriggerState triggerState)
        {
        }
        #endregion
    }
}

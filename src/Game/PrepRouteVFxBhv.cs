/*
 * Poses a PlayableDirector on the same GameObject at one end of its timeline without playing it.
 * Enabling the component rewinds it to the start. Loading a saved Triggered state jumps it to the
 * final frame. SetTriggerState does nothing, and the other loaded states leave the timeline where
 * it is.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Assets.Code.Game
{
    public class PrepRouteVFxBhv : MonoBehaviour, ITriggerStateChange
    {
        private void OnEnable()
        {
            SetToPreTrigger();
        }

        #region ITriggerStateChange
        public void SetTriggerState(TriggerState triggerState)
        {
        }

        public void LoadTriggerState(TriggerState triggerState)
        {
            switch (triggerState)
            {
                case TriggerState.None: break;
                case TriggerState.Triggered:
                    {
                        PlayableDirector pd = GetComponent<PlayableDirector>();
                        if (pd != null)
                        {
                            // Setting time to the duration and then calling Evaluate shows the
                            // last frame at once instead of playing through the timeline.
                            pd.time = pd.duration;
                            pd.Evaluate();
                        }
                        break;
                    }
                case TriggerState.Executed: break;
                case TriggerState.Completed: break;
            }
        }
        #endregion ITriggerStateChange

        private void SetToPreTrigger()
        {
            PlayableDirector pd = GetComponent<PlayableDirector>();
            if (pd != null)
            {
                // Evaluate applies the time-zero pose immediately; if no PlayableDirector is
                // present, nothing happens.
                pd.time = 0;
                pd.Evaluate();
            }
        }
    }
}

// Stand-in for FMODUnity: StudioEventEmitter plays its event reference on Play, at its transform, and stops and releases it when stopped or destroyed.
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    public class StudioEventEmitter : MonoBehaviour
    {
        public EventReference EventReference;
        public bool AllowFadeout = true;
        private EventInstance m_instance;

        public void Play()
        {
            if (EventReference.IsNull) return;
            if (!m_instance.isValid())
            {
                m_instance = RuntimeManager.CreateInstance(EventReference);
                if (!m_instance.isValid()) return;
            }
            RuntimeManager.AttachInstanceToGameObject(m_instance, transform);
            m_instance.start();
        }

        public void Stop()
        {
            if (!m_instance.isValid()) return;
            m_instance.stop(AllowFadeout ? STOP_MODE.ALLOWFADEOUT : STOP_MODE.IMMEDIATE);
            m_instance.release();
            m_instance.clearHandle();
        }

        private void OnDestroy() => Stop();
    }
}

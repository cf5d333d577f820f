/*
 * Each enable plays the wake timeline once without wrapping; when the director reports a stop, the
 * handler switches it to looping the second timeline. Disabling stops the director and removes the
 * handler.
 */
using UnityEngine;
using UnityEngine.Playables;

public class WakeToLoopingTimelineBhv : MonoBehaviour
{
    [SerializeField]
    private PlayableDirector m_playableDirector;

    [SerializeField]
    private PlayableAsset m_wakeTimeline;

    [SerializeField]
    private PlayableAsset m_loopTimeline;

    private void OnEnable()
    {
        PlayWake();
    }

    private void OnWakeStop(PlayableDirector director)
    {
        // Unsubscribing first keeps the Stop below, and later stops of the loop, from re-entering
        // this handler.
        m_playableDirector.stopped -= OnWakeStop;
        m_playableDirector.Stop();
        m_playableDirector.extrapolationMode = DirectorWrapMode.Loop;
        m_playableDirector.Play(m_loopTimeline);
    }

    private void OnDisable()
    {
        m_playableDirector.stopped -= OnWakeStop;
        m_playableDirector.Stop();
        m_playableDirector.extrapolationMode = DirectorWrapMode.None;
    }

    public void PlayWake()
    {
        m_playableDirector.stopped += OnWakeStop;
        m_playableDirector.extrapolationMode = DirectorWrapMode.None;
        m_playableDirector.Play(m_wakeTimeline);
    }
}

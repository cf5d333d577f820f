using FMODUnity;
using UnityEngine;
using UnityEngine.Playables;
using Assets.Code.Audio;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.UI;
using Assets.Code.Utils;

namespace Assets.Code.Combat.Presentation
{
  [RequireComponent(typeof(PlayableDirector))]
  // This class is currently designed to require a playableDirector, which must have a Duration larger than 0, and play the graphic while pausing before naturlly ends, where the pause can be track with time, or is manually done with scripts.
  public class TimelinePopGraphicBase : PopGraphicBase
  {
    private const int COMBAT_AUDIO_EVENT_PRIORITY = 8;

    [HeaderAttribute("Audio")]
    [SerializeField] EventReference m_AudioEventRef;

    PlayableDirector m_PlayableDirector;

    /// <summary>
    /// Pooled objects are reused, so every spawn resets the director and hides the graphic before
    /// replaying.
    /// </summary>
    public override void OnSpawned(IRecycler<GameObject> poolRecycler)
    {
      base.OnSpawned(poolRecycler);

      if (m_PlayableDirector == null)
      {
        m_PlayableDirector = GetComponent<PlayableDirector>();
      }

      //find the max value between lifetime and timeline duration to set the right lifetime
      m_Lifetime = Mathf.Max(m_Lifetime, (float)m_PlayableDirector.duration);
      
      //ensure the playable director is stopped
      m_PlayableDirector.Stop();

      //attempt to find the canvas group and disable it
      CanvasGroup canvasGroup = GetComponentInChildren<CanvasGroup>();
      if(canvasGroup != null)
      {//this is a trick to prevent graphic from displaying a frame on the left before entering its coordinates (e.g. VOTE YES)
        canvasGroup.alpha = 0;
      }

      //start a coroutine that waits a frame before playing the timeline
      StartCoroutine(CoroutineUtil.WaitAFrame(() => 
      {
        m_PlayableDirector.Play();

        if (!m_AudioEventRef.IsNull)
        {//emit 2d audio from root transform (still need to release the event instance manually)
          SingletonMonoBehaviour<AudioMgr>.Instance.Play(m_AudioEventRef, transform, COMBAT_AUDIO_EVENT_PRIORITY);
        }

      }));
    }

  }
}

/*
 * When a loop clip's behaviour pauses at or past the clip's end, this sends the director back to
 * the clip's start, so the section repeats. An ITimelineLoopIsAllowed component found above the
 * director can block looping, and without one the clip always loops.
 */
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.Playables;

namespace Assets.Code.Gfx.Timeline
{
	public class LoopPlayable : PlayableBehaviour
	{
		private ITimelineLoopIsAllowed m_loopIsAllowedBhv;
		private LoopPlayableAsset m_loopPlayableAsset;
		private PlayableDirector m_playableDirector;

		public static ScriptPlayable<LoopPlayable> Create(PlayableGraph graph, LoopPlayableAsset playableAsset, PlayableDirector playableDirector)
		{
			if (playableAsset == null)
			{
				return ScriptPlayable<LoopPlayable>.Null;
			}

			var scriptPlayable = ScriptPlayable<LoopPlayable>.Create(graph);
			LoopPlayable loopPlayable = scriptPlayable.GetBehaviour();
			loopPlayable.m_loopPlayableAsset = playableAsset;
			loopPlayable.m_loopIsAllowedBhv = playableDirector.GetComponentInParent<ITimelineLoopIsAllowed>();
			loopPlayable.m_playableDirector = playableDirector;

			return scriptPlayable;
		}

		public override void OnBehaviourPause(Playable playable, FrameData info)
		{
			base.OnBehaviourPause(playable, info);

			// Pausing also happens when the graph stops; an invalid playable does not
			// loop.
			if (!playable.IsValid())
			{
				return;
			}

			if (m_loopIsAllowedBhv?.IsTimelineLoopAllowed == false)
			{
				return;
			}

			var currentTime = (float)playable.GetTime();
			var playableDuration = (float)playable.GetDuration();

			// A pause before the end leaves the director where it is, because time is still below
			// the duration.
			if (currentTime >= playableDuration)
			{
				m_playableDirector.time = m_loopPlayableAsset.clip.start;
			}
		}
	}
}

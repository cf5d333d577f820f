/*
 * Drives a nested PlayableDirector from the parent clip's time and freezes that time during the
 * configured hold phases. Each PrepareFrame maps the clip time through the holds, writes it to the
 * director and fires marker tracks crossed since the last mapped time. It also starts the director
 * if it is not playing. ProcessFrame then evaluates the nested graph. Notification receivers are
 * stripped from that graph when it starts or is first built.
 */
using System;
using Assets.Code.Utils;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Gfx.Timeline
{
	public class DirectorHoldableControlPlayable : DirectorControlPlayable
	{
		private double m_PreviousTime = double.NegativeInfinity;
		private DirectorUpdateMode m_lastDirectorUpdateMode;

		private HoldableControlPlayableAsset m_PlayableAsset;

		public static ScriptPlayable<DirectorHoldableControlPlayable> Create(PlayableGraph graph, PlayableDirector director, HoldableControlPlayableAsset playableAsset)
		{
			if (director == null)
			{
				return ScriptPlayable<DirectorHoldableControlPlayable>.Null;
			}

			var scriptPlayable = ScriptPlayable<DirectorHoldableControlPlayable>.Create(graph);
			DirectorHoldableControlPlayable directorControlPlayable = scriptPlayable.GetBehaviour();
			directorControlPlayable.director = director;
			directorControlPlayable.m_PlayableAsset = playableAsset;

			return scriptPlayable;
		}

		public override void OnPlayableDestroy(Playable playable)
		{
			if (director != null && director.playableAsset != null)
			{
				// Destroying the playable jumps the nested director to its end, evaluates that
				// final state once and stops it.
				director.time = director.duration;
				director.Evaluate();
				director.Stop();
			}
		}

		public override void OnGraphStart(Playable playable)
		{
			base.OnGraphStart(playable);
			StripNotificationReceivers();
		}

		public override void OnBehaviourPause(Playable playable, FrameData info)
		{
			// Pausing still moves the director to the mapped time and evaluates it once.
			UpdateTime(playable);
			director.Evaluate();
		}

		public override void PrepareFrame(Playable playable, FrameData info)
		{
			if (director == null || !director.isActiveAndEnabled || director.playableAsset == null)
			{
				return;
			}

			UpdateTime(playable);

			if (director.state != PlayState.Playing)
			{
				// Play builds the nested graph if it does not exist yet, so receivers are stripped
				// again only in that case.
				bool graphValidBeforePlay = director.playableGraph.IsValid();
				director.Play();
				if (!graphValidBeforePlay)
				{
					StripNotificationReceivers();
				}
			}
		}

		public override void ProcessFrame(Playable playable, FrameData info, object playerData)
		{
			if (director == null || !director.isActiveAndEnabled || director.playableAsset == null)
			{
				return;
			}

			if (director.playableGraph.IsValid())
			{
				director.playableGraph.Evaluate();
			}
			else
			{
				director.Evaluate();
			}
		}

		private void UpdateTime(Playable playable)
		{
			var time = playable.GetTime();

			var resultTime = time;

			// Holds are walked in list order. A time past a hold is shifted back by the hold's
			// length, and a time inside a hold is pinned to its start. With a hold that starts at
			// 1.0 s and lasts 0.5 s, clip time 1.2 maps to 1.0 and clip time 2.0 maps to 1.5.
			foreach (HoldableControlPlayableAsset.HoldPhasesData holdPhase in m_PlayableAsset.HoldPhases)
			{
				if (resultTime <= holdPhase.StartTime)
				{
					continue;
				}

				var holdDuration = holdPhase.Duration;
				var holdEndTimePosition = holdPhase.StartTime + holdDuration;

				if (resultTime < holdEndTimePosition)
				{
					resultTime = holdPhase.StartTime;
					break;
				}

				resultTime -= holdDuration;
			}

			// A floor of 0.1 s gives a zero-length director a usable range. Hold and None clamp
			// the time into 0..duration, and Loop wraps it with the remainder.
			var durationHolding = System.Math.Max(0.1, director.duration);
			switch (director.extrapolationMode)
			{
				case DirectorWrapMode.Hold:
				case DirectorWrapMode.None:
					resultTime = System.Math.Min(durationHolding, System.Math.Max(0, resultTime));
					break;
				case DirectorWrapMode.Loop:
					resultTime = System.Math.Max(0, resultTime % durationHolding);
					break;
			}

			director.time = resultTime;
			PlayableDirectorUtil.TriggerMarkerTracksInRange(director, m_PreviousTime, playable);
			m_PreviousTime = resultTime;
		}

		private void StripNotificationReceivers()
		{
			PlayableGraph graph = director.playableGraph;
			if (!graph.IsValid()) return;

			for (int i = 0; i < director.playableGraph.GetOutputCount(); i++)
			{
				PlayableOutput output = director.playableGraph.GetOutput(i);

				foreach (INotificationReceiver receiver in output.GetNotificationReceivers())
				{
					output.RemoveNotificationReceiver(receiver);
				}
			}
		}
	}
}

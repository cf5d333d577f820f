/*
 * Extends the Timeline control clip so a nested director's playback can be frozen at chosen
 * frames. CreatePlayable builds the base control playable with director and particle updates off.
 * It then adds a DirectorHoldableControlPlayable input that drives the resolved object's director.
 * The reported duration is the nested director's length plus the length of every hold.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Gfx.Timeline
{
	[Serializable] [NotKeyable]
	public class HoldableControlPlayableAsset : ControlPlayableAsset, IPropertyPreview
	{
		public IReadOnlyList<HoldPhasesData> HoldPhases
		{
			get { return m_HoldPhases; }
		}

		private GameObject m_TargetGameObject;
		private PlayableDirector m_PlayableDirector;

		[SerializeField] [Tooltip("When do we hold time?")]
		private HoldPhasesData[] m_HoldPhases = new HoldPhasesData[0];

		[Serializable]
		public class HoldPhasesData
		{
			/// <summary>
			/// Frames are counted at a fixed 60 per second, whatever the timeline's frame rate:
			/// frame 90 starts at 1.5 s and a 30-frame hold lasts 0.5 s.
			/// </summary>
			public const double FRAME_TIME = 1 / 60.0;

			[SerializeField] [Tooltip("The frame to start the hold on")]
			private uint m_StartFrame;

			[SerializeField] [Tooltip("Hold many frames to hold")]
			private uint m_FrameDuration;

			public double StartTime => m_StartFrame * FRAME_TIME;
			public double Duration => m_FrameDuration * FRAME_TIME;
		}

		public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
		{
			// With updateDirector off during the base call, the base adds no director control of
			// its own, so only the holdable playable drives the director.
			updateDirector = false;
			updateParticle = false;

			Playable value = base.CreatePlayable(graph, go);

			m_TargetGameObject = sourceGameObject.Resolve(graph.GetResolver());
			if (m_TargetGameObject != null)
			{
				m_PlayableDirector = m_TargetGameObject.GetComponent<PlayableDirector>();
				SearchHierarchyAndConnectDirector(m_PlayableDirector, graph, value);
			}

			updateDirector = true;

			return value;
		}

		private void SearchHierarchyAndConnectDirector(PlayableDirector director, PlayableGraph graph, Playable root)
		{
			if (director != null)
			{
				ScriptPlayable<DirectorHoldableControlPlayable> playable = DirectorHoldableControlPlayable.Create(graph, director, this);
				int inputCount = root.GetInputCount();
				// The new playable takes the next free input slot at full weight, and propagated
				// set-time lets time set on the root reach it.
				root.SetInputCount(inputCount + 1);
				graph.Connect(playable, 0, root, inputCount);
				root.SetInputWeight(playable, 1f);
				root.SetPropagateSetTime(true);
			}
		}

		public new void GatherProperties(PlayableDirector director, IPropertyCollector driver)
		{
			if (director == null)
			{
				return;
			}

			base.GatherProperties(director, driver);

			GameObject targetGameObject = sourceGameObject.Resolve(director);

			if (targetGameObject != null)
			{
				PlayableDirector targetDirector = targetGameObject.GetComponent<PlayableDirector>();
				if (targetDirector == null)
				{
					return;
				}

				TimelineAsset timelineAsset = targetDirector.playableAsset as TimelineAsset;
				if (timelineAsset == null)
				{
					return;
				}

				timelineAsset.GatherProperties(targetDirector, driver);
			}
		}

		public override double duration => CalculateDuration();

		private double CalculateDuration()
		{
			// Until CreatePlayable finds a director, the base length is the default binding
			// duration. Holds are added on top, so a 2 s director with a 30-frame hold reports 2.5
			// s.
			double duration = PlayableBinding.DefaultDuration;
			if (m_PlayableDirector != null)
			{
				duration = m_PlayableDirector.duration;
			}

			foreach (HoldPhasesData holdPhase in HoldPhases)
			{
				duration += holdPhase.Duration;
			}

			return duration;
		}
	}
}

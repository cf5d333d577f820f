/*
 * Defines a Timeline track whose clips are float-value assets and which stores serialized
 * presentation, performer, target and additional target indices for its mixer to read. When the
 * graph is built, the track creates a CharacterOffsetMixer playable with one input per clip. It
 * hands that mixer the owner object, a copy of its clip list and the track itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Gfx.Timeline
{
	[Serializable] [TrackClipType(typeof(FloatValuePlayableAsset))] [TrackColor(.2f, 0f, 1f)] [ExcludeFromPreset]
	public class CharacterOffsetTrack : TrackAsset
	{
		[SerializeField] private int m_PresentationIndex;

		public int PresentationIndex
		{
			get { return m_PresentationIndex; }
		}

		public int PerformerIndex
		{
			get { return m_PerformerIndex; }
		}

		public int TargetIndex
		{
			get { return m_TargetIndex; }
		}

		public int AdditionalTargetIndex
		{
			get { return m_AdditionalTargetIndex; }
		}

		[SerializeField] [Tooltip("-1 will be ignored")]
		private int m_PerformerIndex = -1;

		[SerializeField] [Tooltip("-1 will be ignored")]
		private int m_TargetIndex = -1;

		[SerializeField] [Tooltip("-1 will be ignored")]
		private int m_AdditionalTargetIndex = -1;

		private CharacterOffsetMixer m_characterOffsetMixer;

		public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
		{
			PlayableDirector director = go.GetComponent<PlayableDirector>();
			ScriptPlayable<CharacterOffsetMixer> scriptPlayable = ScriptPlayable<CharacterOffsetMixer>.Create(graph, inputCount);
			m_characterOffsetMixer = scriptPlayable.GetBehaviour();
			m_characterOffsetMixer.Setup(go, new List<TimelineClip>(GetClips()), this);
			return scriptPlayable;
		}

		/// <summary>
		/// Each new clip gets a duration of one second after the base setup runs, so this value
		/// replaces whatever duration the base call set.
		/// </summary>
		protected override void OnCreateClip(TimelineClip clip)
		{
			base.OnCreateClip(clip);
			clip.duration = 1;
		}
	}
}

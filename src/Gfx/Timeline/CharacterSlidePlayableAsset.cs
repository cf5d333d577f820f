/*
 * Stores the serialized slide settings and builds the CharacterSlidePlayable for its clip. The
 * settings are the forward and backward distances and whether progress uses the clip's own length
 * or a fixed duration. The asset keeps the last behaviour it created, so the track can pass itself
 * to that behaviour later through SetTrack.
 */
using System;
using Assets.Code.Utils.Attributes;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Gfx.Timeline
{
	[Serializable]
	public class CharacterSlidePlayableAsset : PlayableAsset, ITimelineClipAsset
	{
		[SerializeField] private Vector2 m_ForwardDistance = new Vector2(0.2f, 0f);

		[SerializeField] private Vector2 m_BackwardDistance = new Vector2(0.1f, 0f);

		[SerializeField] private bool m_UseClipDuration = true;

		/// <summary>
		/// The fixed duration is drawn in the inspector only while the clip's own duration is not
		/// used.
		/// </summary>
		[SerializeField] [Conditional(nameof(m_UseClipDuration), ComparisonType.EQUALS, false, DisablingType.DONT_DRAW)]
		private double m_FixedDuration = 1;

		private CharacterSlidePlayable m_PlayableBehaviour;

		public ClipCaps clipCaps
		{
			get { return ClipCaps.Blending; }
		}

		public Vector2 ForwardDistance
		{
			get { return m_ForwardDistance; }
		}

		public Vector2 BackwardDistance
		{
			get { return m_BackwardDistance; }
		}

		public bool UseClipDuration
		{
			get { return m_UseClipDuration; }
		}

		public double FixedDuration
		{
			get { return m_FixedDuration; }
		}

		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
		{
			ScriptPlayable<CharacterSlidePlayable> scriptPlayable = CharacterSlidePlayable.Create(graph, this);
			m_PlayableBehaviour = scriptPlayable.GetBehaviour();
			m_PlayableBehaviour.SetOwner(owner);
			return scriptPlayable;
		}

		/// <summary>
		/// Works only after CreatePlayable has run, because it forwards to the behaviour made
		/// there; a later CreatePlayable replaces that behaviour.
		/// </summary>
		public void SetTrack(CharacterSlideTrack characterSlideTrack)
		{
			m_PlayableBehaviour.SetCharacterSlideTrack(characterSlideTrack);
		}
	}
}

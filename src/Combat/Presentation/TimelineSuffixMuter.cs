using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Debug = UnityEngine.Debug;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Assets.Code.Combat.Presentation
{
	public class TimelineSuffixMuter
	{
		private TimelineAsset m_LastTimeline;

		private HashSet<TrackAsset> m_PreviouslyMutedTrackAssets = new HashSet<TrackAsset>();
		private HashSet<TrackAsset> m_PreviouslyUnmutedTrackAssets = new HashSet<TrackAsset>();

		private System.Text.StringBuilder m_SuffixBuilder = new System.Text.StringBuilder(30);

		// Mutes tracks and adjust muteness of tracks depending on Art-State.  Identifies tracks
		// based on name, much like the PropertyMapBhv
		public void MuteTimelineBySuffix(TimelineAsset timeline, string activeSuffix)
		{
			// Don't need to do this in editor mode
			if (Application.isPlaying)
			{
				if (m_LastTimeline != null)
				{
					Debug.LogWarning($"{m_LastTimeline.name} Timeline not un-muted before this");
				}

				m_LastTimeline = timeline;
			}

			HashSet<GroupTrack> groupTracks = new HashSet<GroupTrack>();

			foreach(TrackAsset track in timeline.GetOutputTracks())
			{
				CheckTrack(track, activeSuffix, ref groupTracks);
			}
		}

		[Conditional("UNITY_EDITOR")]
		public void UnmuteTracks()
		{
			foreach(var track in m_PreviouslyMutedTrackAssets)
			{
				track.muted = true;
			}

			foreach(var track in m_PreviouslyUnmutedTrackAssets)
			{
				track.muted = false;
			}

			m_PreviouslyUnmutedTrackAssets.Clear();
			m_PreviouslyMutedTrackAssets.Clear();

			m_LastTimeline = null;
		}

		private void CheckTrack(TrackAsset track, string activeSuffix, ref HashSet<GroupTrack> groupTracks)
		{

			if (track as MarkerTrack)
			{
				//Marker tracks are not really tracks, you cant mute's em
				return;
			}

			MuteTrackBySuffix(track, activeSuffix);

			GroupTrack groupTrack = track.GetGroup();
			if (groupTrack != null)
			{
				if (groupTracks.Contains(groupTrack))
				{
					//we've already checked this group track
				}
				else
				{
					groupTracks.Add(groupTrack);
					MuteTrackBySuffix(groupTrack, activeSuffix);
				}
			}

			foreach (TrackAsset child in track.GetChildTracks())
			{

				CheckTrack(child, activeSuffix, ref groupTracks);
			}
		}

		private void MuteTrackBySuffix(TrackAsset track, string suffix)
		{
			int operatorIdx = track.name.LastIndexOf('+');

			if (operatorIdx < 0)
			{
				// no operator found
				return;
			}

			m_SuffixBuilder.Clear();
			m_SuffixBuilder.Append(track.name);
			m_SuffixBuilder.Remove(0, operatorIdx+1); // +1 to remove the +

			if (Application.isPlaying && !m_PreviouslyMutedTrackAssets.Contains(track) && !m_PreviouslyUnmutedTrackAssets.Contains(track))
			{
				if (track.muted)
				{
					m_PreviouslyMutedTrackAssets.Add(track);
				}
				else
				{
					m_PreviouslyUnmutedTrackAssets.Add(track);
				}
			}

			bool match = true;
			if (m_SuffixBuilder.Length != suffix.Length)
			{
				match = false;
			}
			else
			{
				for(int i=0;i<m_SuffixBuilder.Length;++i)
				{
					if (m_SuffixBuilder[i] != suffix[i])	
					{
						match = false;
						break;
					}
				}
			}

			track.muted = !match;
		}
	}
}

using System;
using Assets.Code.Animation;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Utils {
    /// <summary>
    /// Helpers for driving playable directors: play state, jumping to either end, reverse play,
    /// chained plays and firing markers by hand.
    /// </summary>
    public static class PlayableDirectorUtil {
        /// <summary>
        /// A missing director is not playing. A looping director, or one holding its last frame,
        /// plays until it is stopped.
        /// </summary>
        public static bool IsPlaying(this PlayableDirector director) {
            return director != null && director.state == PlayState.Playing;
        }

        /// <summary>
        /// Assigns the asset when one is given and evaluates the first frame.
        /// </summary>
        public static void ResetPlayableDirectorToBeginning(this PlayableDirector director, PlayableAsset playableAsset = null) {
            if(director == null) {
                return;
            }
            if(playableAsset != null) {
                director.playableAsset = playableAsset;
            }
            director.time = 0;
            director.Evaluate();
        }

        /// <summary>
        /// Assigns the asset when one is given and evaluates the last frame. When forceComplete is
        /// set the director then ends as a finished timeline would: a director without wrap mode
        /// stops (raising stopped), the others keep the last frame.
        /// </summary>
        public static void ForceDirectorToEndOfTimeline(this PlayableDirector director, PlayableAsset playableAsset = null, bool forceComplete = true) {
            if(director == null) {
                return;
            }
            if(playableAsset != null) {
                director.playableAsset = playableAsset;
            }
            director.time = director.duration;
            director.Evaluate();
            if(forceComplete && director.extrapolationMode == DirectorWrapMode.None) {
                director.Stop();
            }
        }

        public static void PlayReverse(this PlayableDirector director) {
            if(director == null || IsPlayingReverse(director)) {
                return;
            }
            director.gameObject.AddComponent<PlayReverseTimelineBhv>();
        }

        /// <summary>
        /// Ends the reverse play; the director plays forward again from where it was.
        /// </summary>
        public static void StopPlayReverse(this PlayableDirector director) {
            if(!IsPlayingReverse(director)) {
                return;
            }
            director.GetComponent<PlayReverseTimelineBhv>().Remove();
        }

        public static bool IsPlayingReverse(this PlayableDirector director) {
            if(director == null) {
                return false;
            }
            PlayReverseTimelineBhv reverse = director.GetComponent<PlayReverseTimelineBhv>();
            return reverse != null && reverse.enabled;
        }

        /// <summary>
        /// Plays the asset once the director has finished what it plays now, then calls onStarted.
        /// Starts a new chain: plays still waiting from an earlier chain on this director are dropped.
        /// </summary>
        public static PlayableDirectorSequenceBhv ThenPlay(this PlayableDirector director, PlayableAsset playableAsset, Action onStarted) {
            PlayableDirectorSequenceBhv sequence = director.GetComponent<PlayableDirectorSequenceBhv>();
            if(sequence == null) {
                sequence = director.gameObject.AddComponent<PlayableDirectorSequenceBhv>();
            }
            sequence.Clear();
            return sequence.ThenPlay(playableAsset, onStarted);
        }

        /// <summary>
        /// Fires the notification markers of the director's timeline whose time lies after
        /// previousTime, up to and including the director's current time, to the receivers on each
        /// track's bound object (the director's own object for the timeline's marker track).
        /// </summary>
        public static void TriggerMarkerTracksInRange(this PlayableDirector director, double previousTime, Playable origin = default(Playable)) {
            if(director == null) {
                return;
            }
            TimelineAsset timeline = director.playableAsset as TimelineAsset;
            if(timeline == null) {
                return;
            }
            double currentTime = director.time;
            foreach(TrackAsset track in timeline.GetOutputTracks()) {
                if(track.mutedInHierarchy) {
                    continue;
                }
                GameObject target = null;
                UnityEngine.Object binding = director.GetGenericBinding(track);
                if(binding is GameObject bindingObject) {
                    target = bindingObject;
                }
                else if(binding is Component bindingComponent) {
                    target = bindingComponent.gameObject;
                }
                else if(track == timeline.markerTrack) {
                    target = director.gameObject;
                }
                if(target == null) {
                    continue;
                }
                foreach(IMarker marker in track.GetMarkers()) {
                    if(!(marker is INotification notification) || marker.time <= previousTime || marker.time > currentTime) {
                        continue;
                    }
                    foreach(INotificationReceiver receiver in target.GetComponents<INotificationReceiver>()) {
                        receiver.OnNotify(origin, notification, null);
                    }
                }
            }
        }

        /// <summary>
        /// How much the director's timeline drives the animator now: the highest mix weight of the
        /// clips at the current time on the tracks bound to it, 0 while the director has no graph.
        /// </summary>
        public static float GetWeightFromAnimatorTrack(this PlayableDirector director, Animator animator) {
            if(director == null || animator == null || !director.playableGraph.IsValid()) {
                return 0.0f;
            }
            TimelineAsset timeline = director.playableAsset as TimelineAsset;
            if(timeline == null) {
                return 0.0f;
            }
            double time = director.time;
            float weight = 0.0f;
            foreach(TrackAsset track in timeline.GetOutputTracks()) {
                if(track.mutedInHierarchy || director.GetGenericBinding(track) != animator) {
                    continue;
                }
                foreach(TimelineClip clip in track.GetClips()) {
                    weight = Mathf.Max(weight, GetClipWeight(clip, time));
                }
            }
            return weight;
        }

        private static float GetClipWeight(TimelineClip clip, double time) {
            if(time < clip.start || time > clip.end) {
                return 0.0f;
            }
            double mixIn = clip.hasBlendIn ? clip.blendInDuration : clip.easeInDuration;
            double mixOut = clip.hasBlendOut ? clip.blendOutDuration : clip.easeOutDuration;
            double weight = 1.0;
            if(mixIn > 0 && time < clip.start + mixIn) {
                weight = System.Math.Min(weight, (time - clip.start) / mixIn);
            }
            if(mixOut > 0 && time > clip.end - mixOut) {
                weight = System.Math.Min(weight, (clip.end - time) / mixOut);
            }
            return Mathf.Clamp01((float)weight);
        }
    }
}

/*
 * Timeline track for particle-system playable assets, including subclasses. Before the mixer is
 * built, it gives each asset a reference to its own TimelineClip. For editor preview, it gathers
 * every particle system under each clip's resolved source object. It then passes the whole set to
 * PreviewParticles.
 */
using System.Collections.Generic;
using Assets.Code.Gfx.Timeline;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

//================================================================
//================================================================
[TrackColor(0.588f, 0.082f, 0f)]
[TrackClipType(typeof(TalbevikParticleSystemPlayableAsset), true)]
public class TalbeVikParticleTrack : TrackAsset
{
  public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
  {
    foreach (var clip in GetClips())
    {
      var asset = clip.asset as TalbevikParticleSystemPlayableAsset;
      // The Unity object bool check is false for null, for a destroyed asset and for an asset of
      // another type.
      if (asset)
      {
        asset.clip = clip;
      }
    }

    return base.CreateTrackMixer(graph, go, inputCount);
  }

  //================================================================
  //================================================================
  public override void GatherProperties(PlayableDirector director, IPropertyCollector driver)
  {
    if (director == null)
    {
      return;
    }

    // A set, so a particle system reached from several clips is passed only once.
    var particleSystems = new HashSet<ParticleSystem>();
    foreach (var clip in GetClips())
    {
      var asset = clip.asset as TalbevikParticleSystemPlayableAsset;
      if (asset == null)
      {
        continue;
      }
      // The exposed reference is resolved through this director's bindings, and may return null
      // when nothing is bound.
      var gameObject = asset.sourceGameObject.Resolve(director);
      if (gameObject == null)
      {
        continue;
      }
      // Passing true includes particle systems on inactive children.
      particleSystems.UnionWith(gameObject.GetComponentsInChildren<ParticleSystem>(true));
    }
    TalbevikParticleSystemPlayableAsset.PreviewParticles(driver, particleSystems);
    particleSystems.Clear();
  }
}

/*
 * Timeline signal emitter that carries the spawn settings for a VFX prefab. These cover which bone
 * to spawn at, whether to attach to it and follow its rotation, whether to use root rotation, and
 * whether the performer may receive the effect.
 */
using UnityEngine;
using UnityEngine.Timeline;
using Assets.Code.Editor.Attributes;

namespace Assets.Code.Combat.Signals {
   public class VfxSignalEmitter : SignalEmitter {
      [Tooltip("Prefab to spawn")]
      public GameObject prefab = null;
      [Tooltip("Should prefab instance parent to the bone position?")]
      public bool attachToBone = true;
      [Tooltip("Should prefab instance follow the bone rotation?")]
      public bool followBoneRotation = true;
      [Tooltip("Bone path from mesh root")]
      [StringValuesFromFile("Editor/common_actor_bones.txt")]
      public string bonePath;
      public bool setToRootRotation = false;
      /// <summary>
      /// The timeline handler reads this flag only when the skill targets the performer's own team,
      /// where it decides whether the performer's own result gets the effect.
      /// </summary>
      [Tooltip("Can this effect spawn on self as a Combat Effect target?")]
      public bool allowSpawnOnPerformer = false;

      private const string DEFAULT_SIGNAL_GUID = "984015c381ad6e44199d6e6aab1fa027";

      public override void OnInitialize(TrackAsset aPent) {
         base.OnInitialize(aPent);
      }
   }
}

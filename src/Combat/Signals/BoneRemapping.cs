/*
 * Component that maps bone path strings to replacement Transforms, configured as a serialized list
 * and looked up through a dictionary built on first access. Entries with an empty path or no
 * transform are left out of the lookup. SetBone updates both the list and the dictionary.
 * OnValidate drops the dictionary so that inspector edits take effect on the next lookup. Optional
 * actor references mark the mapping for a proxy actor or limit it to one actor.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Code.Actor;
using Assets.Code.Editor.Attributes;
using Assets.Code.Utils;

namespace Assets.Code.Combat.Signals {
   [AddComponentMenu("Ashen Vale/Effects/Bone Remapping")]
   public class BoneRemapping : MonoBehaviour {
      [System.Serializable]
      public class BoneRemap {
         public string m_BonePath;
         public Transform m_Remap;
      }

      public List<BoneRemap> remaps = new List<BoneRemap>();

      private Dictionary<string, BoneRemap> m_Map;
      /// <summary>
      /// Every lookup goes through this property, which builds m_Map on first use.
      /// </summary>
      private Dictionary<string, BoneRemap> Map {
         get {
            if(m_Map == null) {
               Initialize();
            }
            return m_Map;
         }
      }

      [SerializeField]
      [Tooltip("If null we assume this is for the current actor, otherwise this will be used for the Proxy Actor")]
      private ResourceActor m_ProxyActor;

      [SerializeField]
      [Tooltip("If not null this BoneRemapping is only used when this is the current actor")]
      private ResourceActor m_ValidForActor;

      public bool IsMapEmpty { 
         get { return Map.IsEmpty(); }
      }

      public ResourceActor ProxyActor { get { return m_ProxyActor; } }
      public ResourceActor ValidForActor { get { return m_ValidForActor; } }

      private void Initialize() {
         if(m_Map == null) {
            m_Map = new Dictionary<string, BoneRemap>(remaps.Count);
            foreach( var remap in remaps) {
               if(string.IsNullOrEmpty(remap.m_BonePath) == false && remap.m_Remap != null) {
                  // Each valid bone path may appear only once, because Add throws on a duplicate
                  // key.
                  m_Map.Add(remap.m_BonePath, remap);
               }
            }
         }
      }

      public Transform GetBone(string boneName) {
         Transform result = null;
         BoneRemap boneRemap;
         // A null or empty name returns null without touching the map.
         if(string.IsNullOrEmpty(boneName) == false && Map.TryGetValue(boneName, out boneRemap)) {
            result = boneRemap.m_Remap;
         }
         return result;
      }

      public bool TryGetBone(string boneName, out Transform boneTransform) {
         boneTransform = GetBone(boneName);
         return boneTransform != null;
      }

      public bool HasBone(string boneName) {
         // boneName must not be null here, because a dictionary lookup with a null key throws.
         return Map.ContainsKey(boneName);
      }

      public void SetBone(string boneName, Transform boneTransform) {
         // An existing entry is changed in place, and the list sees the change because both hold
         // the same BoneRemap object.
         if(Map.ContainsKey(boneName)) {
            Map[boneName].m_Remap = boneTransform;
         }
         else {
            var boneRemap = new BoneRemap {
               m_BonePath = boneName,
               m_Remap = boneTransform
            };
            remaps.Add(boneRemap);
            Map.Add(boneName, boneRemap);
         }
      }

      public bool TryGetBoneNameForTransform(Transform boneTransform, out string boneName) {
         // Scans the serialized list rather than the map, so entries filtered out of the map can
         // still match; the first matching entry wins.
         foreach (var remap in remaps) {
            if(remap.m_Remap == boneTransform) {
               boneName = remap.m_BonePath;
               return true;
            }
         }
         boneName = null;
         return false;
      }

      private void OnValidate() {
         // Setting the map to null defers the rebuild to the next Map access.
         m_Map = null;
      }
   }
}

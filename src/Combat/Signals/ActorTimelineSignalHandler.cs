/*
 * Receives Timeline notifications on a combat actor and turns them into effects. VFX emitters
 * spawn prefabs on the current skill's targets, and shake assets drive a Cinemachine impulse.
 * Common-effect assets are broadcast as an event listing the hit targets, and bark assets raise a
 * bark event. Start collects the child CommonEffectBhv components keyed by their mapped asset and
 * subscribes to EventCommonActorEffect, so every handler whose actor is named in that event plays
 * its own matching child effect. OnDestroy unsubscribes and clears that map, and several public
 * methods forward boss and results-wipe signals to UI and transition singletons.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Animation;
using Assets.Code.Bark;
using Assets.Code.Bark.Events;
using Assets.Code.Editor.Attributes;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Gfx;
using Assets.Code.Options;
using Assets.Code.Player;
using Assets.Code.Skill.Events;
using static Assets.Code.Skill.SkillCalculation;
using Assets.Code.Source;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Options;
using Assets.Code.UI.Transitions;
using Assets.Code.UI;
using Assets.Code.Audio;
using Assets.Code.Audio.Sfx;


namespace Assets.Code.Combat.Signals {
   [RequireComponent(typeof(CombatActorBhv))]
   public class ActorTimelineSignalHandler : MonoBehaviour, INotificationReceiver{
      /// <summary>
      /// Holds the target GUIDs that have already received a VFX during one SpawnVFXOnTargets call,
      /// so a target listed in several results gets one instance. The set is filled and cleared
      /// within that call.
      /// </summary>
      private HashSet<uint> m_SpawnedCurrentEffectOnTarget = new HashSet<uint>();
      private CinemachineImpulseSource m_ImpulseSource;
      private CombatActorBhv m_CombatActorBhv;

      /// <summary>
      /// Maps each child's CommonEffectAsset to that child. It is built in Start, so it stays null
      /// until Start has run.
      /// </summary>
      private Dictionary<CommonEffectAsset, CommonEffectBhv> m_CommonEffectsMap;

      private void Awake() {
         m_CombatActorBhv = GetComponent<CombatActorBhv>();
		}

      private void Start() {
         AddEventListeners();
         
         m_ImpulseSource = GetComponentInChildren<CinemachineImpulseSource>();
         // When the actor's world scale is mirrored on x, negating the amplitude gain inverts the
         // shake direction to match.
         if(transform.lossyScale.x < 0f){
            m_ImpulseSource.m_ImpulseDefinition.m_AmplitudeGain *= -1f;
         }

         var commonEffects = GetComponentsInChildren<CommonEffectBhv>();
         m_CommonEffectsMap = new Dictionary<CommonEffectAsset, CommonEffectBhv>();
         foreach (var commonEffect in commonEffects) {
            CommonEffectAsset commonEffectAsset = commonEffect.GetMappedAsset();
            if (commonEffectAsset != null) {
               // Children with no mapped asset are skipped. Each asset may map to only one child,
               // because Add throws on a duplicate key.
               m_CommonEffectsMap.Add(commonEffectAsset, commonEffect);
            }
         }
      }

      private void OnDestroy() {
         RemoveEventListeners();
         // The null-conditional handles a map that was never built because Start did not run.
         m_CommonEffectsMap?.Clear();
      }

      public void OnBossDisableUISignal() {
         SingletonMonoBehaviour<CombatUiBhv>.Instance.OnBossDisableUISignal();
      }

      public void OnBossEndPlayTimelineSignal() {
         SingletonMonoBehaviour<CombatUiBhv>.Instance.OnBossPlayEndTimelineSignal();
      }

      /// <summary>
      /// Fades to black from left to right and plays the exit transition sound defined for the
      /// combat game mode.
      /// </summary>
      public void OnWipeToCombatResults() {
         SingletonMonoBehaviour<ScreenFaderBhv>.Instance.TransitionToBlack(TransitionType.LEFT_TO_RIGHT, false);
         TransitionSfxSingletonBhv transitionSfxSingleton = SingletonMonoBehaviour<TransitionSfxSingletonBhv>.Instance;
         TransitionSfxSingletonBhv.TransitionDef transitionDef = transitionSfxSingleton.FindTransitionDef(GameModeType.COMBAT);
         transitionSfxSingleton.Play(transitionDef.m_exitAudioEventRef);
      }

      /// <summary>
      /// Unpacks the emitter's settings into the full overload.
      /// </summary>
      public void SpawnVFXOnTargets(VfxSignalEmitter emitter) {
         SpawnVFXOnTargets(emitter.prefab, emitter.bonePath, emitter.attachToBone, emitter.followBoneRotation, emitter.setToRootRotation, emitter.allowSpawnOnPerformer);
      }

      /// <summary>
      /// Does nothing without a current skill presentation or a prefab. Blocked results never
      /// spawn. For example, a heal on allies with allowSpawnOnPerformer false skips the healer's
      /// own result.
      /// </summary>
      public void SpawnVFXOnTargets(GameObject vfxPrefab, string bonePath, bool attachToBone, bool followBoneRotation, bool setToRootRotation, bool allowSpawnOnPerformer) {
         if(m_CombatActorBhv.CurrentSkillPresentation != null && vfxPrefab != null) {
            // Team is judged from the first target alone, and an empty target list counts as
            // targeting the performer's team. On the performer's team only the performer's own
            // result can be skipped; otherwise, same-team results, dodges and misses are skipped.
            bool targetsPerformerTeam = m_CombatActorBhv.CurrentSkillPresentation.TargetActors.Count == 0 || m_CombatActorBhv.CurrentSkillPresentation.TargetActors[0].ActorTeamIndex == m_CombatActorBhv.ActorTeamIndex;
            foreach (var result in m_CombatActorBhv.CurrentSkillPresentation.SkillResults) {
               if(m_SpawnedCurrentEffectOnTarget.Contains(result.m_TargetActorGuid) == false) {
                  if(targetsPerformerTeam && (allowSpawnOnPerformer == false && result.m_PerformerActorGuid == result.m_TargetActorGuid)) {
                     continue;
                  } else if(targetsPerformerTeam == false && (result.m_TargetTeamIndex == result.m_PerformerTeamIndex || result.IsDodge || result.IsMiss)) {
                     continue;
                  }

                  if (!result.IsBlocked) {
                     m_SpawnedCurrentEffectOnTarget.Add(result.m_TargetActorGuid);

                     // Actors not in line get their VFX on the Foreground layer; actors in line
                     // pass -1 instead.
                     int layer = -1;
                     if (!m_CombatActorBhv.IsInLine) {
                        layer = LayerMask.NameToLayer("Foreground");
                     }
                
                     GameObject vfx = SpawnVFXUtil.SpawnVFXOnTarget(result.m_TargetActorGuid, bonePath, vfxPrefab, attachToBone, followBoneRotation, setToRootRotation, layer);
                     if(vfx != null) {
                        SpawnedParticleSystemBhv particleSystemBhv = vfx.AddOrGetComponent<SpawnedParticleSystemBhv>();
                        particleSystemBhv.Setup();
                        particleSystemBhv.Play();
                     }
                  }
               }
            }
            // The set is cleared so that the next signal in the same skill can spawn on the same
            // targets again.
            m_SpawnedCurrentEffectOnTarget.Clear();
         }
      }

      private void SendCommonEffectToTargets(CommonEffectAsset commonEffectAsset) {
         if (m_CombatActorBhv.CurrentSkillPresentation != null) {
            // Builds the list of hit target GUIDs that the event carries, with capacity sized to
            // the result count.
            List<uint> successfulTargetActors = new List<uint>(m_CombatActorBhv.CurrentSkillPresentation.SkillResults.Count);
            foreach (ActorResult result in m_CombatActorBhv.CurrentSkillPresentation.SkillResults) {
               // check for hit instead of not blocked in case other results types are added
               if (result.IsHit) {
                  successfulTargetActors.Add(result.m_TargetActorGuid);
               }
            }

            // Every subscribed handler, including this one, receives this event in
            // Handle_CommonEffect.
            EventCommonActorEffect.Trigger(commonEffectAsset, successfulTargetActors);
         }
      }

      private void AddEventListeners() {
         EventManager.AddListener<EventCommonActorEffect>(Handle_CommonEffect);
      }

      private void RemoveEventListeners() {
         EventManager.RemoveListener<EventCommonActorEffect>(Handle_CommonEffect);
      }
      
      private void Handle_CommonEffect(EventCommonActorEffect e) {
         // Each handler checks whether its own actor's GUID is affected, then plays its local
         // child effect for that asset, if it has one.
         if (e.DoesAffectGuid(m_CombatActorBhv.GetActorGuid())) {
            CommonEffectBhv commonEffectBhv = null;
            // TryGetValue leaves null when this actor has no child for the asset, and the check
            // below then skips the trigger.
            m_CommonEffectsMap.TryGetValue(e.m_CommonEffectAsset, out commonEffectBhv);
            if (commonEffectBhv) {
               commonEffectBhv.Trigger();
            }
         }
      }

      public void OnNotify(Playable origin, INotification notification, object context) {
         // Notifications during editor preview are ignored, so effects run only in play mode.
         if (!Application.isPlaying) {
            return;
         }

         // VfxSignalEmitter is checked first because it carries its own spawn settings; other
         // emitters are dispatched by the type of their asset.
         VfxSignalEmitter vfxEmitter = notification as VfxSignalEmitter;
         if (vfxEmitter != null) {
            SpawnVFXOnTargets(vfxEmitter.prefab, vfxEmitter.bonePath, vfxEmitter.attachToBone, vfxEmitter.followBoneRotation, vfxEmitter.setToRootRotation, vfxEmitter.allowSpawnOnPerformer);
         } else {
            SignalEmitter signalEmitter = notification as SignalEmitter;
            if(signalEmitter == null) {
               return;
            }

            SignalAsset signalAsset = signalEmitter.asset;
            ShakeSignalAsset shakeSignalAsset = signalAsset as ShakeSignalAsset;
            if (shakeSignalAsset != null) {
               // The shake asset's noise and envelope are written onto the shared impulse source
               // before firing, so each shake replaces the previous settings.
               m_ImpulseSource.m_ImpulseDefinition.m_RawSignal = shakeSignalAsset.noiseSettings;
               m_ImpulseSource.m_ImpulseDefinition.m_TimeEnvelope = shakeSignalAsset.timeEnvelope;
               if (OptionsGame.Instance.ProfileOptions.IsCameraShakeEnabled()) {
                  // When the editor preference override is on, its camera shake value replaces the
                  // profile option as the impulse strength.
                  if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.OVERRIDE_OPTIONS)) {
                     m_ImpulseSource.GenerateImpulse(TextBasedEditorPrefs.GetFloat(TextBasedEditorPrefsBaseType.OPTIONS_CAMERA_SHAKE));
                  } else {
                     m_ImpulseSource.GenerateImpulse(OptionsGame.Instance.ProfileOptions.GetFloatValue(OptionsValue.CAMERA_SHAKE));
                  }
               }
            } else if(signalAsset is CommonEffectAsset) {
               CommonEffectAsset commonEffectAsset = (CommonEffectAsset)signalAsset;
               // Deferred to the end of the frame through a coroutine, so the hit list is built
               // from the skill results as they stand then.
               StartCoroutine(CoroutineUtil.WaitForEndOfFrame(() => SendCommonEffectToTargets(commonEffectAsset)));
            } else if(signalAsset is BarkSignalAsset) {
               BarkSignalAsset barkSignalAsset = (BarkSignalAsset)signalAsset;
               // The bark is raised from this actor's GUID with the asset's text id and display
               // type, with combat as its source.
               EventBark.Trigger(m_CombatActorBhv.GetActorGuid(), barkSignalAsset.BarkLocId, barkSignalAsset.BarkDisplayType, true, SourceType.COMBAT, null);
            }
         }
      }
   }
}

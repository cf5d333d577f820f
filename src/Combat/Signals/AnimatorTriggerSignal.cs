/*
 * Timeline signal asset that fires a named animator trigger on an actor. If that attempt reports
 * failure, it tries a second, fallback trigger.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Assets.Code.Gfx;
using Assets.Code.Actor;

namespace Assets.Code.Combat.Signals {
   [CreateAssetMenu(fileName = "Animator Trigger Signal", menuName = "Ashen Vale/Signals/Animator Trigger")]
   public class AnimatorTriggerSignal : ActorPresentationSignalAsset {
      [SerializeField]
      [Tooltip("The animator to run for the character")]
      private string m_AnimatorTriggerName = "bark";
      /// <summary>
      /// Tried only when the primary trigger fails; when empty, no fallback is attempted.
      /// </summary>
      [SerializeField]
      [Tooltip("The animator to run for the character")]
      private string m_FallbackTriggerName;
      
      public string AnimatorTriggerName { get { return m_AnimatorTriggerName; } }
      public string FallbackTriggerName { get { return m_FallbackTriggerName; } }
      
      public void SetTrigger(ActorBhv actor) {
         // AttemptAnimatorTrigger's return value decides whether the fallback runs; the fallback's
         // own result is ignored.
         if (actor.AttemptAnimatorTrigger(AnimatorTriggerName) == false) {
            if (!string.IsNullOrEmpty(FallbackTriggerName)) {
               actor.AttemptAnimatorTrigger(FallbackTriggerName);
            }
         }
      }
   }
}

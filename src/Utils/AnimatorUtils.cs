/*
 * Extension helpers for Animator. The Attempt methods set a parameter only after HasParamater
 * finds one with the same name and type, so a missing parameter makes them return false instead of
 * passing the call on to the Animator. Other helpers clear every trigger or set every bool, find
 * an Animator up or down the hierarchy (optionally one with a controller), and find the layer that
 * holds a given state.
 */
using Newtonsoft.Json.Linq;
using RedExternal;
using UnityEngine;

namespace Assets.Code.Utils {
    /// <summary>
    /// Utilities for working with animators
    /// </summary>
    public static class AnimatorUtils {
        /// <summary>
        /// Linear scan of animator.parameters. Type and name must both match, so a Bool named "Hit"
        /// does not satisfy a Trigger check for "Hit".
        /// </summary>
        public static bool HasParamater(this Animator animator, AnimatorControllerParameterType paramaterType, string paramaterName) {
            bool hasParamater = false;
            foreach(AnimatorControllerParameter parameter in animator.parameters) {
                if(parameter.type == paramaterType && parameter.name == paramaterName) {
                    hasParamater = true;
                    break;
                }
            }

            return hasParamater;
        }

        /// <summary>
        /// Returns true only when the trigger existed and was set; each successful set is logged
        /// under the combat presentation tag.
        /// </summary>
        public static bool AttemptTrigger(this Animator animator, string triggerName) {
            bool hasTriggeredAnimator = false;

            if(animator.HasParamater(AnimatorControllerParameterType.Trigger, triggerName)) {
                animator.SetTrigger(triggerName);
                RedDebug.Log(TextBasedEditorPrefsBaseType.COMBAT_PRESENTATION_TAG.GetName(), $"Set {triggerName} Trigger on {animator.name}", animator.gameObject);
                hasTriggeredAnimator = true;
            }

            return hasTriggeredAnimator;
        }

        public static bool AttemptSetBool(this Animator animator, string boolName, bool boolValue) {
            bool setAnimatorBool = false;

            if(animator.HasParamater(AnimatorControllerParameterType.Bool, boolName)) {
                animator.SetBool(boolName, boolValue);
                setAnimatorBool = true;
            }

            return setAnimatorBool;
        }

        public static bool AttemptSetInt(this Animator animator, string intName, int intValue) {
            bool setAnimatorInt = false;

            if(animator.HasParamater(AnimatorControllerParameterType.Int, intName)) {
                animator.SetInteger(intName, intValue);
                setAnimatorInt = true;
            }

            return setAnimatorInt;
        }

        public static void AttemptResetTrigger(this Animator animator, string triggerName) {
            if(animator.HasParamater(AnimatorControllerParameterType.Trigger, triggerName)) {
                animator.ResetTrigger(triggerName);
            }
        }

        /// <summary>
        /// Sets every Bool parameter, addressing each by nameHash rather than by its name string.
        /// </summary>
        public static void SetAllBools(this Animator animator, bool value) {
            foreach(var boolParam in animator.parameters) {
                if(boolParam.type == AnimatorControllerParameterType.Bool) {
                    animator.SetBool(boolParam.nameHash, value);
                }
            }
        }

        public static void ResetAllTriggers(this Animator animator) {
            // An uninitialized animator is skipped entirely.
            if(!animator.isInitialized) {
                return;
            }

            foreach(var triggerParam in animator.parameters) {
                if(triggerParam.type == AnimatorControllerParameterType.Trigger) {
                    animator.ResetTrigger(triggerParam.nameHash);
                }
            }
        }

        /// <summary>
        /// Gets the animator in the parents of the target <paramref name="me"/> GameObject.
        /// </summary>
        public static Animator GetParentAnimator(GameObject me, bool needsController) {
            // With needsController, the search includes inactive objects and returns the first
            // Animator that has a runtimeAnimatorController, starting at me and moving up, or
            // null. Without it, whatever GetComponentInParent finds is returned, controller or
            // not.
            if(needsController) {
                Animator[] myParentAnimators = me.GetComponentsInParent<Animator>(true);
                foreach(var animator in myParentAnimators) {
                    if(animator.runtimeAnimatorController != null) {
                        return animator;
                    }
                }

                return null;
            } else {
                return me.GetComponentInParent<Animator>();
            }
        }

        /// <summary>
        /// Gets the animator in the children of the target <paramref name="me"/> GameObject.
        /// </summary>
        public static Animator GetChildAnimator(GameObject me, bool needsController) {
            // Mirror of GetParentAnimator, searching me and its children instead of its parents.
            if(needsController) {
                Animator[] myChildAnimators = me.GetComponentsInChildren<Animator>(true);
                foreach(var animator in myChildAnimators) {
                    if(animator.runtimeAnimatorController != null) {
                        return animator;
                    }
                }

                return null;
            } else {
                return me.GetComponentInChildren<Animator>();
            }
        }

        public static int GetLayerIndexForAnimatorState(this Animator animator, int animatorStatePathHash) {
            // Layers are checked from the highest index down, so a state present in several layers
            // resolves to the highest one. With layerCount 3 the order is 2, 1, 0, and -1 is
            // returned if none has the state.
            for (int i = animator.layerCount -1; i > -1; i--) {
                if (animator.HasState(i, animatorStatePathHash)) {
                    return i;
                }
            }

            return -1;
        }
    }
}

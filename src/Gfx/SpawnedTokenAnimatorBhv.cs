/*
 * Animator-driven effect that mirrors token changes as animator bools and returns to its first
 * captured state each time it is spawned. Token ids become bool names through TokenAnimationUtil,
 * and each bool is set through an AnimatorUtils attempt helper.
 */
using System.Collections.Generic;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Token.Presentation;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Gfx {
    [RequireComponent(typeof(Animator))]
    public class SpawnedTokenAnimatorBhv : SpawnedVfxBhv, ITokenChange {
        /// <summary>
        /// Upper bound, in seconds, on how long the remove sequence waits.
        /// </summary>
        const float MAX_REMOVE_TIME = 2.0f;
        string m_RemoveTriggerName = "remove_token";

        Animator m_MyAnimator;
        int m_StartingAnimatorStateHash;

        public Animator MyAnimator {
            get {
                if (m_MyAnimator == null) {
                    m_MyAnimator = GetComponent<Animator>();
                }
                return m_MyAnimator;
            }
        }

        public void OnTokenAdded(string tokenId) {
            SetAnimatorBool(tokenId, true);
        }

        public void OnTokenRemoved(string tokenId) {
            SetAnimatorBool(tokenId, false);
        }

        public void OnTokenReplaced(string addedTokenId, string replacedTokenId) {
            SetAnimatorBool(addedTokenId, true);
            SetAnimatorBool(replacedTokenId, false);
        }

        /// <summary>
        /// The first spawn records the layer 0 state hash; later spawns jump back to it, and every
        /// trigger is then reset and every bool cleared. A stored hash of 0 counts as not yet
        /// recorded.
        /// </summary>
        protected override void OnSpawn() {
            base.OnSpawn();

            if (m_StartingAnimatorStateHash == 0) {
                m_StartingAnimatorStateHash = MyAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash;
            } else {
                m_MyAnimator.Play(m_StartingAnimatorStateHash);
            }

            AnimatorUtils.ResetAllTriggers(MyAnimator);
            AnimatorUtils.SetAllBools(MyAnimator, false);
        }

        /// <summary>
        /// Waits only when the remove trigger could be fired, then polls once per frame until layer
        /// 0 is back in the starting state or about MAX_REMOVE_TIME seconds have passed.
        /// </summary>
        public override System.Collections.IEnumerator PlayRemoveSequence() {
            if (AnimatorUtils.AttemptTrigger(m_MyAnimator, m_RemoveTriggerName)) {
                float waitingTime = MAX_REMOVE_TIME;
                m_MyAnimator.SetTrigger(m_StartingAnimatorStateHash);
                while (waitingTime > 0.0f && m_MyAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash != m_StartingAnimatorStateHash) {
                    yield return null;
                    waitingTime -= Time.deltaTime;
                }
            }
        }

        void SetAnimatorBool(string tokenId, bool value) {
            string animatorBoolName = TokenAnimationUtil.GetAnimatorTokenBoolName(tokenId);
            AnimatorUtils.AttemptSetBool(MyAnimator, animatorBoolName, value);
        }
    }
}

/*
 * Holds the combat presentation in a chosen state, AFTER_TURN by default, while this object's
 * PlayableDirector is still playing. On entering that state with the director playing, it gives
 * the presentation a routine that waits for the director. The routine is labelled with this
 * object's name and given priority -100.
 */
using Assets.Code.Animation;
using Assets.Code.Utils;
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;

namespace Assets.Code.Combat.Presentation
{
    [RequireComponent(typeof(PlayableDirector))]
    public class HoldPresentationStateForPlayableDirectorBhv : MonoBehaviour, IOnCombatPresentationStateChange
    {
        [SerializeField]
        private SelectionCombatPresentationState m_State = new SelectionCombatPresentationState(CombatPresentationState.AFTER_TURN);

        private PlayableDirector m_PlayableDirector;

        private PlayableDirector MyPlayableDirector
        {
            get
            {
                if(m_PlayableDirector == null)
                {
                    m_PlayableDirector = GetComponent<PlayableDirector>();
                }
                return m_PlayableDirector;
            }
        }

        public void OnCombatPresentationStateChange(CombatPresentationState enterState, CombatPresentationBhv combatPresentationBhv)
        {
            if(m_State.GetValue() != enterState)
            {
                return;
            }

            // If the director is not playing at the moment the state is entered, no routine is
            // added and the presentation is not held.
            if(PlayableDirectorUtil.IsPlaying(MyPlayableDirector))
            {
                combatPresentationBhv.AddRoutine(
                    new CombatPresentationRoutine(
                        Routine_WaitForPlayableDirector(),
                        "Waiting for " + this.name + "'s Playable Director",
                        gameObject,
                        -100));
            }
        }

        private IEnumerator Routine_WaitForPlayableDirector()
        {
            // The routine's single step is a wait that lasts for as long as the director plays.
            yield return new WaitForPlayableDirector(MyPlayableDirector);
        }
    }
}

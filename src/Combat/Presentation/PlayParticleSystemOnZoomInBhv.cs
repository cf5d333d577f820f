/*
 * Plays or stops the particle systems under this object when the parent combat actor zooms in or
 * returns to its line position, for one chosen zoom-in type. Start collects the child particle
 * systems, finds the CombatActorBhv above, applies the current state and starts listening for
 * zoom-in events; destruction stops listening. Performer and target cases can each be filtered
 * out, and m_Invert swaps playing and stopping.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Events;
using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
    public class PlayParticleSystemOnZoomInBhv : MonoBehaviour
    {
        [SerializeField]
        private CombatActorBhv.ZoomInType m_zoomInType = CombatActorBhv.ZoomInType.Skill;

        [SerializeField]
        private bool m_TriggerAsPerfomer = true;
        [SerializeField]
        private bool m_TriggerAsTarget = true;

        [SerializeField]
        [Tooltip("If true stop on Zoom In, play on InLine")]
        private bool m_Invert;

        [SerializeField]
        private ParticleSystemStopBehavior m_stopEmittingBehavior = ParticleSystemStopBehavior.StopEmitting;

        private CombatActorBhv m_combatActorBhv;
        private ParticleSystem[] m_particleSystems;

        private void Start()
        {
            // Includes inactive children; the array is fixed at Start, so systems added later are
            // not affected.
            m_particleSystems = GetComponentsInChildren<ParticleSystem>(true);
            m_combatActorBhv = GetComponentInParent<CombatActorBhv>();

            // An actor that is not in line counts as zoomed in.
            Trigger(!m_combatActorBhv.IsInLine);

            AddListeners();
        }

        private void OnDestroy()
        {
            RemoveListeners();
        }

        private void Trigger(bool zoomIn)
        {
            if (m_Invert)
            {
                zoomIn = !zoomIn;
            }

            if (zoomIn)
            {
                foreach (ParticleSystem ps in m_particleSystems)
                {
                    // In both branches, only systems that are active in the hierarchy and set to
                    // play on awake are touched; all others keep their state.
                    if (ps.gameObject.activeInHierarchy)
                    {
                        if (ps.main.playOnAwake)
                        {
                            // The true argument also plays child systems.
                            ps.Play(true);
                        }
                    }               
                }
            }
            else
            {
                foreach (ParticleSystem ps in m_particleSystems)
                {
                    if (ps.gameObject.activeInHierarchy)
                    {
                        if (ps.main.playOnAwake)
                        {
                            ps.Stop(true, m_stopEmittingBehavior);
                        }
                    }
                }
            }
        }

        #region Event Listeners

        private void AddListeners()
        {
            EventManager.AddListener<EventActorZoomIn>(Handle_EventActorZoomIn);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventActorZoomIn>(Handle_EventActorZoomIn);
        }

        private void Handle_EventActorZoomIn(EventActorZoomIn evt)
        {
            if (evt.zoomInType == m_zoomInType && evt.Actor == m_combatActorBhv)
            {
                // An actor with a current skill presentation counts as the performer, and one
                // without counts as a target.
                if (evt.Actor.CurrentSkillPresentation != null && !m_TriggerAsPerfomer)
                {
                    return;
                }

                if (evt.Actor.CurrentSkillPresentation == null && !m_TriggerAsTarget)
                {
                    return;
                }

                // IsAdd true means zooming in, and false means returning to line.
                Trigger(evt.IsAdd);
            }
        }

        #endregion
    }
}

/*
 * Enables a target Behaviour when an actor zooms in and disables it once no actor is left zoomed
 * in. It works from EventActorZoomIn broadcasts, which it listens to from Start until OnDestroy.
 * m_Invert swaps the two states. Loading a combat preview always enables the target.
 */
using Assets.Code.Actor.Events;
using Assets.Code.Combat.Presentation.CombatPreview;
using Assets.Code.Combat.Queries;
using Assets.Code.Events;
using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
    public class SetActiveOnZoom : MonoBehaviour, ICombatPreviewLoaded
    {
        [SerializeField] private Behaviour m_Target;
        [SerializeField, Tooltip("If true hide on Zoom In, show on InLine")] 
        private bool m_Invert = false;
        
        private void Start()
        {
            // In play mode the target starts disabled until the first zoom event or preview load.
            if (Application.IsPlaying(this))
            {
                m_Target.enabled = false;
            }

            AddListeners();
        }
        
        private void OnDestroy() 
        {
            RemoveListeners();
        }
        
        private void Trigger(bool zoomIn) 
        {
            // Inverting the flag before the branch swaps the meaning for both directions at once.
            if (m_Invert) zoomIn = !zoomIn;
            
            if (zoomIn)
            {
                m_Target.enabled = true;
            }
            else
            {
                m_Target.enabled = false;
            }
        }

        public void OnLoadCombatPreview(CombatPresentationBhv combatPresentation)
        {
            m_Target.enabled = true;
        }
        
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
            // A zoom-out is ignored while other actors are still zoomed in. For example, if two
            // actors zoom in and one leaves, the target stays enabled until the second leaves too.
            if (!evt.IsAdd && QueryAreAnyActorsInZoomIn.Trigger()) return;
            
            Trigger(evt.IsAdd);
        }
    }
}

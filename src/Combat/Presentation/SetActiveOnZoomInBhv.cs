/*
 * Activates or deactivates its own GameObject when the CombatActorBhv above it zooms in or out.
 * Events are filtered by zoom type, and by whether the actor is acting as performer or as target.
 * Start caches the parent actor, sets the initial state from IsInLine and subscribes; OnDestroy
 * unsubscribes. OnClassLoaded reactivates the object whenever the actor's class is loaded.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Events;
using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
    public class SetActiveOnZoomInBhv : MonoBehaviour, IActorArtChanged
    {
        [SerializeField]
        private CombatActorBhv.ZoomInType m_zoomInType = CombatActorBhv.ZoomInType.Skill;
        [SerializeField] private bool m_TriggerAsPerfomer = true;
        [SerializeField] private bool m_TriggerAsTarget = true;
        [SerializeField, Tooltip("If true hide on Zoom In, show on InLine")]
        private bool m_Invert = false;
        
        private CombatActorBhv m_combatActorBhv;
        
        private void Start()
        {
            // A CombatActorBhv is required somewhere in the parents, or the IsInLine read below
            // throws.
            m_combatActorBhv = GetComponentInParent<CombatActorBhv>();
            // An actor that is not in line counts as zoomed in, so the object starts in the
            // matching state.
            Trigger(!m_combatActorBhv.IsInLine);
            
            AddListeners();
        }
        
        private void OnDestroy() 
        {
            RemoveListeners();
        }
        public void OnClassLoaded(ActorBhv actorBhv, ResourceActor resourceActor)
        {
            gameObject.SetActive(true);
        }
        private void Trigger(bool zoomIn) 
        {
            if (m_Invert) zoomIn = !zoomIn;
            
            if (zoomIn)
            {
                gameObject.SetActive(true);
            }
            else
            {
                gameObject.SetActive(false);
            }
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
            // Only events of the configured zoom type for this object's own actor are handled.
            if (evt.zoomInType != m_zoomInType) return;
            if (evt.Actor != m_combatActorBhv) return;
            
            // A non-null CurrentSkillPresentation is treated as the actor performing a skill, and
            // a null one as the actor being targeted. Each case can be switched off separately.
            if (evt.Actor.CurrentSkillPresentation != null && !m_TriggerAsPerfomer)
            {
                return;
            }
            
            if (evt.Actor.CurrentSkillPresentation == null && !m_TriggerAsTarget)
            {
                return;
            }
            
            Trigger(evt.IsAdd);
        }
    }
}

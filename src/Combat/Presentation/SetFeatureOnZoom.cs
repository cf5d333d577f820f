/*
 * Switches the camera's URP renderer between a zoom-in and a zoom-out index as actors zoom in and
 * out. Zoom events drive Trigger from Start until OnDestroy, and a zoom-out is ignored while any
 * actor is still zoomed in. Loading a combat preview forces the zoom-in renderer. Reset, run when
 * the component is added or reset in the editor, fetches the camera data and applies the zoom-out
 * renderer.
 */
using Assets.Code.Actor.Events;
using Assets.Code.Combat.Presentation.CombatPreview;
using Assets.Code.Combat.Queries;
using Assets.Code.Events;
using Assets.Code.Rendering;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace Assets.Code.Combat.Presentation
{
    [RequireComponent(typeof(UniversalAdditionalCameraData))]
    public class SetFeatureOnZoom : MonoBehaviour, ICombatPreviewLoaded
    {
        [SerializeField]
        private UniversalAdditionalCameraData m_CameraData;
        /// <summary>
        /// Both values are indices into the renderer list of the active URP asset.
        /// </summary>
        [SerializeField, RendererIndex] private int m_ZoomInFeature;
        [SerializeField, RendererIndex] private int m_ZoomOutFeature;
        
        private void Reset()
        {
            m_CameraData = GetComponent<UniversalAdditionalCameraData>();
            // The zoom-out renderer is treated as the resting state.
            m_CameraData.SetRenderer(m_ZoomOutFeature);
        }
        
        private void Start()
        {
            AddListeners();
        }
        
        private void OnDestroy() 
        {
            RemoveListeners();
        }
        
        private void Trigger(bool zoomIn) 
        {
            if (zoomIn)
            {
                m_CameraData.SetRenderer(m_ZoomInFeature);
            }
            else
            {
                m_CameraData.SetRenderer(m_ZoomOutFeature);
            }
        }

        public void OnLoadCombatPreview(CombatPresentationBhv combatPresentation)
        {
            m_CameraData.SetRenderer(m_ZoomInFeature);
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
            // Example: with two actors zoomed in, the first zoom-out keeps the zoom-in renderer,
            // and only the last one switches back.
            if (!evt.IsAdd && QueryAreAnyActorsInZoomIn.Trigger()) return;
            
            Trigger(evt.IsAdd);
        }
    }
}

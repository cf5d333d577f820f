/*
 * While any actor is zoomed in, applies the configured effect changes to this camera's volumes
 * only during this camera's render and reverts them right after. A zoom-in add event hooks the
 * render pipeline's per-camera begin and end callbacks and has the manager collect the components.
 * A removal unhooks them once the zoom query reports no actor still zoomed. The subscription flag
 * keeps the hooks from being added twice.
 */
using System.Collections.Generic;
using Assets.Code.Actor.Events;
using Assets.Code.Combat.Queries;
using Assets.Code.Events;
using UnityEngine;
using UnityEngine.Rendering;

namespace Assets.Code.Game
{
    [RequireComponent(typeof(UnityEngine.Camera))]
    public class SetPostProcessingActiveOnZoom : MonoBehaviour
    {
        [SerializeField] private UnityEngine.Camera          m_Camera;
        [SerializeField] private List<PostProcessingChange>  m_Changes;
        private                  bool                        m_SubscribedToRenderPipeline;

        private void Awake()
        {
            // Overrides any camera set in the inspector with the one on this object.
            m_Camera = GetComponent<UnityEngine.Camera>();
        }

        private void Start()
        {
            AddListeners();
        }

        private void OnDestroy()
        {
            UnsubscribeFromRenderPipeline();
            RemoveListeners();
        }

        private void OnApplicationQuit()
        {
            // The render pipeline events are static, so the handlers are removed on quit as well
            // as on destroy.
            UnsubscribeFromRenderPipeline();
        }

        private void AddListeners()
        {
            EventManager.AddListener<EventActorZoomIn>(EventActorZoomIn);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventActorZoomIn>(EventActorZoomIn);
        }

        private void EventActorZoomIn(EventActorZoomIn evt)
        {
            // Events are ignored while this component is disabled.
            if (!isActiveAndEnabled)
            {
                return;
            }

            if (evt.IsAdd)
            {
                SubscribeToRenderPipeline();
                return;
            }

            bool bStillZooming = QueryAreAnyActorsInZoomIn.Trigger();
            if (bStillZooming)
            {
                return;
            }
            
            UnsubscribeFromRenderPipeline();
        }

        private void BeginCamera(ScriptableRenderContext ctx, UnityEngine.Camera renderingCamera)
        {
            // These callbacks fire for every camera, so renders of other cameras are skipped.
            if (m_Camera != renderingCamera)
            {
                return;
            }
            PostProcessingManager.Instance.SetEffects(m_Camera, m_Changes);
        }

        private void EndCamera(ScriptableRenderContext ctx, UnityEngine.Camera renderingCamera)
        {
            if (m_Camera != renderingCamera)
            {
                return;
            }
            PostProcessingManager.Instance.RevertEffects(m_Camera, m_Changes);
        }

        private void SubscribeToRenderPipeline()
        {
            if (m_SubscribedToRenderPipeline)
            {
                return;
            }

            RenderPipelineManager.beginCameraRendering += BeginCamera;
            RenderPipelineManager.endCameraRendering   += EndCamera;
            m_SubscribedToRenderPipeline = true;
            
            // Runs on each new subscription and relies on the manager having cached volumes when
            // the mode was entered.
            PostProcessingManager.Instance.Initialize(m_Camera, m_Changes);
        }

        private void UnsubscribeFromRenderPipeline()
        {
            if (!m_SubscribedToRenderPipeline)
            {
                return;
            }

            RenderPipelineManager.beginCameraRendering -= BeginCamera;
            RenderPipelineManager.endCameraRendering   -= EndCamera;
            m_SubscribedToRenderPipeline = false;
        }
    }
}

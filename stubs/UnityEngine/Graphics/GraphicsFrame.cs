// Stand-in for UnityEngine: the per-frame work of the graphics stand-ins (animator and video clocks, particle systems playing on awake, render pipeline events), called by the player loop.
namespace UnityEngine.StandIn
{
    internal static class GraphicsFrame
    {
        // After LateUpdate, once per frame.
        internal static void EndOfFrame()
        {
            Animator.TickAll(Time.deltaTime);
            ParticleSystem.TickAll();
            Video.VideoPlayer.TickAll(Time.deltaTime);
            Rendering.RenderPipelineManager.RenderFrame();
        }
    }
}

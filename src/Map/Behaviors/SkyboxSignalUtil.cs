/*
 * Delivers a skybox signal by tag: SignalSkyboxChange is called on every ISignalSkyboxChange
 * component on or under each tagged GameObject. The tag "ValleyHeroSelectOutro" also raises the
 * hero-select completion event once all components have run.
 */
using Assets.Code.Game.Events;
using UnityEngine;
using UnityEngine.Timeline;

namespace Assets.Code.Map.Behaviors
{
    public static class SkyboxSignalUtil
    {
        public static void SendSkyboxSignal(string tag)
        {
            foreach (var taggedGameObject in GameObject.FindGameObjectsWithTag(tag))
            {
                // GetComponentsInChildren includes the tagged object's own components and, by
                // default, skips inactive children.
                foreach (var signaledComponent in taggedGameObject.GetComponentsInChildren<ISignalSkyboxChange>())
                {
                    signaledComponent.SignalSkyboxChange();
                }
            }

            if (tag == "ValleyHeroSelectOutro")
            {
                EventNodeCompletedHeroSelect.Trigger();
            }
        }
    }
}

/*
 * Hides the player vehicle while something is inside the trigger. It disables every Renderer under
 * the vehicle's top parent on enter and re-enables them on exit.
 */
using Assets.Code.Map;
using Assets.Code.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Game
{
    public class TriggerMakeStagecoachInvisible : TriggerPresentationBhv
    {
        public override void Execute(Collider other)
        {
            base.Execute(other);

            List<Renderer> stagecoachColliders = new List<Renderer>(GameObjectUtils.GetTopParent(MapMgrBhv.Instance.GetVehicleControl().gameObject).GetComponentsInChildren<Renderer>());

            for (int i = 0; i < stagecoachColliders.Count; i++)
            {
                stagecoachColliders[i].enabled = false;
            }
        }

        public override void EndExecution(Collider other)
        {
            base.EndExecution(other);

            // Collected fresh rather than cached. GetComponentsInChildren skips inactive objects,
            // and every renderer it finds is enabled whatever its state was before entry.
            List<Renderer> stagecoachColliders = new List<Renderer>(GameObjectUtils.GetTopParent(MapMgrBhv.Instance.GetVehicleControl().gameObject).GetComponentsInChildren<Renderer>());

            for (int i = 0; i < stagecoachColliders.Count; i++)
            {
                stagecoachColliders[i].enabled = true;
            }
        }
    }
}

/*
 * Captures the local pose of the stage coach's horses and coach skin from one vehicle behaviour
 * and later puts it back on a vehicle. Horse position and rotation are written back directly,
 * while the coach pose is only queued on the skin spawner for its next spawn. The spawner is found
 * by searching the children of the vehicle's top parent object.
 */
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Game.StageCoach
{
    public class StageCoachData
    {
        Vector3 m_horsesPos;
        Quaternion m_horsesRot;

        Vector3 m_coachPos;
        Quaternion m_coachRot;
            

        public StageCoachData(StageCoachVehicleControlBhv vehicleBhv)
        {
            Transform horsesTransform = vehicleBhv.GetHorsesGObj().transform;
            m_horsesPos = horsesTransform.localPosition;
            m_horsesRot = horsesTransform.localRotation;

            StageCoachSkinSpawnerBhv coachBhv = GameObjectUtils.GetTopParent(vehicleBhv.gameObject).GetComponentInChildren<StageCoachSkinSpawnerBhv>();
            // When no spawner is found, an error is logged and the coach pose fields keep their
            // default values, so a later ApplyTo would queue those defaults.
            if(coachBhv == null)
            {
                Debug.LogError("Could not properly save SC as it was missing StageCoachSkinSpawnerBhv bhv");
                return;
            }
            m_coachPos = coachBhv.GetSkinLocalPosition();
            m_coachRot = coachBhv.GetSkinLocalRotation();
        }

        private StageCoachData()
        {

        }

        public void ApplyTo(StageCoachVehicleControlBhv vehicleBhv)
        {
            Transform horsesTransform = vehicleBhv.GetHorsesGObj().transform;
            horsesTransform.localRotation = m_horsesRot;
            horsesTransform.localPosition = m_horsesPos;

            StageCoachSkinSpawnerBhv coachBhv = GameObjectUtils.GetTopParent(vehicleBhv.gameObject).GetComponentInChildren<StageCoachSkinSpawnerBhv>();
            if (coachBhv == null)
            {
                Debug.LogError("Could not properly save SC as it was missing StageCoachSkinSpawnerBhv bhv");
                return;
            }

            coachBhv.SetNextSpawnPos(m_coachPos);
            coachBhv.SetNextSpawnRot(m_coachRot);
        }

        public Vector3 GetHorsesPos()
        {
            return m_horsesPos;
        }
    }
}

/*
 * Applies a material property override to the player vehicle while a collider is inside the
 * trigger. Execute registers each top-level MaterialPropertyBhv under the vehicle's root with the
 * settings, at the configured priority and with this component as owner. EndExecution removes
 * those same registrations. Both go through RunChangeOnStageCoachMaterialProperties, which finds
 * the components and filters out nested ones.
 */
using Assets.Code.Map;
using Assets.Code.Rendering;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Game
{
    public class TriggerMaterialPropertyOverrideBhv : TriggerPresentationBhv
    {
        [SerializeField] private bool m_ApplyToStageCoach = true;

        [SerializeField] private uint m_OverridePriority = 10;

        [SerializeField] private MaterialPropertySettings m_MaterialPropertySettings;

        protected override void Awake()
        {
            base.Awake();
        }

        public override void Execute(Collider other)
        {
            base.Execute(other);

            // Missing settings make both enter and exit do nothing.
            if (m_MaterialPropertySettings == null)
            {
                return;
            }

            if (m_ApplyToStageCoach)
            {
                RunChangeOnStageCoachMaterialProperties((MaterialPropertyBhv mpb) =>
                {
                    m_MaterialPropertySettings.AddTarget(mpb, m_OverridePriority, this);
                });
            }
        }

        public override void EndExecution(Collider other)
        {
            base.EndExecution(other);

            if (m_MaterialPropertySettings == null)
            {
                return;
            }

            if (m_ApplyToStageCoach)
            {
                RunChangeOnStageCoachMaterialProperties((MaterialPropertyBhv mpb) =>
                {
                    m_MaterialPropertySettings.RemoveTarget(mpb, this);
                });
            }
        }

        private delegate void UpdateMaterialPropertyBhv(MaterialPropertyBhv mpb);
        private void RunChangeOnStageCoachMaterialProperties(UpdateMaterialPropertyBhv callback)
        {
            IVehicleControl stageVehicleControl = MapMgrBhv.Instance.GetVehicleControl();

            // Without a vehicle, nothing is changed.
            if (stageVehicleControl != null)
            {
                // Searches from the vehicle's root and includes inactive objects, so disabled
                // parts are covered too.
                MaterialPropertyBhv[] materialPropertyBhvList = (stageVehicleControl.gameObject.transform.root.GetComponentsInChildren<MaterialPropertyBhv>(true));

                for (int i = 0; i < materialPropertyBhvList.Length; ++i)
                {
                    // A component whose transform sits under another listed component's transform
                    // is skipped. For example, with A on the body and B on a child wheel, only A
                    // gets the callback. IsChildOf is true for a transform and itself, hence the i
                    // != k test, so two components on the same transform exclude each other.
                    bool hasParentInList = false;

                    for (int k = 0; k < materialPropertyBhvList.Length; ++k)
                    {
                        if (i != k && materialPropertyBhvList[i].transform.IsChildOf(materialPropertyBhvList[k].transform))
                        {
                            hasParentInList = true;
                            break;
                        }
                    }

                    if (!hasParentInList)
                    {
                        callback(materialPropertyBhvList[i]);
                    }
                }
            }
        }
    }
}

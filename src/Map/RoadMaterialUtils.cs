/*
 * Reports whether driving, per the audio conditions, is under way on a road whose active material
 * is inkfire. Outside driving the manager is not consulted.
 */
using Assets.Code.Audio;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Map {
    public static class RoadMaterialUtils {
        public static bool InInkfireTile {
            get {
                if (!AudioConditionUtils.InDriving) {
                    return false;
                }

                return (SingletonMonoBehaviour<RoadMaterialMgr>.Instance.GetActiveRoadMaterial() == RoadMaterialType.INKFIRE);
            }
        }
    }
}

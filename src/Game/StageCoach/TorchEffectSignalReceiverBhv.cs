/*
 * Finds the vehicle through MapMgrBhv, climbs to its top parent, and calls UpdateTorchVfx(false)
 * on the first SpawnTorchVfxBhv found below it. It does nothing when no such component exists.
 */
using Assets.Code.Map;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Game.StageCoach
{
	public class TorchEffectSignalReceiverBhv : MonoBehaviour
	{
		public void PlayEquipedTorchVfx()
		{
			GameObject vehicleGameObject = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl().gameObject;
			SpawnTorchVfxBhv spawnVfx = GameObjectUtils.GetTopParent(vehicleGameObject).GetComponentInChildren<SpawnTorchVfxBhv>();
			if(spawnVfx)
			{
				spawnVfx.UpdateTorchVfx(false);
			}
		}
	}
}

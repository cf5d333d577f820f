/*
 * Points a Cinemachine virtual camera at the player's vehicle and snaps the camera to a fixed
 * offset from it. Setup runs once, from Start when the scene manager is initialized and not
 * loading, or from OnScenesLoadedStart, whichever comes first. Setup subscribes to
 * EventSpawnedVehicle and, if MapMgrBhv already has a spawned carriage, targets it right away.
 * Each later spawn event retargets LookAt and Follow and repositions the camera.
 */
using Assets.Code.Events;
using Assets.Code.Loading;
using Assets.Code.Map;
using Assets.Code.Map.Events;
using Assets.Code.Utils;
using Cinemachine;
using UnityEngine;

namespace Assets.Code.Game
{
	[RequireComponent(typeof(CinemachineVirtualCamera))]
	public class CinemachineCarriageBhv : MonoBehaviour, IScenesLoadedStart
	{
		/// <summary>
		/// The camera sits m_ResetDistance behind the vehicle on z and at the absolute height
		/// m_ResetHeight, not at a height above the vehicle.
		/// </summary>
		[SerializeField] private float m_ResetDistance = 10.0f;
		[SerializeField] private float m_ResetHeight = 5.0f;

		private CinemachineVirtualCamera m_ConnectedCamera;
		/// <summary>
		/// Guards Initialize so both entry points can call it without subscribing twice.
		/// </summary>
		private bool                     m_IsInitialized;

		public CinemachineVirtualCamera ConnectedCamera
		{
			get
			{
				if (m_ConnectedCamera == null)
				{
					m_ConnectedCamera = GetComponent<CinemachineVirtualCamera>();
				}
				return m_ConnectedCamera;
			}
		}

		private void AddListeners()
		{
			EventManager.AddListener<EventSpawnedVehicle>(HandleSpawnedVehicle);
		}

		private void RemoveListeners()
		{
			EventManager.RemoveListener<EventSpawnedVehicle>(HandleSpawnedVehicle);
		}

		private void HandleSpawnedVehicle(EventSpawnedVehicle evt)
		{
			SetVehicleTarget(evt.SpawnedVehicle, evt.SpawnPosition);
		}

		public void OnScenesLoadedStart()
		{
			Initialize();
		}

		private void Initialize()
		{
			if (m_IsInitialized == true)
			{
				return;
			}
			AddListeners();
			
			if (SingletonMonoBehaviour<MapMgrBhv>.HasInstance() == true)
			{
				if (SingletonMonoBehaviour<MapMgrBhv>.Instance.HasSpawnedCarriage())
				{
					IVehicleControl vehicleControl = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl();
					SetVehicleTarget(vehicleControl, vehicleControl.gameObject.transform.position);
				}
			}
			m_IsInitialized = true;
		}

		[ContextMenu("Reset Camera")]
		private void OnRestartClick()
		{
			ResetCamera(SingletonMonoBehaviour<MapMgrBhv>.Instance.GetCarriagePos());
		}

		/// <summary>
		/// With the default fields, a vehicle at (3, 1, 20) puts the camera at (3, 5, 10) with
		/// identity rotation. The camera is disabled around ForceCameraPosition and then
		/// re-enabled.
		/// </summary>
		private void ResetCamera(Vector3 vehiclePosition)
		{
			ConnectedCamera.enabled = false;
			var position = vehiclePosition;
			position.y = m_ResetHeight;
			position.z -= m_ResetDistance;
			ConnectedCamera.ForceCameraPosition(position, Quaternion.identity);
			ConnectedCamera.enabled = true;
		}

		private void SetVehicleTarget(IVehicleControl vehicleControl, Vector3 spawnPosition)
		{
			ConnectedCamera.LookAt = vehicleControl.CameraLookAtTarget;
			ConnectedCamera.Follow = vehicleControl.CameraFollowTarget;
			ResetCamera(spawnPosition);
		}

		public void Start()
		{
			if (SingletonMonoBehaviour<TalbeVikSceneManagerBhv>.IsInitialized == true &&
				TalbeVikSceneManagerBhv.isLoading == false)
			{
				Initialize();
			}
		}

		private void OnDestroy()
		{
			RemoveListeners();
		}
	}
}

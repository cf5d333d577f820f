/*
 * Handles clicks on an overlay over the stagecoach and drives mouse steering. The mode comes from
 * the mouse-driving profile option, which CheckToEnableMouseDriving reads; until it is called, the
 * non-mouse mode applies. In mouse mode any click toggles always-move-forward, and Update turns
 * the coach based on the cursor's horizontal distance from the coach. In the other mode a double
 * click toggles, and the overlay smoothly follows the coach on screen. The vehicle and its
 * transform are looked up lazily and cached.
 */
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Map;
using Assets.Code.Options;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Options;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Assets.Code.UI
{
	public class StagecoachClickOverlayBhv : UiElementBhv, IPointerClickHandler
	{
		// Mouse Driving
		[SerializeField] private Canvas m_rootCanvas = null;
		/// <summary>
		/// Dead zone in canvas units on each side of the coach; inside it no mouse turning is
		/// applied.
		/// </summary>
		[SerializeField] private float m_mouseSteeringCenterPadding = 400.0f;
		[Range(0.0f, 1.0f)]
		[SerializeField] private float m_mouseSteeringTurnMult = 1.0f;
		[Header("Mouse Driving")]
		[SerializeField] private GameObject m_mouseDrivingClickObj = null;
		[SerializeField] private GameObject m_nonMouseDrivingClickObj = null;

		/// <summary>
		/// Keeps the last tap time for each pointer button to detect double clicks.
		/// </summary>
		private MultiTapInstance m_multiTapInst = null;
		private new Camera m_viewportCamera = null;
		private RectTransform m_transform = null;
		private Vector3 m_followVelocity = Vector3.one;

		private IVehicleControl m_coachVehicle = null;
		private Transform m_coachTransform = null;

		private bool m_mouseInputEnabled = false;

		protected override void Awake()
		{
			base.Awake();

			m_multiTapInst = new MultiTapInstance();
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			// In mouse driving mode a single click of any button toggles forward movement.
			if (m_mouseInputEnabled)
			{
				var vehicleControl = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl();
				if (vehicleControl != null)
				{
					vehicleControl.SetInputAlwaysMoveForward(!vehicleControl.GetAlwaysMoveForward());
				}
			}
			else
			{
				//--- Handle Double Click ---
				if (m_multiTapInst.IsInMultiTapState(eventData.button))
				{
					// The tap time is reset so that a third quick click starts a new pair instead
					// of toggling again.
					m_multiTapInst.ResetLastTapTime(eventData.button);

					var vehicleControl = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl();
					if (vehicleControl != null)
					{
						vehicleControl.SetInputAlwaysMoveForward(!vehicleControl.GetAlwaysMoveForward());
					}
				}
				else
				{
					// A first click only records its time, and a second click in the multi-tap
					// window toggles.
					m_multiTapInst.RefreshLastTapTime(eventData.button);
				}
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			m_transform = GetComponent<RectTransform>();
		}

		public void DisableMouseDrivingObjects()
		{
			m_mouseDrivingClickObj.SetActive(false);
			m_nonMouseDrivingClickObj.SetActive(false);
		}

		public void CheckToEnableMouseDriving()
		{
			var optionsGame = OptionsGame.Instance;
			var profileOptions = optionsGame.ProfileOptions;

			// The option is only read here, so a change takes effect on the next call.
			m_mouseInputEnabled = profileOptions.GetBoolValue(OptionsValue.MOUSE_DRIVING_ENABLED);

			m_mouseDrivingClickObj.SetActive(m_mouseInputEnabled);
			m_nonMouseDrivingClickObj.SetActive(!m_mouseInputEnabled);
		}

		protected override void Update()
		{
			if (m_transform != null && SingletonMonoBehaviour<MapMgrBhv>.HasInstance(false))
			{
				// If the vehicle exists but has no rigidbody, the vehicle is cached while the
				// transform stays null, and the lookup repeats next frame.
				if (m_coachTransform == null)
				{
					var vehicleControl = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl();
					if (vehicleControl != null)
					{
						m_coachVehicle = vehicleControl;
						var rb = vehicleControl.VehicleRigidbody;
						if (rb != null)
						{
							m_coachTransform = rb.transform;
						}
					}
				}
				if (m_coachTransform != null)
				{
					var scale = m_rootCanvas.scaleFactor;

					if (m_viewportCamera == null)
					{
						m_viewportCamera = Camera.main;

						m_transform.anchoredPosition = new Vector3(
							(m_viewportCamera.WorldToScreenPoint(m_coachTransform.position).x / scale)
						,	(m_viewportCamera.WorldToScreenPoint(m_coachTransform.position).y / scale)
						,	0.0f
						);
					}

					var screenPos = m_viewportCamera.WorldToScreenPoint(m_coachTransform.position);

					if (m_mouseInputEnabled)
					{
						// In mouse mode the overlay is pinned at the anchored origin instead of
						// following the coach.
						m_transform.anchoredPosition = Vector3.zero;

						var mousePosition = Mouse.current.position.ReadValue().x / scale;
						var coachPosition = screenPos.x / scale;

						var mouseSensitivity = OptionsGame.Instance.ProfileOptions.GetFloatValue(OptionsValue.MOUSE_STEERING_SENSITIVITY);

						// Both positions are in canvas units. With scale 1, padding 400, cursor x
						// 1500 and coach x 1000, the gap of 500 exceeds the padding, so the
						// multiplier is negative; a cursor to the left gives a positive one.
						if (mousePosition - coachPosition > m_mouseSteeringCenterPadding)
						{
							m_coachVehicle.SetMouseDrivingTurnMult(-(m_mouseSteeringTurnMult * mouseSensitivity));
						}
						else if (coachPosition - mousePosition > m_mouseSteeringCenterPadding)
						{
							m_coachVehicle.SetMouseDrivingTurnMult((m_mouseSteeringTurnMult * mouseSensitivity));
						}
						else
						{
							m_coachVehicle.SetMouseDrivingTurnMult(0.0f);
						}
					}
					else
					{
						// Zeroing every frame clears any turn left over from mouse mode.
						m_coachVehicle.SetMouseDrivingTurnMult(0.0f);

						// Smoothdamp has strange behavior if you pass in an object behind the camera
						if (screenPos.z > 0.0f)
						{
							// Using the frame time as the smooth time makes the overlay close
							// nearly all of the gap each frame.
							var smoothedPosition = Vector3.SmoothDamp(
								m_transform.anchoredPosition
							,	new Vector3((screenPos.x / scale)
							,   (screenPos.y / scale)
							,	0.0f
							)
							,	ref m_followVelocity
							,	Time.deltaTime
							);
							m_transform.anchoredPosition = smoothedPosition;
						}
					}
				}
			}
		}
	}
}

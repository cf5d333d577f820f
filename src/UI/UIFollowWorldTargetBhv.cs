using Assets.Code.CommonLogic.Presentation;
using System;
using UnityEngine;



namespace Assets.Code.UI
{
	// This behaviour component is used to have a UI element follow (move around, and hide if necessary) a world target
	// Example use: heal bars, stat bars that should always be directly below a character
	[ExecuteAlways]
	public class UIFollowWorldTargetBhv : MonoBehaviour, IFollowTarget
	{
		/// <summary>
		/// Setting the target refreshes the cached parent and camera and snaps to the target at
		/// once, so a reassigned label does not wait for the next LateUpdate.
		/// </summary>
		public Transform Target { get { return m_Target; } set { m_Target = value; m_TargetRectTransform = m_Target as RectTransform; UpdateFromHierarchy(); UpdatePosition(); } }
		[SerializeField] Transform m_Target = null;
		[SerializeField] Vector3 m_WorldOffset;
		[SerializeField] Vector2 m_ScreenOffset = new Vector2(0f, 0f);
		[SerializeField] Camera m_WorldSpaceCamera = null;
		[SerializeField] bool m_ClampToRegion = false;
		[SerializeField] Bounds m_HardClampRegion;
		[SerializeField][Tooltip("Should World Offset X be flipped if the target is mirrored?")] bool m_MirrorWorldOffsetX;
		[Tooltip("Should the Y position be updated?")] public bool m_UpdateYPosition = true;

		int m_ActiveFrames = 0;
		RectTransform m_ParentRect = null;
		RectTransform m_TargetRectTransform = null;
		Camera m_ScreenSpaceCamera = null;

		public Vector3 AdditionalWorldOffset { get; set; }
		public Vector2 AdditionalScreenOffset { get; set; }

		void Start()
		{
			if (m_Target != null)
			{
				m_TargetRectTransform = m_Target as RectTransform;
			}
			else
			{
				m_TargetRectTransform = transform as RectTransform;
			}
		}

		void UpdateFromHierarchy()
		{
			if (transform.parent == null)
			{
				return;
			}
			else if (!(transform.parent is RectTransform))
			{
				return;
			}
			m_ParentRect = transform.parent as RectTransform;

			Canvas canvas = GetComponentInParent<Canvas>();
			// For a Screen Space Overlay root canvas the camera is left null, so the
			// screen-to-local conversion treats the canvas as overlay space.
			if (canvas == null || canvas.rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay)
			{
				m_ScreenSpaceCamera = null;
			}
			else
			{
				m_ScreenSpaceCamera = canvas.rootCanvas.worldCamera;
			}
		}
		void OnEnable()
		{
			m_ActiveFrames = 0;
			UpdateFromHierarchy();
		}
		void OnDrawGizmosSelected()
		{
			Gizmos.color = Color.green;
			Gizmos.matrix = transform.localToWorldMatrix;
			Gizmos.DrawWireCube(m_HardClampRegion.center, m_HardClampRegion.size);
		}
		void OnTransformParentChanged()
		{
			UpdateFromHierarchy();
		}
		void LateUpdate()
		{
			// Immediately updating the position to put at the desired clamp position is rather jarring
			// Only update that way if this object is being shown after having not been shown recently
			if (m_ActiveFrames > 3 && m_ClampToRegion && m_Target != null)
			{
				Vector2 screenPoint = GetScreenPoint(out bool isMirrored);

				if (RectTransformUtility.ScreenPointToLocalPointInRectangle(m_ParentRect, screenPoint, m_ScreenSpaceCamera, out Vector2 localPoint))
				{
					// Make a copy so we don't modify the clamp region
					Vector3 adjusterPosition = transform.localPosition + m_HardClampRegion.center;
					// The additional screen offset is taken off the region's centre so the region
					// stays fixed relative to the target rather than to the offset label.
					adjusterPosition.x -= AdditionalScreenOffset.x;
					if (m_UpdateYPosition)
					{
						adjusterPosition.y -= AdditionalScreenOffset.y;
					}

					Bounds modifiedClampRegion = new Bounds(adjusterPosition, m_HardClampRegion.size);
					if (!modifiedClampRegion.Contains(localPoint))
					{
						Vector2 clampedPosition = modifiedClampRegion.ClosestPoint(localPoint);
						Vector3 adjustedPosition = transform.localPosition;
						// Shifts the label by the distance the target lies outside the region,
						// e.g. target at x=120 with region edge at x=100 moves the label +20.
						adjustedPosition.x -= (clampedPosition.x - localPoint.x);
						if (m_UpdateYPosition)
						{
							adjustedPosition.y -= (clampedPosition.y - localPoint.y);
						}
						transform.localPosition = adjustedPosition;
					}
				}
			}
			else
			{
				UpdatePosition();
			}
			// Counting after the update keeps the snap path active for frames 0 to 3 after
			// enabling.
			m_ActiveFrames++;
		}
		void UpdatePosition()
		{
			// Until a target is set and the parent is a RectTransform there is nothing to place
			// against, so the label stays put.
			if (m_Target == null || m_ParentRect == null)
			{
				return;
			}
			Vector2 screenPoint = GetScreenPoint(out bool isMirrored);

			if (RectTransformUtility.ScreenPointToLocalPointInRectangle(m_ParentRect, screenPoint, m_ScreenSpaceCamera, out Vector2 localPoint))
			{
				// Flip the X screen offset if necessary
				Vector2 screenOffset = AdditionalScreenOffset;
				if (isMirrored)
				{
					// Only the X axis of the additional offset is negated when mirrored, as with
					// the serialized screen offset.
					screenOffset.x *= -1f;
				}
				localPoint += screenOffset;

				if(!m_UpdateYPosition)
                {
					localPoint.y = transform.localPosition.y;
                }
				transform.localPosition = localPoint;
			}
		}
		Vector2 GetScreenPoint(out bool isMirrored)
		{
			// Mirroring is detected from a negative world X scale and only counts when the option
			// is on; m_Target must be non-null here.
			isMirrored = m_MirrorWorldOffsetX && m_Target.lossyScale.x < 0f;

			Vector2 screenPoint;
			if (m_TargetRectTransform)
			{
				// UI targets use their own screen rectangle centre and skip the camera projection
				// and world offsets entirely.
				screenPoint = RectTransformToScreenSpace(m_TargetRectTransform).center;
			}
			else
			{
				// Get camera we should target with our position calculation, depending on available component settings
				Camera cam = m_WorldSpaceCamera;
				if (cam == null)
				{
					cam = Camera.main;
				}

				Vector3 worldOffset = m_WorldOffset + AdditionalWorldOffset;

				// Flip the world X offset when mirrored
				if (isMirrored)
				{
					worldOffset.x *= -1f;
				}

				screenPoint = RectTransformUtility.WorldToScreenPoint(cam, m_Target.position + worldOffset);
			}

			// Flip the X screen offset when mirrored
			Vector2 screenOffset = m_ScreenOffset;
			if (isMirrored)
			{
				screenOffset.x *= -1f;
			}

			screenPoint += screenOffset;

			return screenPoint;
		}
		/// <summary>
		/// Assumes a centred pivot: a 100x40 rect at scale 2 gives a 200x80 rect centred on the
		/// transform position.
		/// </summary>
		public static Rect RectTransformToScreenSpace(RectTransform transform)
		{
			Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
			return new Rect((Vector2)transform.position - (size * 0.5f), size);
		}

		/// <summary>
		/// Explicit implementation forwards the interface flag to the component's enabled state.
		/// </summary>
		bool IFollowTarget.enabled { get => enabled; set => enabled = value; }
	}
}

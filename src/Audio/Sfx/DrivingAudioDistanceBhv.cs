using UnityEngine;
using Assets.Code.Map;
using Assets.Code.Utils;

namespace Assets.Code.Audio.Sfx {
	/// <summary>
	/// Gets the audio distance settings for driving sounds.
	/// </summary>
	public class DrivingAudioDistanceBhv : SingletonMonoBehaviour<DrivingAudioDistanceBhv> {

		// Inspector-assigned.
		[Tooltip("Sounds closer to the camera than this can play.")]
		[SerializeField]
		private float m_playRadius;
		[Tooltip("Sounds farther from the camera than this are stopped.")]
		[SerializeField]
		private float m_stopRadius;

		// Private Variables.
		private float m_playRadiusSqr;
		private float m_stopRadiusSqr;
		private Vector3 m_cachedCameraPos;

		/// <summary>
		/// Initializes basic sound values.
		/// </summary>
		protected override void Initialize() {
			base.Initialize();
			// Squared radii let distance checks compare sqrMagnitude directly, with no square
			// root.
			m_playRadiusSqr = m_playRadius * m_playRadius;
			m_stopRadiusSqr = m_stopRadius * m_stopRadius;
			// Until a camera is found, distances are measured from the world origin.
			m_cachedCameraPos = Vector3.zero;
		}

		/// <summary>
		/// Returns if position is close enough to camera to play an audio event.
		/// </summary>
		/// <param name="pos">Position of object emitting sound.</param>
		public bool IsCloseEnoughToPlay(Vector3 pos) {
			// Example: a play radius of 10 gives 100; a point 6 right and 8 forward of the camera
			// has 100 and can play.
			return (pos - m_cachedCameraPos).sqrMagnitude <= m_playRadiusSqr;
		}

		/// <summary>
		/// Returns if position is far enough from camera for an audio event to stop.
		/// </summary>
		/// <param name="pos">Position of object emitting sound.</param>
		public bool IsFarEnoughToStop(Vector3 pos) {
			// Positions between the two radii neither start nor stop, provided the stop radius
			// exceeds the play radius.
			return (pos - m_cachedCameraPos).sqrMagnitude >= m_stopRadiusSqr;
		}

		/// <summary>
		/// Update is called once per frame.
		/// </summary>
		private void Update() {

			// Must wait for MapMgr to initialize so the camera object is not null.
			if (!MapMgrBhv.HasInstance()) {
				return;
			}

			GameObject cameraObj = MapMgrBhv.Instance.GetCameraObj();
			// The last known camera position is kept while no camera object is available.
			if (cameraObj == null) {
				return;
			}

			// Cache the value as this is called before any positional sounds.
			m_cachedCameraPos = cameraObj.transform.position;
		}
	}
}

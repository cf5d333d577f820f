/*
 * Forwards Unity's trigger enter and exit callbacks, each with the other collider, to two public
 * LightweightAction fields. Other code can then subscribe to this object's trigger contacts
 * without a MonoBehaviour of its own.
 */
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Game.Physics
{
	public class CollisionListenerBhv : MonoBehaviour
	{
		public LightweightAction<Collider> OnTriggerEnterEvent = new LightweightAction<Collider>();
		public LightweightAction<Collider> OnTriggerExitEvent = new LightweightAction<Collider>();

		private void OnTriggerEnter(Collider collider)
		{
			OnTriggerEnterEvent.Invoke(collider);
		}
		private void OnTriggerExit(Collider collider)
		{
			OnTriggerExitEvent.Invoke(collider);
		}
	}
}

/*
 * Pool hook that logs a message when its object is recycled. On each spawn it gives every child
 * renderer a random color.
 */
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Game;
using Assets.Code.Math;
using UnityEngine;

namespace Assets.Code.Debugging
{
    public class SetRandomColorOnSpawn : MonoBehaviour, IPoolableEvents<GameObject>
    {
        public void OnRecycle()
        {
            Debug.LogFormat("{0} despawned", name);
        }

        public void OnSpawned(IRecycler<GameObject> pool)
        {
            foreach(var renderer in GetComponentsInChildren<Renderer>())
                renderer.material.SetColor("_BaseColor", RandomContainer.ColorHSV(RandomIdentifier.SPAWN_COLOR));
        }
    }
}

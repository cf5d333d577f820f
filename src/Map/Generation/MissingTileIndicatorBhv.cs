/*
 * In the scene view, draws a solid red cube half a tile wide at this object's position.
 */
using Assets.Code.Game;
using UnityEngine;

namespace Assets.Code.Map.Generation {
    public class MissingTileIndicatorBhv : MonoBehaviour {
        private void OnDrawGizmos() {
            Gizmos.color = Color.red;
            Gizmos.DrawCube(transform.position, GameConstants.TILE_SIZE * Vector3.one * 0.5f);
        }
    }
}

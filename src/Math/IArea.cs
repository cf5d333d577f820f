/*
 * 2D containment test: whether a Vector2 position lies inside the area.
 */
using UnityEngine;

namespace Assets.Code.Math
{
    public interface IArea
    {
        bool Contains(Vector2 pos);
    }
}

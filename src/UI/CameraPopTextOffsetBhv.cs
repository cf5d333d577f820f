/*
 * Holds an inspector-set world offset, screen offset and scale and exposes them read-only.
 */
using UnityEngine;

namespace Assets.Code.UI
{

[AddComponentMenu("Bluefin Games/UI/Camera Pop Text Offset")]
public class CameraPopTextOffsetBhv : MonoBehaviour
{

[SerializeField]
private Vector3 m_WorldOffset;
[SerializeField]
private Vector2 m_ScreenOffset;
[SerializeField]
private Vector3 m_Scale = Vector3.one;


public Vector3 WorldOffset
{
    get
    {
        return m_WorldOffset;
    }
}

/// <summary>
/// The Vector2 field converts implicitly to a Vector3 with z set to 0.
/// </summary>
public Vector3 ScreenOffset
{
    get
    {
        return m_ScreenOffset;
    }
}

public Vector3 Scale
{
    get
    {
        return m_Scale;
    }
}
}

}

/*
 * Keeps this object's x and y scale positive and mirrors its z scale whenever the parent's world x
 * scale is negative. It runs in edit mode as well as play mode. It re-evaluates only on enable and
 * when the parent changes. On disable it restores an all-positive scale.
 */
using UnityEngine;

[ExecuteAlways]
public class FlipByWorldScaleBhv : MonoBehaviour
{
  //================================================================
  //================================================================
  void OnEnable()
  {
    UpdateFlip();
  }

  //================================================================
  //================================================================
  void OnDisable()
  {
    // Rewrites the scale only when z is negative, and then also forces x and y positive.
    if (transform.localScale.z < 0.0f)
    {
      transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x),
                                         Mathf.Abs(transform.localScale.y),
                                         Mathf.Abs(transform.localScale.z));
    }
  }

  //================================================================
  //================================================================
  void OnTransformParentChanged()
  {
    UpdateFlip();
  }

  //================================================================
  //================================================================
  void UpdateFlip()
  {
    Transform parent = transform.parent;

    // With no parent, the null-conditional comparison is false, so zFlip is 1. With a parent whose
    // lossyScale.x is -2, a local scale of (1, -1, 3) becomes (1, 1, -3).
    float zFlip = (parent?.lossyScale.x < 0.0f) ? -1.0f : 1.0f;

    transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x),
                                       Mathf.Abs(transform.localScale.y),
                                       Mathf.Abs(transform.localScale.z) * zFlip);
  }
}

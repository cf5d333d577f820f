/*
 * When enabled, sets the virtual camera's field of view from one of two serialized values, chosen
 * by the current screen aspect ratio.
 */
using Cinemachine;
using UnityEngine;

//================================================================
//================================================================
[RequireComponent(typeof(CinemachineVirtualCamera))]
public class UpdateVCamFOVWithAspectRatioBhv : MonoBehaviour
{
  [SerializeField]
  public float m_value_16_9 = 0.0f;
  [SerializeField]
  public float m_value_16_10 = 0.0f;

  //================================================================
  /// Called by Unity when enabled.
  //================================================================
  private void OnEnable()
  {
    CinemachineVirtualCamera vCam = GetComponent<CinemachineVirtualCamera>();

    float currentResoluation = (float)Screen.width / (float)Screen.height;
    // A 1920x1200 screen has an aspect of 1.6, below this value, so it takes m_value_16_10. A
    // 1920x1080 screen gives 1.7777778 and anything wider is also not below, so those take
    // m_value_16_9.
    float aspect_16_10 = 1.7777778f;

    bool currentResolutionIs16_10 = currentResoluation < aspect_16_10;

    // Applied only on enable, so a later resolution change does not update the field of view.
    if (currentResolutionIs16_10)
    {
      vCam.m_Lens.FieldOfView = m_value_16_10;
    }
    else
    {
      vCam.m_Lens.FieldOfView = m_value_16_9;
    }
  }

}

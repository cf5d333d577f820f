using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sets a float value in a Graphic's material.
/// Useful for setting properties in shaders on a per-instance basis.
/// Note that any batching in the UI system will break due to each instance override.
/// </summary>
[RequireComponent(typeof(Image))]
[ExecuteInEditMode]
[AddComponentMenu("Ember Forge/UI/UI Material Property Float Override")]
public class UIMaterialPropertyFloatOverride : MonoBehaviour
{
    [SerializeField]
    private string m_PropertyName = null;
    [SerializeField]
    private float m_Value = 0f;

    private Image m_Image = null;
    private Image image {
        get {
            if (m_Image == null) {
                m_Image = GetComponent<Image>();
            }
            return m_Image;
        }
    }

    /// <summary>
    /// Runs every frame, in edit mode too, so the value is pushed back after anything else changes
    /// the material during the frame.
    /// </summary>
    private void LateUpdate()
    {
        // HasProperty false skips a missing property. A null image also yields null, not false, so
        // the SetFloat below still runs then.
        if (image?.materialForRendering.HasProperty(m_PropertyName) == false) {
            return;
        }
        image.materialForRendering.SetFloat(m_PropertyName, m_Value);
    }
}

using Assets.Code.UI.Data;


using UnityEngine;
using UnityEngine.UI;


namespace Assets.Code.UI
{
	/// <summary>
	/// Set all properties of an Image object with the properties from a given UiImageProperties scriptable object
	/// </summary>
	public class UiImagePropertiesBhv : MonoBehaviour
	{
		#region Serialized Fields

		[SerializeField]
		private UiImageProperties m_imageProperties = null;

		#endregion Serialized Fields


		#region Private Fields

		private Image m_image = null;

		#endregion Private Fields


		#region Methods

		/// <summary>
		/// Cache reference to the Image component
		/// </summary>
		private void Awake()
		{
			m_image = GetComponent<Image>();
		}

		/// <summary>
		/// Called on first frame when behaviour is active, overwrites all the Image component properties with our internal image properties
		/// </summary>
		private void Start()
		{
			// Requires both an Image on this object and an assigned properties asset; either
			// missing throws here.
			m_image.sprite = m_imageProperties.m_image;
			m_image.material = m_imageProperties.m_material;
			m_image.color = m_imageProperties.m_color;
			m_image.raycastTarget = m_imageProperties.m_rayCastTarget;
			m_image.type = m_imageProperties.m_type;

			// Only the settings relevant to Simple or Sliced are copied; any other type is still
			// assigned but logged as unsupported.
			if (m_imageProperties.m_type == Image.Type.Simple)
			{
				m_image.useSpriteMesh = m_imageProperties.m_useSpriteMesh;
				m_image.preserveAspect = m_imageProperties.m_preserveAspect;
			}
			else if (m_imageProperties.m_type == Image.Type.Sliced)
			{
				m_image.fillCenter = m_imageProperties.m_fillCenter;
				m_image.pixelsPerUnitMultiplier = m_imageProperties.m_pixelsPerUnitMultiplier;
			}
			else
			{
				Debug.LogError(string.Format("Unsupported image type \"{0}\".", m_imageProperties.m_type), gameObject);
			}
		}

		#endregion Methods
	}
}

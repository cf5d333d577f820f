/*
 * Reusable asset holding Image settings (sprite, material, raycast target, colour, image type and
 * type-specific options) that identifies itself as UiPropertiesType.Image through the UiProperties
 * base.
 */
using Assets.Code.Utils.Attributes;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI.Data
{
    [CreateAssetMenu( menuName = "TalbeVik/UI/" + nameof( UiImageProperties ) )]
	public class UiImageProperties  : UiProperties
	{
		public Sprite  m_image               = null;
		public Material   m_material            = null;
		public bool       m_rayCastTarget       = false;
		public Color      m_color               = Color.black;
		public Image.Type m_type                = Image.Type.Simple;
		/// <summary>
		/// The Conditional attributes key the type-specific fields on m_type: fill centre and
		/// pixels-per-unit multiplier go with Sliced, and sprite mesh and preserve aspect go with
		/// Simple.
		/// </summary>
		[Conditional( "m_type", ComparisonType.EQUALS, Image.Type.Sliced , DisablingType.DONT_DRAW )]
		public bool       m_fillCenter          = true;
		[Conditional( "m_type", ComparisonType.EQUALS, Image.Type.Simple , DisablingType.DONT_DRAW )]
		public bool       m_useSpriteMesh       = false;
		[Conditional( "m_type", ComparisonType.EQUALS, Image.Type.Simple , DisablingType.DONT_DRAW )]
		public bool       m_preserveAspect      = false;
		[Conditional( "m_type", ComparisonType.EQUALS, Image.Type.Sliced , DisablingType.DONT_DRAW )]
		public int        m_pixelsPerUnitMultiplier = 1;

		public override UiPropertiesType PropertiesType => UiPropertiesType.Image;
	}


}

/*
 * Holds one requested value for a named material property, along with the blend mode and filter
 * that decide how it combines with the overrides below it. Only the value slot that matches m_type
 * is meaningful. Each typed setter stores its value, switches m_type to match and records the
 * current frame as dirty. MaterialPropertyData.Apply calls ClearDirty on every entry before
 * computing its result. MaterialPropertyOverrideUtils hands a target to the nearest
 * MaterialPropertyBhv for applying.
 */
using System;
using UnityEngine;


namespace Assets.Code.Rendering.MaterialPropertyBlocks
{
	[Serializable]
	public class SelectionMaterialPropertyBlendType : Assets.Code.Utils.Serialization.SelectionEnum<MaterialPropertyBlendType> { 
		public SelectionMaterialPropertyBlendType(MaterialPropertyBlendType blendType) : base(blendType)
		{ }
	};


	/// <summary>
	/// A single requested override value for a named material property.
	/// </summary>
	[Serializable]
	public class MaterialPropertyOverride
	{
		[SerializeField] string m_name;
		[SerializeField] MaterialPropertyBhv.MaterialPropertyType m_type;
		[SerializeField] float m_float;
		[SerializeField] Texture m_texture;
		[SerializeField] Vector4 m_vector;
		[SerializeField] bool m_boolean;
		/// <summary>
		/// Frame of the last change. It starts at 0 while m_LastAppliedFrame starts at -1, so a new
		/// override reads as dirty (0 &gt; -1) until its first ClearDirty.
		/// </summary>
		int m_LastDirtyFrame;
		/// <summary>
		/// White is the value a color override holds until one is set.
		/// </summary>
		[SerializeField] Color m_color = Color.white;
		[SerializeField] SelectionMaterialPropertyBlendType m_blendType = new SelectionMaterialPropertyBlendType(MaterialPropertyBlendType.TopTwo);
		int m_LastAppliedFrame = -1;

		public MaterialPropertyOverride()
		{
		}

		public MaterialPropertyOverride(string name, MaterialPropertyBhv.MaterialPropertyType materialPropertyType)
		{
			m_name = name;
			m_type = materialPropertyType;
			// A keyword override built without an explicit value starts enabled.
			if (m_type == MaterialPropertyBhv.MaterialPropertyType.KEYWORD)
			{
				m_boolean = true;
			}
		}

		public MaterialPropertyOverride(string name, Color value, MaterialPropertyBlendType blendType)
		{
			m_name = name;
			m_color = value;
			m_type = MaterialPropertyBhv.MaterialPropertyType.COLOR;
			m_blendType = new SelectionMaterialPropertyBlendType(blendType);
		}

		/// <summary>
		/// The Vector3 widens to a Vector4 with w set to 0.
		/// </summary>
		public MaterialPropertyOverride(string name, Vector3 value)
		{
			m_name = name;
			m_vector = value;
			m_type = MaterialPropertyBhv.MaterialPropertyType.VECTOR4;
		}

		public MaterialPropertyOverride(string name, float value)
		{
			m_name = name;
			m_float = value;
			m_type = MaterialPropertyBhv.MaterialPropertyType.FLOAT;
		}

		public MaterialPropertyOverride(string name, Texture value)
		{
			m_name = name;
			m_texture = value;
			m_type = MaterialPropertyBhv.MaterialPropertyType.TEXTURE;
		}

		public MaterialPropertyOverride(string name, bool value, bool isKeyword)
		{
			m_name = name;
			m_boolean = value;
			m_type = isKeyword ? MaterialPropertyBhv.MaterialPropertyType.KEYWORD : MaterialPropertyBhv.MaterialPropertyType.BOOLEAN;
		}

		/// <summary>
		///   How this override blends with the one below it.
		/// </summary>
		public MaterialPropertyBlendType BlendType
		{
			get => m_blendType.GetValue();
			set => m_blendType.SetSelection(value);
		}

		public string PropertyName => m_name;

		/// <summary>
		///   Optional filter; when set, the override only applies to matching filters.
		/// </summary>
		public string Filter { get; set; }

		public MaterialPropertyBhv.MaterialPropertyType PropertyType => m_type;

		public Color Color
		{
			get => m_color;
			set
			{
				// Equal values return early, so an unchanged assignment neither flips the type nor
				// marks the override dirty. This keeps MaterialPropertyData.Apply's repeated
				// writes of the base material value into entry 0 from re-dirtying it.
				if (m_color == value)
					return;
				m_color = value;
				m_type = MaterialPropertyBhv.MaterialPropertyType.COLOR;
				SetDirty();
			}
		}

		public float Float
		{
			get => m_float;
			set
			{
				if (m_float == value)
					return;
				m_float = value;
				m_type = MaterialPropertyBhv.MaterialPropertyType.FLOAT;
				SetDirty();
			}
		}

		public Texture Texture
		{
			get => m_texture;
			set
			{
				if (m_texture == value)
					return;
				m_texture = value;
				m_type = MaterialPropertyBhv.MaterialPropertyType.TEXTURE;
				SetDirty();
			}
		}

		public Vector4 Vector
		{
			get => m_vector;
			set
			{
				if (m_vector == value)
					return;
				m_vector = value;
				m_type = MaterialPropertyBhv.MaterialPropertyType.VECTOR4;
				SetDirty();
			}
		}

		public bool Boolean
		{
			get => m_boolean;
			set
			{
				if (m_boolean == value)
					return;
				m_boolean = value;
				// Any type other than BOOLEAN becomes KEYWORD here, so assigning Boolean on a
				// FLOAT override turns it into a keyword override.
				if (m_type != MaterialPropertyBhv.MaterialPropertyType.BOOLEAN)
					m_type = MaterialPropertyBhv.MaterialPropertyType.KEYWORD;
				SetDirty();
			}
		}

		/// <summary>
		///   True if the value changed since it was last applied, or changed this frame.
		/// </summary>
		public bool IsDirty => m_LastDirtyFrame > m_LastAppliedFrame || Time.frameCount == m_LastDirtyFrame;

		public void SetDirty()
		{
			m_LastDirtyFrame = Time.frameCount;
		}

		/// <summary>
		/// A change in frame 10 after a ClearDirty in frame 9 reads dirty (10 &gt; 9). Clearing in
		/// frame 10 still leaves it dirty for the rest of that frame, because IsDirty also checks
		/// frameCount == m_LastDirtyFrame; it reads clean from frame 11.
		/// </summary>
		public void ClearDirty()
		{
			m_LastAppliedFrame = Time.frameCount;
		}

		public bool DoesFilterMatch(string filter)
		{
			// A null or empty Filter matches every request, including a null one. Otherwise case
			// is ignored, so Filter "Glow" matches "glow", and a null request never matches a set
			// filter.
			return string.IsNullOrEmpty(Filter) || string.Equals(Filter, filter, StringComparison.InvariantCultureIgnoreCase);
		}
	}


	/// <summary>
	/// Utilities for applying material property overrides.
	/// </summary>
	public static class MaterialPropertyOverrideUtils
	{
		/// <summary>
		/// Applies the material property overrides to the renderers on the specified target GameObject.
		/// </summary>
		public static void ApplyMaterialPropertyOverridesToRenderers(UnityEngine.GameObject target)
		{
			// Searches the target and its ancestors; if no MaterialPropertyBhv is found, the call
			// does nothing.
			var bhv = target.GetComponentInParent<MaterialPropertyBhv>();
			if (bhv != null)
				bhv.Apply(target);
		}
	}
}

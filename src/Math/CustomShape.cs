using System;
using UnityEngine;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Math
{
	/// <summary>
	/// Shape that can be selected between Sphere, Cone, and Ellipsoid
	/// Is a union of the three with a proxy for the main functionality
	/// </summary>
	[Serializable]
	public class CustomShape : IShape, ICloneable, ISerializationCallbackReceiver
	{
		#region Private classes for defining the different shapes
		/// <summary>
		/// Editor-side data for each choice of shape; only the one matching m_shapeType is used.
		/// </summary>
		[Serializable]
		private class CircleDefinition
		{
			[SerializeField]
			private float m_radius;

			/// <summary>
			/// Create a sphere
			/// </summary>
			public Sphere CreateSphere()
			{
				return new Sphere(Vector3.zero, m_radius);
			}
		}
		[Serializable]
		private class ConeDefinition
		{
			[SerializeField]
			private float m_radius;
			[UnityEngine.Range(0.0f, 180.0f)]
			[SerializeField]
			private float m_halfAngle;

			
			/// <summary>
			/// Create a cone
			/// </summary>
			public Cone CreateCone()
			{
				return new Cone(Vector3.zero, Vector3.forward, m_radius, m_halfAngle);
			}
		}
		[Serializable]
		private class EllipsoidDefinition
		{
			[SerializeField]
			private float m_forwardRadius;
			[SerializeField]
			private float m_rightRadius;
			[SerializeField]
			private float m_upRadius;
			
			/// <summary>
			/// Create an ellipsoid
			/// </summary>
			public Ellipsoid CreateEllipsoid()
			{
				return new Ellipsoid(Vector3.zero, Vector3.forward, Vector3.right, m_forwardRadius, m_rightRadius, m_upRadius);
			}
		}
		#endregion

		[SerializeField]
		private ShapeType m_shapeType;

		[Conditional("m_shapeType", ComparisonType.EQUALS, ShapeType.SPHERE, DisablingType.DONT_DRAW)]
		[SerializeField]
		private CircleDefinition m_circleDef;
		[Conditional("m_shapeType", ComparisonType.EQUALS, ShapeType.CONE, DisablingType.DONT_DRAW)]
		[SerializeField]
		private ConeDefinition m_coneDef;
		[Conditional("m_shapeType", ComparisonType.EQUALS, ShapeType.ELLIPSOID, DisablingType.DONT_DRAW)]
		[SerializeField]
		private EllipsoidDefinition m_ellipsoidDef;

		/// <summary>
		/// Built from the definitions after deserialization or cloning; it is not stored.
		/// </summary>
		[NonSerialized]
		private IShape m_shape;

		/// <summary>
		/// Make this object a clone
		/// </summary>
		public object Clone()
		{
			CustomShape clone = new CustomShape();
			clone.m_shapeType = m_shapeType;
			// Definitions are shared by reference with the clone, not copied.
			clone.m_circleDef = m_circleDef;
			clone.m_coneDef = m_coneDef;
			clone.m_ellipsoidDef = m_ellipsoidDef;
			clone.InitShape();
			return clone;
		}
		
		/// <summary>
		/// Before the serializer serializes, does nothing
		/// </summary>
		public void OnBeforeSerialize()
		{
		}

		/// <summary>
		/// After the serializer deserializes - init the m_shape
		/// </summary>
		public void OnAfterDeserialize()
		{
			InitShape();
		}

		/// <summary>
		/// Get the shape type of this shape
		/// </summary>
		public ShapeType ShapeType
		{
			get
			{
				return m_shapeType;
			}
		}

		public IShape Shape
		{
			get
			{
				return m_shape;
			}
		}

		/// <summary>
		/// Set the position of this shape
		/// </summary>
		public void SetPosition(Vector3 pos)
		{
			m_shape.SetPosition(pos);
		}

		/// <summary>
		/// Get the position of this shape
		/// </summary>
		public Vector3 GetPosition()
		{
			return m_shape.GetPosition();
		}
		
		/// <summary>
		/// Set the facing direction of this shape
		/// </summary>
		public void SetForward(Vector3 forward)
		{
			m_shape.SetForward(forward);
		}
		
		/// <summary>
		/// Get the facing direction of this shape
		/// </summary>
		public Vector3 GetForward()
		{
			return m_shape.GetForward();
		}

		/// <summary>
		/// Determines if the 3D position lies within the volume
		/// </summary>
		public bool Contains(Vector3 pos)
		{
			// Throws if the selected shape is not an IVolume.
			return ((IVolume) m_shape).Contains(pos);
		}
		
		/// <summary>
		/// Determines if the 2D position lies within the area
		/// </summary>
		public bool Contains(Vector2 pos)
		{
			// Throws if the selected shape is not an IArea.
			return ((IArea) m_shape).Contains(pos);
		}
		
		public Bounds GetBounds()
		{
			return m_shape.GetBounds();
		}

		private void InitShape()
		{
			// An unlisted shape type leaves m_shape unset, and every proxy method then fails on
			// null.
			switch (m_shapeType)
			{
				case ShapeType.SPHERE:
					m_shape = m_circleDef.CreateSphere();
					break;
				case ShapeType.CONE:
					m_shape = m_coneDef.CreateCone();
					break;
				case ShapeType.ELLIPSOID:
					m_shape = m_ellipsoidDef.CreateEllipsoid();
					break;
			}
		}

		public IShape GetInternalShape()
		{
			return m_shape;
		}
	}
}

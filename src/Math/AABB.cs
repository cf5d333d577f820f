using System;
using UnityEngine;

namespace Assets.Code.Math
{
	/// <summary>
	/// Axis Aligned Bounding Box - Non-Rotatable Box centered around a position with extents defining how wide it is from the center.
	/// </summary>
	public class AABB : IShape, ICloneable
	{
		private Vector3 m_pos;
		private Vector3 m_extents;
		
		/// <summary>
		/// Converts min/max bounds to centre and half-size; for X from 2 to 6 the centre is 4 and
		/// the extent 2.
		/// </summary>
		public AABB(float minX, float maxX, float minY, float maxY, float minZ, float maxZ)
		{
			m_pos = new Vector3(minX + maxX, minY + maxY, minZ + maxZ) * 0.5f;
			m_extents = new Vector3(maxX - minX, maxY - minY, maxZ - minZ) * 0.5f;
		}

		public AABB(Vector3 pos, Vector3 extents)
		{
			m_pos = pos;
			m_extents = extents;
		}
		
		/// <summary>
		/// Clone this object
		/// </summary>
		public object Clone()
		{
			return new AABB(m_pos, m_extents);
		}

		/// <summary>
		/// Set the position of this shape
		/// </summary>
		public void SetPosition(Vector3 pos)
		{
			m_pos = pos;
		}

		/// <summary>
		/// Get the position of this shape
		/// </summary>
		public Vector3 GetPosition()
		{
			return m_pos;
		}
		
		/// <summary>
		/// A box cannot rotate, so a facing direction is ignored and forward is always world
		/// forward.
		/// </summary>
		public void SetForward(Vector3 dir)
		{

		}
		
		public Vector3 GetForward()
		{
			return Vector3.forward;
		}

		public Bounds GetBounds()
		{
			// Bounds takes a full size, hence twice the half extents.
			return new Bounds(m_pos, m_extents * 2.0f);
		}

		/// <summary>
		/// Grows this box to the union of both boxes; the other box is not changed.
		/// </summary>
		public void ExpandToContain(AABB o)
		{
			float minX = Mathf.Min(m_pos.x - m_extents.x, o.m_pos.x - o.m_extents.x);
			float maxX = Mathf.Max(m_pos.x + m_extents.x, o.m_pos.x + o.m_extents.x);
			float maxY = Mathf.Max(m_pos.y + m_extents.y, o.m_pos.y + o.m_extents.y);
			float minY = Mathf.Min(m_pos.y - m_extents.y, o.m_pos.y - o.m_extents.y);
			float maxZ = Mathf.Max(m_pos.z + m_extents.z, o.m_pos.z + o.m_extents.z);
			float minZ = Mathf.Min(m_pos.z - m_extents.z, o.m_pos.z - o.m_extents.z);
			
			m_pos.x = (maxX + minX) * 0.5f;
			m_extents.x = (maxX - minX) * 0.5f;
			
			m_pos.y = (maxY + minY) * 0.5f;
			m_extents.y = (maxY - minY) * 0.5f;
			
			m_pos.z = (maxZ + minZ) * 0.5f;
			m_extents.z = (maxZ - minZ) * 0.5f;
		}

		/// <summary>
		/// Determines if the position lies within the Box (ignoring the Z-axis)
		/// </summary>
		public bool Contains(Vector2 pos)
		{
			// Compares X and Y only, unlike Cone's 2D test, which uses X and Z.
			pos -= m_pos.ToXY();
			return pos.x >= -m_extents.x &&
			       pos.x <= m_extents.x &&
			       pos.y >= -m_extents.y &&
			       pos.y <= m_extents.y;
		}
		
		/// <summary>
		/// Edges count as inside, since every comparison is inclusive.
		/// </summary>
		public bool Contains(Vector3 pos)
		{
			pos -= m_pos;
			return pos.x >= -m_extents.x &&
			       pos.x <= m_extents.x &&
			       pos.y >= -m_extents.y &&
			       pos.y <= m_extents.y &&
			       pos.z >= -m_extents.z &&
			       pos.z <= m_extents.z;
		}
	}
}

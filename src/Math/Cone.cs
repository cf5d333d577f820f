using System;
using UnityEngine;

namespace Assets.Code.Math
{
	/// <summary>
	/// Cone Shape - Given a radius, a direction, and a half angle you can determine a perfect cone
	/// </summary>
	public class Cone : IShape, ICloneable
	{
		private Vector3 m_pos;
		private Vector3 m_forward;

		private Vector2 m_forward2D;
		private Vector2 m_left2D;
		private Vector2 m_right2D;


		private float m_radius;
		private float m_rSqrd;

		private float m_halfAngle;		
		
		/// <summary>
		/// The half angle is in degrees, as used with Vector3.Angle and RotateCopy.
		/// </summary>
		public Cone(Vector3 pos, Vector3 forward, float radius, float halfAngle)
		{
			m_pos = pos;
			m_radius = radius;
			m_rSqrd = radius.Squared();
			m_halfAngle = halfAngle;
			SetForward(forward);
		}
		
		/// <summary>
		/// Clone this object
		/// </summary>
		public object Clone()
		{
			return new Cone(m_pos, m_forward, m_radius, m_halfAngle);
		}

		/// <summary>
		/// Determines if the position lies within the cone
		/// </summary>
		public bool Contains(Vector3 pos)
		{
			Vector3 diff = pos - m_pos;
			return diff.sqrMagnitude <= m_rSqrd && Vector3.Angle(diff, m_forward) <= m_halfAngle;
		}
		
		/// <summary>
		/// Determines if the 2d position lies within the cone
		/// </summary>
		public bool Contains(Vector2 pos)
		{
			pos.x -= m_pos.x;
			pos.y -= m_pos.z;
			// The 2D test works on the X/Z plane; the point must lie strictly between the two edge
			// directions, so points on an edge are outside.
			return pos.sqrMagnitude <= m_rSqrd && Vector2Utils.Cross(m_left2D, pos) < 0.0f && Vector2Utils.Cross(m_right2D, pos) > 0.0f;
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
		/// Set the facing direction of this shape
		/// </summary>
		public void SetForward(Vector3 dir)
		{
			// The 2D edge directions depend on the current half angle, so they are rebuilt only
			// here.
			m_forward = dir;
			m_forward.Normalize();
			m_forward2D = m_forward.ToXZ();
			m_forward2D.Normalize();
			m_right2D = m_forward2D.RotateCopy(-m_halfAngle);
			m_left2D = m_forward2D.RotateCopy(m_halfAngle);
		}
		
		/// <summary>
		/// Get the facing direction of this shape
		/// </summary>
		public Vector3 GetForward()
		{
			return m_forward;
		}

		/// <summary>
		/// Set the radius of this cone
		/// </summary>
		/// <param name="radius">the new radius</param>
		public void SetRadius(float radius)
		{
			m_radius = radius;
			// The squared radius is cached so the Contains tests avoid a square root.
			m_rSqrd = radius.Squared();
		}
		/// <summary>
		/// Gets the radius of this cone
		/// </summary>
		/// <returns>The current radius</returns>
		public float GetRadius()
		{
			return m_radius;
		}

		/// <summary>
		/// Set the half angle of this cone
		/// </summary>
		/// <param name="halfAngle">The new half angle</param>
		public void SetHalfAngle(float halfAngle)
		{
			// The 2D edge directions are rebuilt for the new angle.
			m_halfAngle = halfAngle;
			SetForward(m_forward);
		}
		
		/// <summary>
		/// Get the half angle of this cone
		/// </summary>
		/// <returns>The current half angle</returns>
		public float GetHalfAngle()
		{
			return m_halfAngle;
		}

		/// <summary>
		/// Computes the 3D bounding box for the cone
		/// </summary>
		public Bounds GetBounds()
		{
			float minX = m_pos.x;
			float maxX = m_pos.x;
			float maxY = m_pos.y;
			float minY = m_pos.y;
			float minZ = m_pos.z;
			float maxZ = m_pos.z;
			// The two edge points are rotated about the world up axis only, so they cover the
			// cone's spread in the X/Z plane.
			Vector3 edgeYawPlus = m_pos + Vector3Utils.GetRotationAround(m_forward, Vector3.up, m_halfAngle) * m_radius;
			Vector3 edgeYawMinus = m_pos + Vector3Utils.GetRotationAround(m_forward, Vector3.up, -m_halfAngle) * m_radius;
			Vector3 side = Vector3.Cross(Vector3.up, m_forward);
			Vector3 edgePitchPlus = m_pos + Quaternion.AngleAxis(m_halfAngle, side) * m_forward * m_radius;
			Vector3 edgePitchMinus = m_pos + Quaternion.AngleAxis(-m_halfAngle, side) * m_forward * m_radius;
			// If a point halfway along an axis lies in the cone, the bounds extend a full radius
			// that way; otherwise the edge points set the limit.
			if (Contains(m_pos + Vector3.right * m_radius * 0.5f))
			{
				maxX = m_pos.x + m_radius;
			}
			else
			{
				maxX = Mathf.Max(maxX, edgeYawPlus.x, edgeYawMinus.x);
			}
			if (Contains(m_pos + Vector3.left * m_radius * 0.5f))
			{
				minX = m_pos.x - m_radius;
			}
			else
			{
				minX = Mathf.Min(minX, edgeYawPlus.x, edgeYawMinus.x);
			}
			if (Contains(m_pos + Vector3.up * m_radius * 0.5f))
			{
				maxY = m_pos.y + m_radius;
			}
			else
			{
				maxY = Mathf.Max(maxY, edgeYawPlus.y, edgeYawMinus.y, edgePitchPlus.y, edgePitchMinus.y);
			}
			if (Contains(m_pos + Vector3.down * m_radius * 0.5f))
			{
				minY = m_pos.y - m_radius;
			}
			else
			{
				minY = Mathf.Min(minY, edgeYawPlus.y, edgeYawMinus.y, edgePitchPlus.y, edgePitchMinus.y);
			}
			if (Contains(m_pos + Vector3.forward * m_radius * 0.5f))
			{
				maxZ = m_pos.z + m_radius;
			}
			else
			{
				maxZ = Mathf.Max(maxZ, edgeYawPlus.z, edgeYawMinus.z);
			}
			if (Contains(m_pos + Vector3.back * m_radius * 0.5f))
			{
				minZ = m_pos.z - m_radius;
			}
			else
			{
				minZ = Mathf.Min(minZ, edgeYawPlus.z, edgeYawMinus.z);
			}
			Vector3 center = new Vector3(minX + maxX, minY + maxY, minZ + maxZ) * 0.5f;
			Vector3 size = new Vector3(maxX - minX, maxY - minY, maxZ - minZ);
			return new Bounds(center, size);
		}
	}
}

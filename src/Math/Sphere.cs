/*
 * A sphere used as a bounding volume, with its squared radius cached for containment and proximity
 * tests. The constructors fit it around a quadratic or cubic Bezier curve's control points, or
 * around points sampled along any ICurve; the other methods move, scale and query it. SetRadius
 * keeps radius and squared radius matched, and Scale and Pad both go through it.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Math.Curves;
using UnityEngine;

namespace Assets.Code.Math
{
    public class Sphere : IShape, IArea, IVolume, ICloneable
    {
        private Vector3 m_pos;
        private float m_radius;
        private float m_rSqrd;
        /// <summary>
        /// Only stored and returned; none of the geometry uses it, and Clone does not copy it.
        /// </summary>
        private Vector3 m_forward;

        public Sphere(Vector3 pos, float radius)
        {
            m_pos = pos;
            m_radius = radius;
            m_rSqrd = radius.Squared();
        }

        public Sphere(CurveBezierQuad curve)
        {
            Vector3 start = curve.GetStart();
            Vector3 control = curve.GetCtrl();
            Vector3 end = curve.GetEnd();

            //calc the sphere pos by avg the points
            m_pos = start + control + end;
            m_pos /= 3.0f;

            //calc the radius
            m_rSqrd = Mathf.Max(m_pos.DistanceSqr(start), m_pos.DistanceSqr(control), m_pos.DistanceSqr(end));
            m_radius = Mathf.Sqrt(m_rSqrd);
        }

        public Sphere(CurveBezierCubic curve)
        {
            Vector3 start = curve.GetStart();
            Vector3 ctrl1 = curve.GetCtrl1();
            Vector3 ctrl2 = curve.GetCtrl2();
            Vector3 end = curve.GetEnd();

            //calc the sphere pos by avg the points
            m_pos = start + ctrl1 + ctrl2 + end;
            m_pos /= 4.0f;

            //calc the radius
            m_rSqrd = Mathf.Max(m_pos.DistanceSqr(start), m_pos.DistanceSqr(ctrl1), m_pos.DistanceSqr(ctrl2), m_pos.DistanceSqr(end));
            m_radius = Mathf.Sqrt(m_rSqrd);
        }

        public Sphere(ICurve curve, int precision = -1)
        {
            if (precision < 0)
            {
                // The default sample count is twice the approximate length, rounded up: length 3.2
                // gives 7 steps and 8 samples at t = 0, 1/7, ..., 1.
                precision = Mathf.CeilToInt(curve.GetApproxLength() * 2.0f);
            }

            List<Vector3> points = new List<Vector3>();
            float precisionStep = 1.0f / precision;
            for (int i = 0; i <= precision; ++i)
            {
                Vector3 point = curve.GetValue(i * precisionStep);
                // m_pos starts at its zero default here, so it accumulates the sum of all samples.
                m_pos += point;
                points.Add(point);
            }

            //average the pos
            m_pos /= precision + 1;

            //loop and find max dist
            foreach (Vector3 pnt in points)
            {
                // The radius encloses only the sampled points, so parts of the curve between
                // samples can lie slightly outside.
                m_rSqrd = Mathf.Max(pnt.DistanceSqr(m_pos), m_rSqrd);
            }

            //calc the rad
            m_radius = Mathf.Sqrt(m_rSqrd);
        }

        public object Clone()
        {
            return new Sphere(m_pos, m_radius);
        }

        /// <summary>
        /// Mirrors the centre across the x = 0 plane; the radius is unchanged.
        /// </summary>
        public void Flip()
        {
            m_pos.x = -m_pos.x;
        }

        public void Rotate(float angle)
        {
            m_pos = m_pos.GetRotationAround(Vector3.up, angle);
        }

        public Vector3 GetPosition()
        {
            return m_pos;
        }
        public void SetPosition(Vector3 pos)
        {
            m_pos = pos;
        }

        public void SetForward(Vector3 forward)
        {
            m_forward = forward;
        }
        public Vector3 GetForward()
        {
            return m_forward;
        }

        public void Translate(Vector3 dist)
        {
            m_pos += dist;
        }

        public float GetRadius()
        {
            return m_radius;
        }
        public void SetRadius(float radius)
        {
            m_radius = radius;
            m_rSqrd = m_radius.Squared();
        }

        public bool Contains(Vector3 pos)
        {
            // Uses strict less-than, so a point exactly on the surface counts as outside.
            return (m_pos - pos).sqrMagnitude < m_rSqrd;
        }
        public bool Contains(Vector2 pos)
        {
            // Compares the point with the centre's ToXZ value against the squared radius, so the
            // centre's height plays no part.
            return m_pos.ToXZ().DistanceSqr(pos) < m_rSqrd;
        }

        /// <summary>
        /// True when pos lies within dist of the surface. Radius 2 and dist 1 compare the squared
        /// distance against 9, with no square root.
        /// </summary>
        public bool IsCloserThan(Vector3 pos, float dist)
        {
            //sqr check
            return (m_pos - pos).sqrMagnitude < (m_radius + dist).Squared();
        }

        public float DistanceFromSphere(Vector3 pos)
        {
            // Negative inside the sphere, zero on its surface.
            return m_pos.Distance(pos) - m_radius;
        }

        public float DistanceFromCenter(Vector3 pos)
        {
            return m_pos.Distance(pos);
        }

        public void Scale(float ratio)
        {
            SetRadius((m_radius) * ratio);
        }

        public void Pad(float padding)
        {
            SetRadius((m_radius) + padding);
        }

        public Bounds GetBounds()
        {
            // Bounds takes a full size, so each axis spans the diameter.
            return new Bounds(m_pos, m_radius * Vector3.one * 2.0f);
        }

        public void OnDrawGizmos()
        {
            Gizmos.DrawWireSphere(m_pos, m_radius);
        }
    }
}

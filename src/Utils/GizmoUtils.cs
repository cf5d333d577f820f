/*
 * Gizmo drawing helpers for Unity's scene view: arrows, ellipsoid outlines, Bezier and general
 * curves (plain, fixed-width or eased-width), and cones built from straight lines. Each curve
 * method samples its ICurve at evenly spaced t values in [0, 1] and joins neighbouring samples
 * with rays. Separately, a static list records objects through HideTools and ShowTools, and
 * ShowTools prunes entries that compare equal to null.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Math;
using Assets.Code.Math.Curves;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

namespace Assets.Code.Utils
{
	public static class GizmoUtils
	{
		/// <summary>
		/// Shared static list, so every caller sees the same entries; it holds no duplicates and no
		/// nulls at insertion time.
		/// </summary>
		private static List<UnityEngine.Object> HideToolStack = new List<UnityEngine.Object>();

		public static void HideTools(UnityEngine.Object obj)
		{
			if (obj != null)
			{
				if (!HideToolStack.Contains(obj))
				{
					HideToolStack.Add(obj);
				}
			}
		}

		public static void ShowTools(UnityEngine.Object obj)
		{
			HideToolStack.Remove(obj);
			// i only advances when the current entry is kept, so whatever sits at index i after a
			// removal is checked too.
			for (int i = 0; i < HideToolStack.Count;)
			{
				if (HideToolStack[i] == null)
				{
					Debug.Log("Found null obj in HideToolStack");
					HideToolStack.RemoveAtWithLastSwap(i);
				}
				else
				{
					i++;
				}
			}
		}
		/// <summary>
		/// Draws the shaft as one ray, then numberOfArrowFins rays fanned around the tip. With
		/// direction length 4 and the defaults, each fin is 0.25 * 4 = 1 long and fins sit 360 / 8
		/// = 45 degrees apart.
		/// </summary>
		public static void DrawArrow( this Vector3 pos, Vector3 direction, float arrowHeadRatio = 0.25f, float arrowHeadAngle = 20.0f, int numberOfArrowFins = 8 )
		{
			// A zero direction draws nothing; LookRotation below needs a non-zero vector.
			if (!direction.IsZero())
			{
				float magnitude = direction.magnitude;
				Gizmos.DrawRay(pos, direction);
				float d = arrowHeadRatio * magnitude;
				float angle = 360.0f / numberOfArrowFins;
				Vector3 tip = pos + direction;
				// Builds one fin of length d pointing back from the tip along the shaft, tilted
				// arrowHeadAngle degrees off it.
				Vector3 a = Quaternion.LookRotation(direction) * Quaternion.Euler(0.0f, 180.0f + arrowHeadAngle, 0.0f) * new Vector3(0.0f, 0.0f, d);
				Quaternion q = Quaternion.AngleAxis(angle, direction);
				for (int i = 0; i < numberOfArrowFins; i++)
				{
					// Rotating before drawing places each of the numberOfArrowFins fins one step
					// further around the shaft axis.
					a = q * a;
					Gizmos.DrawRay(tip, a);
				}
			}
		}

		/// <summary>
		/// Always draws 8 fins, and puts the previous Gizmos.color back afterwards.
		/// </summary>
		public static void DrawArrow(this Vector3 pos, Vector3 direction, Color color, float arrowHeadRatio = 0.25f, float arrowHeadAngle = 20.0f )
		{
			Color prevColor = Gizmos.color;
			Gizmos.color = color;
			DrawArrow( pos, direction, arrowHeadRatio, arrowHeadAngle, 8 );
			Gizmos.color = prevColor;
		}

		public static void DrawEllipsoid(Ellipsoid ellipsoid, Color color)
		{
			Vector3 trPos = ellipsoid.GetPosition();
			Vector3 trForward = ellipsoid.GetForward() * ellipsoid.GetForwardRadius();
			Vector3 trRight = ellipsoid.GetRight() * ellipsoid.GetRightRadius();
			Vector3 trUp = ellipsoid.Up * ellipsoid.GetUpRadius();
			// Seven points: the centre and the two ends of each of the three scaled axes.
			Vector3[] points = new Vector3[]
			{
				trPos, trPos + trForward, trPos + trRight, trPos + trUp,
				trPos - trForward, trPos - trRight, trPos - trUp
			};

			Color prevCol = Gizmos.color;
			Gizmos.color = color;
			for (int i = 0; i < points.Length; i++)
			{
				Gizmos.DrawSphere(points[i], 1f);
			}

			// Joins every ordered pair, so each of the 21 point pairs is drawn twice, giving 42
			// lines.
			for (int i = 0; i < points.Length; i++)
			{
				for (int xI = 0; xI < points.Length; xI++)
				{
					if (i != xI)
					{
						Gizmos.DrawLine(points[i], points[xI]);
					}
				}
			}

			Gizmos.color = prevCol;
		}

		/// <summary>
		/// Quadratic Bezier with one control point; the next overload draws a cubic one with two
		/// control points.
		/// </summary>
		public static void DrawBezier(Vector3 start, Vector3 end, Vector3 control, int precision = 50)
		{
			ICurve curve = new CurveBezierQuad(start, end, control);
			DrawCurve( curve, precision );
		}

		public static void DrawBezier(Vector3 start, Vector3 end, Vector3 control1, Vector3 control2, int precision = 50)
		{
			ICurve curve = new CurveBezierCubic(start, end, control1, control2);
			DrawCurve( curve, precision );
		}

		/// <summary>
		/// Samples precision + 1 points; with precision 50 the step is t = 0.02. A precision of 0
		/// draws nothing.
		/// </summary>
		public static void DrawCurve(ICurve curve, int precision = 50)
		{
			Vector3 prevPos = curve.GetValue(0);
			for (int i = 1; i <= precision; i++)
			{
				float t = (float) i / precision;
				Vector3 curPos = curve.GetValue(t);
				Gizmos.DrawRay(prevPos, curPos - prevPos);
				prevPos = curPos;
			}
		}

		/// <summary>
		/// Draws two rails, each offset width to one side of the curve, so they are 2 * width
		/// apart. The side vector is the tangent crossed with world up, so the rails stay level for
		/// curves in the horizontal plane.
		/// </summary>
		public static void DrawCurve( ICurve curve, float width, int precision = 50 )
		{
			Vector3 pos = curve.GetValue(0);
			Vector3 normal = Vector3.Cross(curve.GetTangent(0), Vector3.up).GetNormalized();
			Vector3 posLeft = pos + normal * width;
			Vector3 posRight = pos - normal * width;
			float invPrecision = 1f / precision;
			for (int i = 1; i <= precision; i++)
			{
				float t = i * invPrecision;
				Vector3 newPos = curve.GetValue(t);
				normal = Vector3.Cross(curve.GetTangent(t), Vector3.up).GetNormalized();

				Vector3 newPosL = newPos + normal * width;
				Vector3 newPosR = newPos - normal * width;
				Gizmos.DrawRay(posLeft, newPosL - posLeft);
				Gizmos.DrawRay(posRight, newPosR - posRight);
				posLeft = newPosL;
				posRight = newPosR;
			}
		}

		/// <summary>
		/// Width at t is startWidth + (endWidth - startWidth) * ease(t); with widths 1 and 3 and no
		/// ease, t = 0.5 gives 2.
		/// </summary>
		public static void DrawCurve( ICurve curve, float startWidth, float endWidth, Func< float, float > ease = null, int precision = 50 )
		{
			// A null ease becomes the identity, so the width changes linearly.
			ease = ease ?? ( val => val );
			float widthDelta = endWidth - startWidth;
			Vector3 pos = curve.GetValue(0);
			Vector3 normal = Vector3.Cross(curve.GetTangent(0), Vector3.up).GetNormalized();
			Vector3 posLeft = pos + normal * (startWidth + widthDelta * ease.Invoke(0));
			Vector3 posRight = pos - normal * (startWidth + widthDelta * ease.Invoke(0));
			float invPrecision = 1f / precision;
			for (int i = 1; i <= precision; i++)
			{
				float t = i * invPrecision;
				float width = startWidth + widthDelta * ease.Invoke(t);
				Vector3 newPos = curve.GetValue(t);
				normal = Vector3.Cross(curve.GetTangent(t), Vector3.up).GetNormalized();

				Vector3 newPosL = newPos + normal * width;
				Vector3 newPosR = newPos - normal * width;
				Gizmos.DrawRay(posLeft, newPosL - posLeft);
				Gizmos.DrawRay(posRight, newPosR - posRight);
				posLeft = newPosL;
				posRight = newPosR;
			}
		}

		public static void DrawText(this Vector3 pos, string text, Color color, TextAnchor anchor = TextAnchor.MiddleCenter, int fontSize = 12)
		{
		}

		/// <summary>
		/// Starts from four rim points, reached by turning the forward axis by plus and minus the
		/// half angle about world up and world left, and then draws a line from the apex to each.
		/// </summary>
		public static void DrawCone(Cone cone, Color color, int numberOfPasses = 3)
		{
			Gizmos.color = color;
			List<Vector3> directions = new List<Vector3>();
			directions.Add(cone.GetPosition() + ( Vector3Utils.GetRotationAround( cone.GetForward(), Vector3.up, -cone.GetHalfAngle() ) * cone.GetRadius()) );
			directions.Add(cone.GetPosition() + ( Vector3Utils.GetRotationAround( cone.GetForward(), Vector3.left, -cone.GetHalfAngle() ) * cone.GetRadius()) );
			directions.Add(cone.GetPosition() + ( Vector3Utils.GetRotationAround( cone.GetForward(), Vector3.up, cone.GetHalfAngle() ) * cone.GetRadius()) );
			directions.Add(cone.GetPosition() + ( Vector3Utils.GetRotationAround( cone.GetForward(), Vector3.left, cone.GetHalfAngle() ) * cone.GetRadius()) );
			// Runs numberOfPasses - 1 times; each pass doubles the rim points, so the default 3
			// gives 4, then 8, then 16 lines.
			for (int i = 1; i < numberOfPasses; i++)
			{
				for (int j = 0; j < directions.Count; j++)
				{
					Vector3 a = directions[j];
					int next = 0;
					// The last point pairs with the first, closing the ring.
					if (j + 1 < directions.Count)
					{
						next = j + 1;
					}
					Vector3 b = directions[next];
					// The midpoint of the straight chord, not a point on the circular rim.
					Vector3 c = a + ( (b - a) * 0.5f );
					// Skipping past the inserted midpoint means only points that existed before
					// the insert are split.
					j++;
					directions.Insert(j, c);
				}
			}

			foreach (Vector3 edge in directions)
			{
				Gizmos.DrawLine(cone.GetPosition(), edge);
			}
		}
	}
}

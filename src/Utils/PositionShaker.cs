/*
 * Moves a 2D offset along straight legs of shakeTime each: Shake starts one from zero to a random
 * point, every leg Update completes starts the next from where the offset stands, and after
 * numberOfShakes such legs one more leads back to zero. GetOffset gives zero once that last leg
 * ends.
 */
using UnityEngine;
using Assets.Code.Math;
using Assets.Code.Game;

namespace Assets.Code.Utils {
	/// <summary>
	/// A 2D offset that swings to random points within magnitude over a number of legs, each lasting
	/// shakeTime, then returns to zero.
	/// </summary>
	public class PositionShaker {
		private int m_numberOfShakes;
		private int m_shakesLeft;
		private float m_magnitude;
		private float m_shakeTime;
		private LerpedValue<Vector2> m_offset;

		public PositionShaker( float shakeTime, int numberOfShakes ) {
			this.m_shakeTime = shakeTime;
			this.m_numberOfShakes = numberOfShakes;
			this.m_offset = new LerpedValue<Vector2>( Vector2.zero, Vector2.zero, shakeTime );
		}

		public void Shake( float magnitude ) {
			m_magnitude = magnitude;
			m_shakesLeft = m_numberOfShakes;
			m_offset.Reset( Vector2.zero, GetRandomOffset(), m_shakeTime );
		}

		public void Update( float elapsedTime ) {
			// Time past the current leg carries into the next; ending the return leg takes
			// m_shakesLeft to -1, which stops the loop.
			while ( elapsedTime > 0 && m_shakesLeft >= 0 ) {
				float timeLeft = m_offset.GetTimeLeft();
				if ( timeLeft > elapsedTime ) {
					m_offset.Update( elapsedTime );
					return;
				}
				m_offset.Update( timeLeft );
				elapsedTime -= timeLeft;
				--m_shakesLeft;
				m_offset.Reset( m_offset.GetValue(), m_shakesLeft > 0 ? GetRandomOffset() : Vector2.zero, m_shakeTime );
			}
		}

		public Vector2 GetOffset() {
			return m_shakesLeft >= 0 ? m_offset.GetValue() : Vector2.zero;
		}

		/// <summary>
		/// The point lies on the circle of radius magnitude, not inside it.
		/// </summary>
		private Vector2 GetRandomOffset() {
			float angle = RandomContainer.Range( RandomIdentifier.AESTHETIC, 0f, Mathf.PI * 2f );
			return new Vector2( Mathf.Cos( angle ), Mathf.Sin( angle ) ) * m_magnitude;
		}
	}
}

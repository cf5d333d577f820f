/*
 * Drives a back-and-forth offset through a LerpedValue. Shake sets a first random target within
 * plus or minus magnitude. Update spends the elapsed time across segments and starts a new segment
 * each time the current one runs out. Listeners added through addShakesFinishedListener are
 * notified once the shakes are used up, and GetOffset reads the current value.
 */
using System;
using UnityEngine;
using Assets.Code.Math;
using Assets.Code.Game;

namespace Assets.Code.Utils {
	public class RotationShaker {
		private int m_numberOfShakes;
		private int m_shakesLeft;
		private float m_magnitude;
		private float m_shakeTime;
		private LerpedValue<float> m_offset;
		private EventDispatcher m_onShakesFinished = new EventDispatcher();

		public RotationShaker( float shakeTime, int numberOfShakes ) {
			this.m_shakeTime = shakeTime;
			this.m_numberOfShakes = numberOfShakes;
			this.m_offset = new LerpedValue<float>( 0f, 0f, shakeTime );
		}

		public void SetNumberOfShakes( int numberOfShakes ) {
			m_numberOfShakes = numberOfShakes;
		}

		public void SetShakeTime( float shakeTime ) {
			m_shakeTime = shakeTime;
		}

		public void Shake( float magnitude ) {
			m_magnitude = magnitude;
			m_shakesLeft = m_numberOfShakes;
			var nextOffset = RandomContainer.Range( RandomIdentifier.AESTHETIC, -magnitude, magnitude );
			m_offset.Reset( 0f, nextOffset, m_shakeTime );
		}

		/// <summary>
		/// The loop lets one large elapsedTime finish several segments. Each finished segment uses
		/// up its remaining time, and whatever is left carries into the next segment.
		/// </summary>
		public void Update( float elapsedTime ) {
			var elapsedTimeNeededForNextShake = m_offset.GetTimeLeft();
			while ( elapsedTime > 0 ) {
				if ( elapsedTimeNeededForNextShake > elapsedTime ) {
					m_offset.Update( elapsedTime );
					return;
				} else {
					m_offset.Update( elapsedTimeNeededForNextShake );
					elapsedTime -= elapsedTimeNeededForNextShake;
					// With N shakes, N more targets are chosen. The counter then reaches 0 and
					// takes the Reset(0f) branch, and at -1 the next finished segment dispatches
					// the finished event.
					if ( m_shakesLeft > 0 ) {
						// Steps by magnitude times 0.75 plus half a random value. For example, a
						// random value of 0.5 gives exactly magnitude.
						float deltaMagnitude = m_magnitude * ( 0.75f + RandomContainer.GetValue( RandomIdentifier.AESTHETIC ) * 0.5f );
						float newOffset = m_offset.GetValue() + deltaMagnitude;
						// Wraps past +magnitude by subtracting 2×magnitude, e.g. magnitude 1,
						// offset 0.6 + 1.0 = 1.6 becomes -0.4. The loop runs only when magnitude
						// is above zero.
						while ( m_magnitude > 0 && newOffset >= m_magnitude ) {
							newOffset -= m_magnitude * 2;
						}
						m_offset.Reset( m_offset.GetValue(), newOffset, m_shakeTime );
					} else if ( m_shakesLeft < 0 ) {
						m_onShakesFinished.DispatchEvent();
						return;
					} else {
						m_offset.Reset( 0f );
					}
					--m_shakesLeft;
					elapsedTimeNeededForNextShake = m_offset.GetTimeLeft();
				}
			}
		}

		public void addShakesFinishedListener( Action onFinishedShakes ) {
			m_onShakesFinished.AddListener( onFinishedShakes );
		}

		public void removeShakesFinishedListener( Action onFinishedShakes ) {
			m_onShakesFinished.RemoveListener( onFinishedShakes );
		}

		public float GetOffset() {
			return m_offset.GetValue();
		}
	}

}

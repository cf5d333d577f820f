/*
 * Times a using block with a Stopwatch started in the constructor, and logs the elapsed
 * milliseconds to the Unity console on Dispose.
 */
using System;
using System.Diagnostics;

// usage:
// using(new ScopedTimer())
// {
//  DoSomethingYouWantToTime();
// }

namespace Assets.Code.Utils {

	public class ScopedTimer : IDisposable {
		private Stopwatch m_Stopwatch;

		public ScopedTimer() {
			this.m_Stopwatch = new Stopwatch();
			this.m_Stopwatch.Start();
		}

		public void Dispose() {
			this.m_Stopwatch.Stop();
			UnityEngine.Debug.Log( this.m_Stopwatch.ElapsedMilliseconds );
		}
	}
}

/*
 * Dispatches an int quality level through EventManager. Two implicit conversions let a listener
 * use the event directly.
 */
using Assets.Code.Events;

namespace Assets.Code.Game.Events
{
    public class EventQualitySettings : EventBase
	{
		public readonly int m_QualityLevel;

		private EventQualitySettings(int level)
		{
			m_QualityLevel = level;
		}

		public static void Trigger(int level)
		{
			EventManager.TriggerEvent(new EventQualitySettings(level));
		}

		/// <summary>
		/// Lets an instance be used in a bool test, which is true when the reference is not null.
		/// </summary>
		public static implicit operator bool(EventQualitySettings exists)
		{
			return exists != null;
		}

		/// <summary>
		/// Converts the event straight to its stored quality level.
		/// </summary>
		public static implicit operator int(EventQualitySettings s)
		{
			return s.m_QualityLevel;
		}
	}
}

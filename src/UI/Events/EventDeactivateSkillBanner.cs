/*
 * Publishes a data-free event through EventManager. This class has no private constructor.
 */
using Assets.Code.Events;

namespace Assets.Code.UI.Events
{
    public class EventDeactivateSkillBanner : EventBase
    {
	    public static void Trigger()
    	{
    		EventManager.TriggerEvent(new EventDeactivateSkillBanner());
    	}
    }
}

using Assets.Code.Utils.Attributes;
using Assets.Code.Utils;

namespace Assets.Code.Actor
{
	/// <summary>
	/// Names the actor a trigger counts from: the performer or the target of the action. Names are
	/// stored in lower case, for example "performer".
	/// </summary>
	public class ActorEffectTriggerSourceType : CustomEnum<ActorEffectTriggerSourceType>
	{
		[StaticInitializer]
		public static readonly ActorEffectTriggerSourceType PERFORMER = new ActorEffectTriggerSourceType("PERFORMER".ToLowerInvariant());
		public static readonly ActorEffectTriggerSourceType TARGET = new ActorEffectTriggerSourceType("TARGET".ToLowerInvariant());

		private ActorEffectTriggerSourceType(string name) : base(name)
		{
			
		}
	}
}

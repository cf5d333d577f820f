using Assets.Code.Utils.Attributes;
using Assets.Code.Utils;

namespace Assets.Code.Actor
{
	/// <summary>
	/// Names the group of actors a trigger applies its effects to. The flag marks the target types
	/// that are placed relative to a source actor, so the trigger definition must also name an
	/// ActorEffectTriggerSourceType.
	/// </summary>
	public class ActorEffectTriggerTargetType : CustomEnum<ActorEffectTriggerTargetType>
	{
		[StaticInitializer]
		public static readonly ActorEffectTriggerTargetType PERFORMER = new ActorEffectTriggerTargetType("PERFORMER".ToLowerInvariant(), false);
		public static readonly ActorEffectTriggerTargetType TARGET = new ActorEffectTriggerTargetType("TARGET".ToLowerInvariant(), false);
		/// <summary>
		/// Team and neighbor targets set the flag; performer, target and party do not.
		/// </summary>
		public static readonly ActorEffectTriggerTargetType FRIENDLY_TEAM = new ActorEffectTriggerTargetType("FRIENDLY_TEAM".ToLowerInvariant(), true);
		public static readonly ActorEffectTriggerTargetType ENEMY_TEAM = new ActorEffectTriggerTargetType("ENEMY_TEAM".ToLowerInvariant(), true);
		public static readonly ActorEffectTriggerTargetType PARTY = new ActorEffectTriggerTargetType("PARTY".ToLowerInvariant(), false);
		public static readonly ActorEffectTriggerTargetType NEIGHBOR = new ActorEffectTriggerTargetType("NEIGHBOR".ToLowerInvariant(), true);

		public readonly bool m_RequiresActorEffectTriggerSourceType;

		private ActorEffectTriggerTargetType(string name, bool requiresActorEffectTriggerSourceType) : base(name)
		{
			m_RequiresActorEffectTriggerSourceType = requiresActorEffectTriggerSourceType;
		}
	}
}

/*
 * A quirk attached to an actor, extending the base container instance with an add-group number
 * plus locked and new flags. The full constructor starts a quirk unlocked and marked new; View
 * clears the new flag, and Lock and Unlock toggle the locked flag. ToJson and FromJson go through
 * per-field serialization helpers, and the parameterless constructor sets no fields itself.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.ActorContainer;
using Assets.Code.Math.Randomizer;
using Assets.Code.Profile;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;

namespace Assets.Code.Quirk
{
	public class QuirkInstance : ActorContainerInstance<QuirkDefinition>, IJsonSerializable
	{
		private int m_addGroup;
		private bool m_locked;
		private bool m_new;

		public QuirkInstance()
		{

		}

		public QuirkInstance(QuirkDefinition quirkDefinition, ActorInstance actorInstance, int addGroup, Source.SourceType sourceType, string sourceId, uint sourceActorGuid) :
			base(quirkDefinition, actorInstance, sourceType, sourceId, sourceActorGuid)
		{
			m_addGroup = addGroup;
			m_locked = false;
			m_new = true;

			// Runs after the quirk's own fields are set, so any post-creation step in the base
			// class sees the final values.
			PostCreate();
		}

		public override JToken ToJson()
		{
			return JsonSerializationUtils.PerFieldToJson(this);
		}

		public static QuirkInstance FromJson(JToken data)
		{
			// Rebuilds an instance field by field from JSON instead of through the full
			// constructor.
			return JsonSerializationUtils.PerFieldFromJson<QuirkInstance>(data);
		}

		public bool IsNew()
		{
			return m_new;
		}

		public void View()
		{
			m_new = false;
		}

		public bool IsLocked()
		{
			return m_locked;
		}

		public void Lock()
		{
			m_locked = true;
		}

		public void Unlock()
		{
			m_locked = false;
		}

		public int GetAddGroup()
		{
			return m_addGroup;
		}
	}
}

using Assets.Code.Library;
using Assets.Code.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Assets.Code.Actor
{
	/// <summary>
	/// Basic storage class for an ActorInstance.
	/// Saves storage space by holding the JsonObject instead of a complete ActorInst parsed.
	/// </summary>
	public class ActorInfo
	{
		public readonly JObject m_JsonObject;
		public readonly uint m_ActorGuid;
		public readonly string m_ActorDataId;

		private ActorInfo(JObject jsonObject, uint actorGuid, string actorDataId)
		{
			m_JsonObject = jsonObject;
			m_ActorGuid = actorGuid;
			m_ActorDataId = actorDataId;
		}

		/// <summary>
		/// Returns null when validation is on and the actor data id is not in the class library.
		/// With validate false, any parsed id is accepted.
		/// </summary>
		public static ActorInfo Parse(JObject jsonObject, bool validate = true)
		{
			ActorInfo actorInfo = null;

			// Parse
			ActorInstance.ParseActorInfo(jsonObject, out uint actorGuid, out string actorDataId);

			// Validation
			bool actorInfoParsedValid = true;

			// Data Def Id
			if (validate)
			{
				actorInfoParsedValid &= SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetHasLibraryKey(actorDataId);
			}

			if (actorInfoParsedValid)
			{
				// Keeps the raw JObject so the full actor can be parsed later only when needed.
				actorInfo = new ActorInfo(jsonObject, actorGuid, actorDataId);
			}
			else
			{
				Debug.LogError($"{nameof(ActorInfo)}: Tried to parse invalid actor info {actorGuid}-{actorDataId}");
			}

			return actorInfo;
		}
	}
}

/*
 * Per-id generation seed that is drawn lazily and saved to JSON field by field. GetGenerationSeed
 * draws from RandomContainer whenever the stored seed is 0 and counts each draw.
 * ClearGenerationSeed resets the seed to 0, which forces a new draw on the next call.
 */
using Assets.Code.Game;
using Assets.Code.Math;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;

namespace Assets.Code.Profile
{
	public class ProfileSeedInstance : IJsonSerializable
	{
		public ProfileSeedInstance()
		{
		}

		public ProfileSeedInstance(string id)
			: this()
		{
			m_Id = id;
		}

		public JToken ToJson()
		{
			return JsonSerializationUtils.PerFieldToJson(this);
		}

		public static ProfileSeedInstance FromJson(JToken data)
		{
			return JsonSerializationUtils.PerFieldFromJson<ProfileSeedInstance>(data);
		}

		public int GetGenerationCount()
		{
			return m_GenerationCount;
		}

		public int GetGenerationSeed()
		{
			if (m_GenerationSeed == 0)
			{
				m_GenerationSeed = RandomContainer.UpTo(RandomIdentifier.PROFILE_SEED_INSTANCE);
				// The count goes up only on a fresh draw. For example, get, clear and get again
				// leaves it at 2.
				m_GenerationCount++;
			}
			return m_GenerationSeed;
		}

		public void ClearGenerationSeed()
		{
			m_GenerationSeed = 0;
		}

		public bool GetHasGenerationSeed()
		{
			return m_GenerationSeed != 0;
		}

		public readonly string m_Id;
		int m_GenerationSeed;
		int m_GenerationCount;
	}
}

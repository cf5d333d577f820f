/*
 * Stores a float amount per ProfileValueType for one id and raises EventProfileValueChanged
 * whenever an amount actually changes. Every write goes through SetValue. ChangeValue adds a delta
 * to the current amount, and TryTransferValue moves an amount to another ProfileValues after
 * checking that the source has enough. A newly created instance, as opposed to a loaded one, may
 * be seeded from editor prefs in PostCreate. The contents are saved and restored through per-field
 * JSON serialization.
 */
using System.Collections.Generic;
using Assets.Code.Math;
using Assets.Code.Profile.Events;
using Assets.Code.Utils.Serialization;
using Assets.Code.Utils;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Assets.Code.Profile
{
	public class ProfileValues : IJsonSerializable
	{
		public ProfileValues()
		{
			m_Values = new Dictionary<ProfileValueType, float>();
		}

		public ProfileValues(string id) : this()
		{
			m_Id = id;
		}

		public void PostCreate(bool isLoad)
		{
			if (isLoad == false)
			{
				// Seeding happens only for new instances. If the type name stored in prefs matches
				// no ProfileValueType, the cast gives null and nothing is set.
				ProfileValueType profileValueType = ProfileValueType.Cast(TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.PROFILE_VALUE_TYPE));
				if (profileValueType != null)
				{
					float value = TextBasedEditorPrefs.GetFloat(TextBasedEditorPrefsBaseType.PROFILE_VALUE_AMOUNT);
					SetValue(profileValueType, value);
				}
			}
		}

		public void Destroy()
		{
		}

		public IReadOnlyList<ProfileValueType> GetProfileValueTypes()
		{
			return m_Values.Keys.ToList();
		}

		public bool GetIsEmpty()
		{
			// Entries at zero still count as empty: {candles: 0} returns true, as does an empty
			// dictionary. Any amount outside the epsilon of zero returns false.
			bool isEmpty = true;
			foreach (var keyValuePair in m_Values)
			{
				if (MathUtils.IsEpsilonZero(keyValuePair.Value) == false)
				{
					isEmpty = false;
					break;
				}
			}
			return isEmpty;
		}

		public float GetValue(ProfileValueType profileValueType)
		{
			if (m_Values == null)
			{
				return 0f;
			}
			return m_Values.TryGetValue(profileValueType);
		}

		public bool GetHasEnoughValue(ProfileValueType profileValueType, float profileValue)
		{
			// A null type means there is no requirement, so the check passes.
			bool hasEnoughValue = true;
			if (profileValueType != null)
			{
				hasEnoughValue = GetValue(profileValueType) >= profileValue;
			}
			return hasEnoughValue;
		}

		public float SetValue(ProfileValueType profileValueType, float value)
		{
			float previousValue = m_Values.TryGetValue(profileValueType);
			// The dictionary is written before the comparison, and the event fires only on a
			// change beyond MathUtils.IsEqual's tolerance. For example, going from 3 to 5 fires
			// with previous 3 and current 5, while setting 5 again fires nothing.
			m_Values[profileValueType] = value;
			if (!MathUtils.IsEqual(previousValue, value))
			{
				EventProfileValueChanged.Trigger(m_Id, profileValueType, previousValue, value);
			}
			return value;
		}

		public void ChangeValue(ProfileValueType profileValueType, float changeValue)
		{
			float previousValue = GetValue(profileValueType);
			// No clamping is applied, so 5 plus a change of -8 stores -3.
			float value = previousValue + changeValue;
			SetValue(profileValueType, value);
		}

		/// <returns>True if transfer is successful</returns>
		public bool TryTransferValue(ProfileValueType profileValueType, float transferValue, ProfileValues destinationProfileValues)
		{
			bool isTransferSuccessful = false;
			// For example, a source holding 10 that transfers 4 ends at 6 and the destination
			// gains 4. A transfer of 12 fails and changes nothing.
			if (GetHasEnoughValue(profileValueType, transferValue))
			{
				// The source is debited before the destination is credited, and each side raises
				// its own change event.
				ChangeValue(profileValueType, -transferValue);
				destinationProfileValues.ChangeValue(profileValueType, transferValue);
				isTransferSuccessful = true;
			}
			return isTransferSuccessful;
		}

		public JToken ToJson()
		{
			return JsonSerializationUtils.PerFieldToJson(this);
		}

		public static ProfileValues FromJson(JToken data)
		{
			return JsonSerializationUtils.PerFieldFromJson<ProfileValues>(data);
		}

		public readonly string m_Id;
		Dictionary<ProfileValueType, float> m_Values;
	}
}

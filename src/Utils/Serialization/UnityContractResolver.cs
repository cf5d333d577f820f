/*
 * Newtonsoft contract resolver that follows Unity-style serialization. It adds non-public instance
 * fields, as reported by ReflectionUtils, to the members the default resolver picks. It then marks
 * every resulting property readable, and writable unless it maps to a C# property with no setter
 * at all.
 */
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.Reflection;

namespace Assets.Code.Utils.Serialization
{
	public class UnityContractResolver : DefaultContractResolver
	{
		public UnityContractResolver()
		{
		}

		protected override List<MemberInfo> GetSerializableMembers(System.Type objectType)
		{
			List<MemberInfo> serializedMembers = base.GetSerializableMembers(objectType);

			// Adds the fields ReflectionUtils reports for non-public instance members, such as
			// [SerializeField] privates the default resolver would skip.
			List<FieldInfo> serializedFields = ReflectionUtils.GetSerializedFieldsWithInheritance(objectType, BindingFlags.FlattenHierarchy | BindingFlags.NonPublic | BindingFlags.Instance);
			serializedMembers.AddRange(serializedFields);

			return serializedMembers;
		}
		
		protected override IList<JsonProperty> CreateProperties(System.Type type, Newtonsoft.Json.MemberSerialization memberSerialization)
		{
			IList<JsonProperty> members = base.CreateProperties(type, memberSerialization);

			foreach (JsonProperty property in members)
			{
				// Forces every member readable, and writable unless it is a property with no setter,
				// so private members still round-trip.
				property.Readable = true;
				property.Writable = HasSetter(property);
			}

			return members;
		}

		private static bool HasSetter(JsonProperty property)
		{
			// Looks up the member by its C# name on the declaring type, public or not.
			// GetSetMethod(true) counts private setters, so { get; private set; } stays writable
			// while a get-only property does not. Fields always return true.
			foreach (MemberInfo info in property.DeclaringType.GetMember(property.UnderlyingName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
			{
				PropertyInfo propertyInfo = info as PropertyInfo;
				if (propertyInfo != null && propertyInfo.GetSetMethod(true) == null)
					return false;
			}
			return true;
		}
	}
}

/*
 * Both walks get the serialized fields of an object and its base classes from ReflectionUtils, and
 * neither descends into UnityEngine.Object fields or Object elements. Deserialize replaces each
 * AdvancedSerializableField, whether held directly or as an array or list element, with what its
 * GetDeserializedObject returns, then walks that replacement. Serialize visits children first and
 * calls DoSerialize on an AdvancedSerializableField only after its own fields are done.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Assets.Code.Utils.Serialization
{
	/// <summary>
	/// Recursively deserializes and serializes the serialized fields of an object, including
	/// AdvancedSerializableField fields, arrays and lists of them, and nested user defined types.
	/// Used by AdvancedScriptableObject and AdvancedMonoBehaviour.
	/// </summary>
	public static class AdvancedSerializationUtils
    {
        public static void Deserialize(object obj, bool keepSerializedData)
        {
            if (obj == null)
            {
                return;
            }

			object deserializedObject = null;

			List<FieldInfo> deserializableFieldInfos = ReflectionUtils.GetSerializedFieldsWithInheritance(obj.GetType(), ReflectionUtils.ALL_SERIALIZABLE_FLAGS);

			System.Type objType = typeof(UnityEngine.Object);

			foreach (FieldInfo serializableFieldInfo in deserializableFieldInfos)
			{
					if (objType.IsAssignableFrom(serializableFieldInfo.FieldType))
					{
						continue;
					}

					if (typeof(AdvancedSerializableField).IsAssignableFrom(serializableFieldInfo.FieldType))
					{
						// The field receives the returned object, which may be the same instance
						// or a copy. A null field makes the helper return false and is left
						// unchanged.
						if (DeserializeAdvSerializableObject(obj, serializableFieldInfo.GetValue(obj), keepSerializedData, out deserializedObject))
						{
							serializableFieldInfo.SetValue(obj, deserializedObject);
						}
						continue;
					}

					if (serializableFieldInfo.FieldType.IsArray || ReflectionUtils.IsList(serializableFieldInfo.FieldType))
					{
						IList arrSerialObjects = serializableFieldInfo.GetValue(obj) as IList;
						if(arrSerialObjects is null)
						{
							continue;
						}

						// Elements of AdvancedSerializableField type are replaced in place by
						// index. Null elements make the helper return false and stay as they are.
						if (ReflectionUtils.IsArrayOf(serializableFieldInfo.FieldType, typeof(AdvancedSerializableField)) || ReflectionUtils.IsListOf(serializableFieldInfo.FieldType, typeof(AdvancedSerializableField)))
						{
							for (int i = 0; i < arrSerialObjects.Count; ++i)
							{
								if (DeserializeAdvSerializableObject(obj, arrSerialObjects[i], keepSerializedData, out deserializedObject))
								{
									arrSerialObjects[i] = deserializedObject;
								}
							}
						}
						else
						{
							// Collections of Unity objects are left alone, which matches the skip
							// for single Object fields.
							if (ReflectionUtils.IsArrayOf(serializableFieldInfo.FieldType, typeof(UnityEngine.Object)) || ReflectionUtils.IsListOf(serializableFieldInfo.FieldType, typeof(UnityEngine.Object)))
							{
								continue;
							}

							for (int i = 0; i < arrSerialObjects.Count; ++i)
							{
								//We always recursively call this because we don't know what the type is until runtime sometimes.
								Deserialize(arrSerialObjects[i], keepSerializedData);
							}
						}
						serializableFieldInfo.SetValue(obj, arrSerialObjects);

						continue;
					}

					// For the remaining fields, only values whose runtime type ReflectionUtils
					// reports as user defined are walked.
					if (!typeof(UnityEngine.Object).IsAssignableFrom(serializableFieldInfo.FieldType))
					{
						object fieldObj = serializableFieldInfo.GetValue(obj);
						if (fieldObj != null)
						{
							var fieldObjType = fieldObj.GetType();
							if (ReflectionUtils.IsUserDefinedType(fieldObjType))
							{
								Deserialize(fieldObj, keepSerializedData);
								// Writing back matters for struct fields: GetValue returns a boxed
								// copy, Deserialize changes that box, and SetValue stores it.
								// Without this step the changes would be lost.
								serializableFieldInfo.SetValue(obj, fieldObj);
							}
						}
					}
			}
		}

		static bool DeserializeAdvSerializableObject(object thisObj, object valueObj, bool keepSerializedData, out object returnValue)
		{
			AdvancedSerializableField serObj = valueObj as AdvancedSerializableField;
			if(serObj != null)
			{
				// The copy (or the same instance) is taken first and its own fields are walked
				// afterwards, so nested fields are deserialized on the returned object.
				returnValue = serObj.GetDeserializedObject(keepSerializedData);

				Deserialize(returnValue, keepSerializedData);
				return true;
			}

			returnValue = null;
			return false;
		}

		public static void Serialize(object obj)
        {
			// obj must not be null, since GetType is called on it. SerializeObject guards the
			// recursive calls.
			System.Type objType = obj.GetType();

			List<FieldInfo> serviceableFieldInfos = ReflectionUtils.GetSerializedFieldsWithInheritance(objType, ReflectionUtils.ALL_SERIALIZABLE_FLAGS);

			System.Type unityObjType = typeof(UnityEngine.Object);

			foreach (FieldInfo field in serviceableFieldInfos)
            {
					if (unityObjType.IsAssignableFrom(field.FieldType))
					{
						continue;
					}

					if (typeof(AdvancedSerializableField).IsAssignableFrom(field.FieldType))
					{
						SerializeObject(field.GetValue(obj));
						continue;
					}

					if (field.FieldType.IsArray || ReflectionUtils.IsList(field.FieldType))
					{
						IList arrSerialObjects = field.GetValue(obj) as IList;
						if (arrSerialObjects != null)
						{
							for (int i = 0; i < arrSerialObjects.Count; ++i)
							{
								// Unity objects are skipped element by element here, and
								// SerializeObject drops null elements.
								if (!(arrSerialObjects[i] is UnityEngine.Object))
								{
									SerializeObject(arrSerialObjects[i]);
								}
							}
						}

						continue;
					}

					var serValue = field.GetValue(obj);
					if (serValue != null)
					{
						var serValueType = serValue.GetType();
						if (ReflectionUtils.IsUserDefinedType(serValueType))
						{
							Serialize(serValue);
						}
					}
            }

			// This runs after the loop, so for an AdvancedSerializableField A that holds another
			// field B, B.DoSerialize runs before A.DoSerialize.
			if(typeof(AdvancedSerializableField).IsAssignableFrom(objType))
			{
				AdvancedSerializableField serObj = obj as AdvancedSerializableField;
                serObj.DoSerialize();
			}
		}

		static void SerializeObject(object obj)
		{
			if(obj != null)
			{
				Serialize(obj);
			}
		}
	}
}

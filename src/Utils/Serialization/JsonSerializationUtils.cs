/*
 * Converts objects to and from Newtonsoft JToken trees by choosing one serializer per static type
 * and caching it. ToJson<T> and FromJson<T> send each call to a serializer picked once per closed
 * type by JsonSerializerSelector. Fixed-shape types such as numbers, vectors and Guid use a shared
 * table of hand-written converters. Enums, IJsonSerializable types, arrays, lists, dictionaries
 * and plain field-bearing classes get generic serializers. Those serializers recurse into
 * elements, keys, values and fields through reflection-built closed ToJson<T>/FromJson<T> methods,
 * which are cached per Type. Every reflective call passes its argument through the one shared
 * SingleParamArr slot while holding its lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Assets.Code.Utils.Serialization
{
    public static class JsonSerializationUtils
    {
        #region Public Functions

        /// <summary>
        /// A C# null token returns default(T) without touching any serializer, so
        /// FromJson&lt;int&gt;(null) gives 0. A JSON null token (JTokenType.Null) is not null here
        /// and is still handed to the selected serializer.
        /// </summary>
        public static T FromJson<T>(this JToken token)
        {
            T value = default(T);
            if (token != null)
            {
                value = JsonSerializerSelector<T>.Instance.FromJson(token);
            }

            return value;
        }

        /// <summary>
        /// Any exception is logged and swallowed, and the result becomes an empty JObject. A caller
        /// therefore gets {} both for a failed conversion and for an object that truly has no
        /// fields.
        /// </summary>
        public static JToken ToJson<T>(this T obj)
        {
            try
            {
                return JsonSerializerSelector<T>.Instance.ToJson(obj);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
            }

            return new JObject();
        }

        /// <summary>
        /// Sometimes, we want to explicitly serialize per field when object implements IJsonSerializable for example.
        /// </summary>
        /// <param name="obj"> The obj </param>
        /// <typeparam name="T"> The type of the obj </typeparam>
        /// <returns> returns the JToken for the obj </returns>
        public static JToken PerFieldToJson<T>(this T obj)
        {
            try
            {
                // Going straight to ComplexTypeSerializer skips the selector. A type's own
                // IJsonSerializable.ToJson can call this without being routed back to
                // LocalToTypeSerializer, which would call that same ToJson again.
                return ComplexTypeSerializer<T>.Instance.ToJson(obj);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
            }

            return new JObject();
        }

        /// <summary>
        /// Sometimes, we want to explicitly deserialize per field when object implements IJsonSerializable for example.
        /// </summary>
        /// <param name="token"> The token </param>
        /// <typeparam name="ObjT"> The type of the obj </typeparam>
        /// <returns> returns the obj read from the token </returns>
        public static ObjT PerFieldFromJson<ObjT>(this JToken token)
        {
            // A null or JSON-null token yields default(ObjT), because
            // ComplexTypeSerializer.FromJson checks for both.
            return JsonSerializationUtils.ComplexTypeSerializer<ObjT>.Instance.FromJson(token);
        }

        /// <summary>
        /// Sometimes, we want to explicitly deserialize per field when object implements IJsonSerializable for example.
        /// This function reads each field from the token and sets it on the target
        /// </summary>
        /// <param name="target"> The obj to apply the values to </param>
        /// <param name="token"> The token </param>
        /// <typeparam name="ObjT"> The type of the obj </typeparam>
        public static void PerFieldApplyTo<ObjT>(this ObjT target, JToken token)
        {
            if (token != null)
            {
                // Only fields present in the token are overwritten; every other field of target
                // keeps its current value.
                JsonSerializationUtils.ComplexTypeSerializer<ObjT>.Instance.ApplyTo(target, token);
            }
            else
            {
                // ComplexTypeSerializer.ApplyTo reads token.Type without a null check, so the null
                // case is stopped and logged here instead.
                UnityEngine.Debug.LogError(string.Format("Calling PerFieldApplyTo on {0} with null JToken", typeof(ObjT)));
            }
        }

        private static object[] NO_PARAMS = new object[0];

        /// <summary>
        /// Maps each type to its JSON field list after DontSerializeToJson filtering, filled lazily
        /// by GetJsonParseableFields.
        /// </summary>
        private static Dictionary<Type, List<FieldInfo>> CachedFieldInfos = new Dictionary<Type, List<FieldInfo>>();

        /// <summary>
        /// Maps each type to the FromJson method found by GetFromJsonFunc, including whatever the
        /// lookup returned on its first call.
        /// </summary>
        private static Dictionary<Type, MethodInfo> ParseFuncCache = new Dictionary<Type, MethodInfo>();

        /// <summary>
        /// Maps a runtime type to this class's ToJson&lt;T&gt; closed over that type, so
        /// MakeGenericMethod runs once per type.
        /// </summary>
        private static Dictionary<Type, MethodInfo> GenericToJsonCache = new Dictionary<Type, MethodInfo>();
        /// <summary>
        /// Maps a type to this class's FromJson&lt;T&gt; closed over that type, filled by
        /// GetCachedFromJsonFunc.
        /// </summary>
        private static Dictionary<Type, MethodInfo> GenericFromJsonCache = new Dictionary<Type, MethodInfo>();
        /// <summary>
        /// A single reusable argument array for every reflective Invoke in this class, which avoids
        /// an allocation per call. Each user writes slot 0 and invokes while holding the lock on
        /// its SyncRoot. Monitor locks are re-entrant, so a nested serialization on the same thread
        /// can take the lock again inside an outer Invoke.
        /// </summary>
        private static object[] SingleParamArr = new object[1];

        /// <summary>
        /// Historical reason for this method to exist - If we try to serialize in a list, the static versions
        /// of the generic serialize would be used (resolution of the serialize function happens at compile-time).
        /// This thing bridges to the local func at runtime so that the correct serializer is used.
        /// </summary>
        /// <param name="obj"> The obj </param>
        /// <returns> JToken for the obj </returns>
        public static JToken CachedToJson(object obj)
        {
            // Returning null here keeps obj.GetType() from being called on null;
            // ComplexTypeSerializer then stores the null for that field.
            if (obj == null)
            {
                return null;
            }

            // Get the function
            MethodInfo toJsonFunc = GetCachedToJsonFunc(obj.GetType());

            // The closed method is chosen from the runtime type, not the declared one. A field
            // declared as object that holds a List<int> therefore resolves to ToJson<List<int>>
            // and is written as an array.
            try
            {
                // Define arguments
                lock (SingleParamArr.SyncRoot)
                {
                    SingleParamArr[0] = obj;

                    // Invoke
                    return toJsonFunc.Invoke(null, SingleParamArr) as JToken;
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
                // The exception is rethrown after logging, so the caller sees the failure and the
                // log also records where it started.
                throw;
            }
        }

        private static MethodInfo GetCachedToJsonFunc(Type type)
        {
            try
            {
                if (!GenericToJsonCache.ContainsKey(type))
                {
                    // GetMethod("ToJson") finds the public static generic ToJson<T> of this class.
                    // MakeGenericMethod closes it, for example over Vector3, giving
                    // ToJson<Vector3>.
                    MethodInfo toJsonFunc = typeof(JsonSerializationUtils).GetMethod("ToJson").MakeGenericMethod(type);
                    GenericToJsonCache.Add(type, toJsonFunc);
                }

                return GenericToJsonCache[type];
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
                throw;
            }
        }

        /// <summary>
        /// Used when the target type is known only as a Type value, such as a field type or a list
        /// element type. The result comes back boxed as object.
        /// </summary>
        public static object CachedFromJson(Type type, JToken token)
        {
            MethodInfo fromJsonFunc = GetCachedFromJsonFunc(type);
            lock (SingleParamArr.SyncRoot)
            {
                SingleParamArr[0] = token;
                // The closed FromJson<T> runs with the token as its only argument, so a C# null
                // token gives a boxed default(T), or null for reference types.
                return fromJsonFunc.Invoke(null, SingleParamArr);
            }
        }

        private static MethodInfo GetCachedFromJsonFunc(Type type)
        {
            if (!GenericFromJsonCache.ContainsKey(type))
            {
                // Closes the public static generic FromJson<T> of this class over the given type,
                // the counterpart of GetCachedToJsonFunc.
                MethodInfo toJsonFunc = typeof(JsonSerializationUtils).GetMethod("FromJson").MakeGenericMethod(type);
                GenericFromJsonCache.Add(type, toJsonFunc);
            }

            return GenericFromJsonCache[type];
        }

        /// <summary>
        /// For a given type, returns a list of the fields we need to be able to parse
        /// </summary>
        /// <param name="type"> The Type </param>
        /// <returns> returns list of field infos </returns>
        public static List<FieldInfo> GetJsonParseableFields(this Type type)
        {
            // The list is built on the first call for a type, and every later call returns that
            // same List instance. Callers share it and must not modify it.
            if (!CachedFieldInfos.ContainsKey(type))
            {
                BindingFlags flags = ReflectionUtils.ALL_SERIALIZABLE_FLAGS;

                List<FieldInfo> complexTypeSerializableFields = type.GetFieldsWithInheritance(flags);

                // Remove any fields marked with DontSerialize
                int length = complexTypeSerializableFields.Count;
                // Entries are removed without shifting order. With fields [A, B, C, D] and B
                // marked, the entry now at index 1 is checked next because i is not advanced, and
                // length drops to 3. The final order can differ from the reflected order, and that
                // order is the order properties are written in JSON.
                for (int i = 0; i < length;)
                {
                    // Field needs to be skipped
                    if (complexTypeSerializableFields[i].GetCustomAttribute<DontSerializeToJsonAttribute>() != null)
                    {
                        ListUtils.RemoveAtWithLastSwap(complexTypeSerializableFields, i);
                        length--;
                    }
                    else
                    {
                        i++; // Only increment if we haven't done a swap
                    }
                }

                // The filtered list is cached whole, so the DontSerializeToJson attribute is read
                // only once per field per type.
                CachedFieldInfos.Add(type, complexTypeSerializableFields);
            }

            return CachedFieldInfos[type];
        }

        // Try to find the FromJson(JToken token) function to use for type.
        public static MethodInfo GetFromJsonFunc(this Type type)
        {
            // Check cache first
            if (ParseFuncCache.ContainsKey(type))
            {
                // A cached entry is returned as stored, so the method search below runs only once
                // per type.
                return ParseFuncCache[type];
            }

            // The method is later invoked with a null target and one JToken argument, so only a
            // static FromJson fits.
            MethodInfo func = type.GetMethodByNameWithInheritance("FromJson", true);

            ParseFuncCache.Add(type, func);

            return func;
        }

        /// <summary>
        /// Returns null instead of throwing when JObject.Parse fails, including input whose root is
        /// not a JSON object, such as "[1,2]".
        /// </summary>
        public static JObject TryParse(string jsonData, bool canLogError = false)
        {
            JObject jobj = null;
            try
            {
                jobj = JObject.Parse(jsonData);
            }
            catch (Exception exception)
            {
                // Errors are silent unless canLogError is set, so callers testing whether text is
                // valid JSON get no log noise.
                if (canLogError)
                {
                    UnityEngine.Debug.LogError("Failed to parse " + jsonData + " invalid: " + exception);
                }
            }

            return jobj;
        }

        #endregion

        #region helper Utility classes

        /// <summary>
        /// One converter for a single static type. All concrete serializers below implement it, and
        /// JsonSerializerSelector stores the one chosen per type.
        /// </summary>
        private interface IJsonSerializer<T>
        {
            JToken ToJson(T obj);
            T FromJson(JToken token);
        }

        /// <summary>
        /// Picks the serializer to use for a type, checking the base type serializers first
        /// </summary>
        private class JsonSerializerSelector<ObjT>
        {
            /// <summary>
            /// The checks run in a fixed order, and the first match wins. An exact match in the
            /// base-type table wins over everything else. IJsonSerializable is checked before the
            /// collection tests, so a list type that implements it uses its own ToJson. Any type
            /// matching none of the checks falls through to per-field reflection.
            /// </summary>
            private static IJsonSerializer<ObjT> CreateInstance()
            {
                Type objType = typeof(ObjT);

                // Attempt to find known serializer types first
                if (BaseTypeSerializers.ContainsKey(objType))
                {
                    // The table stores serializers as object, so the entry is cast back to
                    // IJsonSerializer<ObjT>.
                    return BaseTypeSerializers[typeof(ObjT)] as IJsonSerializer<ObjT>;
                }

                if (objType.IsEnum)
                {
                    return CreateEnumSerializer();
                }

                // Types deriving from the generic CustomEnum<> base are written by name, like C#
                // enums, but through CustomEnumSerializer.
                if (ReflectionUtils.IsAssignableFromGeneric(typeof(CustomEnum<>), objType))
                {
                    return CreateCustomEnumSerializer();
                }

                if (typeof(IJsonSerializable).IsAssignableFrom(objType))
                {
                    return CreateLocalToTypeSerializer();
                }
                
                // Arrays also implement IList, so this test has to come before the IList test for
                // arrays to get ArraySerializer.
                if (objType.IsArray)
                {
                    return CreateArraySerializer();
                }

                // Any other IList implementation, such as List<T>, is rebuilt by ListSerializer
                // through its parameterless constructor.
                if (typeof(IList).IsAssignableFrom(objType))
                {
                    return CreateListSerializer();
                }

                if (typeof(IDictionary).IsAssignableFrom(objType))
                {
                    return CreateDictionarySerializer();
                }
                
                // Anything left is serialized field by field, using the fields from
                // GetJsonParseableFields.
                return CreateComplexTypeSerializer();
            }

            private static IJsonSerializer<ObjT> CreateEnumSerializer()
            {
                return EnumSerializer<ObjT>.Instance;
            }

            private static IJsonSerializer<ObjT> CreateCustomEnumSerializer()
            {
                // CustomEnumSerializer requires EnumT : CustomEnum<EnumT>, and the unconstrained
                // ObjT cannot satisfy that at compile time. The closed type is therefore built by
                // reflection, and its static Instance is read by name.
                return typeof(CustomEnumSerializer<>).MakeGenericType(typeof(ObjT)).GetStaticMemberByName("Instance") as IJsonSerializer<ObjT>;
            }

            private static IJsonSerializer<ObjT> CreateLocalToTypeSerializer()
            {
                return LocalToTypeSerializer<ObjT>.Instance;
            }

            private static IJsonSerializer<ObjT> CreateArraySerializer()
            {
                return ArraySerializer<ObjT>.Instance;
            }

            private static IJsonSerializer<ObjT> CreateListSerializer()
            {
                return ListSerializer<ObjT>.Instance;
            }

            private static IJsonSerializer<ObjT> CreateDictionarySerializer()
            {
                return DictionarySerializer<ObjT>.Instance;
            }

            private static IJsonSerializer<ObjT> CreateComplexTypeSerializer()
            {
                return ComplexTypeSerializer<ObjT>.Instance;
            }

            /// <summary>
            /// A static field initializer runs once per closed ObjT, so CreateInstance makes its
            /// choice once per type and every later call reuses it.
            /// </summary>
            public static readonly IJsonSerializer<ObjT> Instance = CreateInstance();
        }

        /// <summary>
        /// This is a special serializer for classes which implement IJsonSerializable (so they have ToJson and FromJson)
        /// </summary>
        private class LocalToTypeSerializer<ObjT> : IJsonSerializer<ObjT>
        {
            /// <summary>
            /// The static FromJson method is found once here and reused for every deserialization
            /// of ObjT.
            /// </summary>
            private LocalToTypeSerializer()
            {
                m_type = typeof(ObjT);
                m_fromJsonFunc = m_type.GetFromJsonFunc();
            }

            public JToken ToJson(ObjT val)
            {
                if (val == null)
                {
                    return null;
                }

                // Writing is left entirely to the object's own IJsonSerializable.ToJson.
                return (val as IJsonSerializable).ToJson();
            }

            public ObjT FromJson(JToken token)
            {
                // A missing token and an explicit JSON null both become default(ObjT) without
                // calling the type's FromJson.
                if (token == null || token.Type == JTokenType.Null)
                {
                    return default(ObjT);
                }

                lock (SingleParamArr.SyncRoot)
                {
                    // The call uses a null target, so m_fromJsonFunc must be static; its return
                    // value is cast to ObjT.
                    SingleParamArr[0] = token;

                    // Construct the type
                    return (ObjT)m_fromJsonFunc.Invoke(null, SingleParamArr);
                }
            }

            /// <summary>
            /// Built eagerly when this closed class is first used, so the FromJson lookup runs once
            /// per type.
            /// </summary>
            public static readonly IJsonSerializer<ObjT> Instance = new LocalToTypeSerializer<ObjT>();

            private Type m_type;
            private MethodInfo m_fromJsonFunc;
        }

        private class ArraySerializer<ObjT> : IJsonSerializer<ObjT>
        {
            /// <summary>
            /// The element type is known only at runtime, so the typed helper is reached by
            /// reflection. GetType() here is the closed ArraySerializer&lt;ObjT&gt;, and its
            /// FromJsonHelper is closed over the element type, for example
            /// FromJsonHelper&lt;int&gt; for int[].
            /// </summary>
            private ArraySerializer()
            {
                m_arrayType = typeof(ObjT);
                m_elementType = m_arrayType.GetArrayOrListElementType();
                m_elementToJsonFunc = GetCachedToJsonFunc(m_elementType);
                MethodInfo fromJsonHelperResolver = GetType().GetMethod("FromJsonHelper", ReflectionUtils.ALL_INFO_FLAGS);
                m_fromJsonHelperFunc = fromJsonHelperResolver.MakeGenericMethod(m_elementType);
                m_elementsCopy = Array.CreateInstance(m_elementType, 0);
            }

            public JToken ToJson(ObjT val)
            {
                if (val == null)
                {
                    return null;
                }

                // Write out elements
                JArray array = new JArray();

                // Arrays implement IList, which gives a uniform Count and CopyTo for any element
                // type.
                IList rawVal = val as IList;

                if (rawVal == null)
                {
                    return null;
                }

                int count = rawVal.Count;

                // Take the buffer for this call, so nested calls for the same type use their own
                Array elementsCopy = m_elementsCopy ?? Array.CreateInstance(m_elementType, 0);
                m_elementsCopy = null;

                // Copy cached part
                if (elementsCopy.Length < rawVal.Count)
                {
                    // The buffer grows to exactly count and is kept afterwards. After arrays of 3
                    // and then 5 elements it holds 5 slots, and a later 2-element array reuses it
                    // but reads only the first 2.
                    elementsCopy = Array.CreateInstance(m_elementType, count);
                }

                // Elements are read from this copy rather than from val while they are being
                // serialized.
                rawVal.CopyTo(elementsCopy, 0);

                // Write out elements
                for (int i = 0; i < count; i++)
                {
                    object element = elementsCopy.GetValue(i);
                    JToken serializedElement;
                    // Null elements are written as null entries without invoking the element
                    // serializer, so the JSON array keeps val's length and positions.
                    if (element == null)
                    {
                        serializedElement = null;
                    }
                    else
                    {
                        lock (SingleParamArr.SyncRoot)
                        {
                            SingleParamArr[0] = element;
                            // The element is serialized with ToJson of the declared element type,
                            // not its runtime type. This differs from ComplexTypeSerializer, which
                            // uses each field value's runtime type.
                            serializedElement = m_elementToJsonFunc.Invoke(null, SingleParamArr) as JToken;
                        }
                    }

                    array.Add(serializedElement);
                }

                // The buffer, possibly grown, is handed back for the next top-level call of this
                // type.
                m_elementsCopy = elementsCopy;
                return array;
            }

            public ObjT FromJson(JToken token)
            {
                if (token == null || token.Type == JTokenType.Null)
                {
                    return default(ObjT);
                }

                lock (SingleParamArr.SyncRoot)
                {
                    SingleParamArr[0] = token;

                    // Create the array
                    return (ObjT)m_fromJsonHelperFunc.Invoke(this, SingleParamArr);
                }
            }

            public T[] FromJsonHelper<T>(JToken token)
            {
                // The array length comes from the token's child count, so a JArray [a, b, c] gives
                // a 3-element array.
                T[] outArr = new T[token.Count()];

                int i = 0;
                foreach (JToken entry in token)
                {
                    // Each entry goes through FromJson<T>, so nested arrays, lists and objects
                    // pick their own serializers.
                    outArr[i] = JsonSerializationUtils.FromJson<T>(entry);
                    i++;
                }

                return outArr;
            }

            /// <summary>
            /// Built eagerly, so the reflection setup in the constructor runs once per array type.
            /// </summary>
            public static readonly IJsonSerializer<ObjT> Instance = new ArraySerializer<ObjT>();

            private Type m_arrayType;
            private Type m_elementType;

            private MethodInfo m_elementToJsonFunc;
            private MethodInfo m_fromJsonHelperFunc;

            private Array m_elementsCopy;
        }

        private class ListSerializer<ObjT> : IJsonSerializer<ObjT>
        {
            /// <summary>
            /// Resolves the element type and both closed element converters once, so each call only
            /// invokes cached methods.
            /// </summary>
            private ListSerializer()
            {
                m_listType = typeof(ObjT);
                m_elementType = m_listType.GetArrayOrListElementType();
                m_elementToJsonFunc = GetCachedToJsonFunc(m_elementType);
                m_elementFromJsonFunc = GetCachedFromJsonFunc(m_elementType);
                m_elementsCopy = Array.CreateInstance(m_elementType, 0);
            }

            public JToken ToJson(ObjT val)
            {
                if (val == null)
                {
                    return null;
                }

                JArray array = new JArray();

                // Write out elements
                IList rawVal = val as IList;

                // Any ObjT that reached this serializer implements IList, so this branch only
                // matters for defensive use.
                if (rawVal == null)
                {
                    return null;
                }

                int count = rawVal.Count;

                // Take the buffer for this call, so nested calls for the same type use their own
                Array elementsCopy = m_elementsCopy ?? Array.CreateInstance(m_elementType, 0);
                m_elementsCopy = null;

                // Copy cached part
                if (elementsCopy.Length < rawVal.Count)
                {
                    // The buffer grows to exactly the current count. Larger buffers from earlier
                    // calls are reused, and only the first count slots are read.
                    elementsCopy = Array.CreateInstance(m_elementType, count);
                }

                rawVal.CopyTo(elementsCopy, 0);

                // Write out elements
                for (int i = 0; i < count; i++)
                {
                    object element = elementsCopy.GetValue(i);
                    JToken serializedElement;
                    if (element == null)
                    {
                        // Null elements are written as JSON null, keeping the output the same
                        // length as the list.
                        serializedElement = null;
                    }
                    else
                    {
                        lock (SingleParamArr.SyncRoot)
                        {
                            SingleParamArr[0] = element;
                            // Elements use the ToJson of the declared element type, chosen when
                            // the serializer was built.
                            serializedElement = m_elementToJsonFunc.Invoke(null, SingleParamArr) as JToken;
                        }
                    }

                    array.Add(serializedElement);
                }

                // The possibly grown buffer is returned so the next top-level call can reuse it.
                m_elementsCopy = elementsCopy;
                return array;
            }

            public ObjT FromJson(JToken token)
            {
                if (token == null || token.Type == JTokenType.Null)
                {
                    return default(ObjT);
                }

                // Construct the list/array
                IList destArr = Activator.CreateInstance(m_listType) as IList;

                // Activator.CreateInstance needs a public parameterless constructor. If the
                // created object is not an IList, the result is default(ObjT) and the token is
                // ignored.
                if (destArr == null)
                {
                    return default(ObjT);
                }

                // Fill up arr
                foreach (JToken listElem in token)
                {
                    // Each JSON element is converted with FromJson of the element type and
                    // appended in document order, so [1, 2, 3] for List<int> gives 1, 2, 3.
                    lock (SingleParamArr.SyncRoot)
                    {
                        SingleParamArr[0] = listElem;
                        object convertedElem = m_elementFromJsonFunc.Invoke(null, SingleParamArr);
                        destArr.Add(convertedElem);
                    }
                }

                // The filled list is the same object that was created above, now cast back to
                // ObjT.
                return (ObjT)destArr;
            }

            public static readonly IJsonSerializer<ObjT> Instance = new ListSerializer<ObjT>();

            private Type m_listType;
            private Type m_elementType;

            // Functions to handle conversion to and from Json
            private MethodInfo m_elementToJsonFunc;
            private MethodInfo m_elementFromJsonFunc;

            // Re-Allocating a list for every iteration could potentially be slow. We will have it just be fixed sized.
            private Array m_elementsCopy;
        }


        private class DictionarySerializer<ObjT> : IJsonSerializer<ObjT>
        {
            public static readonly string KEY_ID = "K";
            public static readonly string VAL_ID = "V";

            /// <summary>
            /// Expects ObjT to be generic with the key type first and the value type second, as in
            /// Dictionary&lt;string, int&gt;; those two arguments drive all four converters.
            /// </summary>
            private DictionarySerializer()
            {
                // Retrieve key type and value type
                m_dictType = typeof(ObjT);
                Type[] genericArguments = m_dictType.GetGenericArguments();
                m_keyType = genericArguments[0];
                m_keyToJsonFunc = GetCachedToJsonFunc(m_keyType);
                m_keyFromJsonFunc = GetCachedFromJsonFunc(m_keyType);

                m_valType = genericArguments[1];
                m_valToJsonFunc = GetCachedToJsonFunc(m_valType);
                m_valFromJsonFunc = GetCachedFromJsonFunc(m_valType);

                // Zero-length starting buffers; ToJson grows them on first use.
                m_keysCopy = Array.CreateInstance(m_keyType, 0);
                m_valuesCopy = Array.CreateInstance(m_valType, 0);
            }

            public JToken ToJson(ObjT val)
            {
                if (val == null)
                {
                    return null;
                }

                JArray array = new JArray();

                // Any ObjT routed here implements IDictionary, so the null branch below only
                // guards direct use.
                IDictionary rawVal = val as IDictionary;

                // Similarly, since we don't have a common interface that holds both Keys and Values that's copiable, we can't unify dictionaries
                if (rawVal == null)
                {
                    return null;
                }

                // The key count also sizes the values buffer, because a dictionary has exactly one
                // value per key.
                int count = rawVal.Keys.Count;

                // Take the buffers for this call, so nested calls for the same type use their own
                Array keysCopy = m_keysCopy ?? Array.CreateInstance(m_keyType, 0);
                Array valuesCopy = m_valuesCopy ?? Array.CreateInstance(m_valType, 0);
                m_keysCopy = null;
                m_valuesCopy = null;

                // Copy cached part
                if (keysCopy.Length < rawVal.Keys.Count)
                {
                    keysCopy = Array.CreateInstance(m_keyType, count);
                }

                // Keys and values are copied separately and paired by index i. This relies on Keys
                // and Values enumerating in matching order, which Dictionary<TKey, TValue>
                // provides.
                rawVal.Keys.CopyTo(keysCopy, 0);

                if (valuesCopy.Length < rawVal.Values.Count)
                {
                    valuesCopy = Array.CreateInstance(m_valType, count);
                }

                rawVal.Values.CopyTo(valuesCopy, 0);

                // Write out elements
                for (int i = 0; i < count; i++)
                {
                    // Each entry becomes a two-element array [key, value], so {"a": 1} in a
                    // Dictionary<string, int> is written as [["a", 1]].
                    JArray curElem = new JArray();
                    if (keysCopy.GetValue(i) == null)
                    {
                        // A null key is written as JSON null so that the value stays at index 1 of
                        // the pair.
                        curElem.Add(null);
                    }
                    else
                    {
                        lock (SingleParamArr.SyncRoot)
                        {
                            SingleParamArr[0] = keysCopy.GetValue(i);
                            curElem.Add(m_keyToJsonFunc.Invoke(null, SingleParamArr) as JToken);
                        }
                    }

                    // A null value is also written as JSON null, keeping every pair at exactly two
                    // elements.
                    if (valuesCopy.GetValue(i) == null)
                    {
                        curElem.Add(null);
                    }
                    else
                    {
                        lock (SingleParamArr.SyncRoot)
                        {
                            SingleParamArr[0] = valuesCopy.GetValue(i);
                            curElem.Add(m_valToJsonFunc.Invoke(null, SingleParamArr) as JToken);
                        }
                    }

                    array.Add(curElem);
                }

                // Both possibly grown buffers are handed back for the next top-level call of this
                // type.
                m_keysCopy = keysCopy;
                m_valuesCopy = valuesCopy;
                return array;
            }

            public ObjT FromJson(JToken token)
            {
                // A missing token or a JSON null gives default(ObjT) instead of an empty
                // dictionary.
                if (token == null || token.Type == JTokenType.Null)
                {
                    return default(ObjT);
                }

                // Construct the dictionary
                IDictionary destArr = Activator.CreateInstance(m_dictType) as IDictionary;

                // Expects the [[key, value], ...] layout written by ToJson, where token[i] and
                // entry[0] and entry[1] index array positions.
                int count = token.Count();
                for (int i = 0; i < count; i++)
                {
                    JToken entry = token[i];
                    lock (SingleParamArr.SyncRoot)
                    {
                        SingleParamArr[0] = entry[0]; // Deserialize key
                        object key = m_keyFromJsonFunc.Invoke(null, SingleParamArr);
                        // An entry whose key deserializes to null is logged and dropped; the rest
                        // of the dictionary still loads.
                        if (key == null)
                        {
                            UnityEngine.Debug.LogError(string.Format("Couldn't find value associated to {0}. Skipped loading it", entry[0]));
                            continue;
                        }

                        // For Dictionary types, a duplicate key in the JSON makes the Add below
                        // throw, ending the whole load.
                        SingleParamArr[0] = entry[1]; // Deserialize value
                        object val = m_valFromJsonFunc.Invoke(null, SingleParamArr);

                        // Insert back
                        destArr.Add(key, val);
                    }
                }

                // Cast back
                return (ObjT)destArr;
            }

            /// <summary>
            /// Built eagerly, so the generic-argument and converter lookups run once per dictionary
            /// type.
            /// </summary>
            public static readonly IJsonSerializer<ObjT> Instance = new DictionarySerializer<ObjT>();

            private Type m_dictType;
            private Type m_keyType;
            private MethodInfo m_keyToJsonFunc;
            private MethodInfo m_keyFromJsonFunc;

            private Type m_valType;
            private MethodInfo m_valToJsonFunc;
            private MethodInfo m_valFromJsonFunc;

            private Array m_keysCopy;
            private Array m_valuesCopy;
        }

        private class ComplexTypeSerializer<ObjT> : IJsonSerializer<ObjT>
        {
            /// <summary>
            /// The field list comes from the shared cache. A type with no parseable fields is
            /// logged but still gets a serializer, and that serializer writes {} and reads an empty
            /// object.
            /// </summary>
            private ComplexTypeSerializer()
            {
                Type type = typeof(ObjT);
                m_fieldInfos = type.GetJsonParseableFields();

                if (m_fieldInfos.Count == 0)
                {
                    UnityEngine.Debug.LogError("Trying to serialize a " + type.FullName + " which has no parseable fields");
                }
            }

            public JToken ToJson(ObjT val)
            {
                if (val == null)
                {
                    return null;
                }

                JObject newJToken = new JObject();
                foreach (FieldInfo fieldInfo in m_fieldInfos)
                {
                    // CachedToJson picks the serializer from the field value's runtime type. That
                    // serializer is a ToJson<T> with its own catch, so a failing field is written
                    // as {} and the other fields are still written.
                    JToken jFieldVal = CachedToJson(fieldInfo.GetValue(val));
                    // The JSON property name is the C# field name, so renaming a field breaks
                    // reading of JSON saved earlier.
                    newJToken.Add(fieldInfo.Name, jFieldVal);
                }

                return newJToken;
            }

            public ObjT FromJson(JToken token)
            {
                if (token == null || token.Type == JTokenType.Null)
                {
                    return default(ObjT);
                }

                object val = ReflectionUtils.Construct(typeof(ObjT));
                foreach (FieldInfo fieldInfo in m_fieldInfos)
                {
                    // Fields with no property in the token keep whatever value construction gave
                    // them, so older JSON still loads after a field is added.
                    JToken memberToken = token[fieldInfo.Name];
                    if (memberToken != null)
                    {
                        // Reading uses the declared field type, while writing used the runtime
                        // type. A field declared as a base type is therefore read back as that
                        // base type.
                        object memberVal = CachedFromJson(fieldInfo.FieldType, memberToken);
                        fieldInfo.SetValue(val, memberVal);
                    }
                }

                return (ObjT)val;
            }

            /// <summary>
            /// Unlike FromJson, this fills an existing object and leaves absent fields untouched.
            /// The token must not be C# null, because its Type is read straight away.
            /// </summary>
            public void ApplyTo(ObjT target, JToken token)
            {
                if (token.Type == JTokenType.Null)
                {
                    return;
                }

                foreach (FieldInfo fieldInfo in m_fieldInfos)
                {
                    JToken memberToken = token[fieldInfo.Name];
                    if (memberToken != null)
                    {
                        object memberVal = CachedFromJson(fieldInfo.FieldType, memberToken);
                        fieldInfo.SetValue(target, memberVal);
                    }
                }
            }

            /// <summary>
            /// Also reached directly through PerFieldToJson, PerFieldFromJson and PerFieldApplyTo,
            /// which skip the selector.
            /// </summary>
            public static JsonSerializationUtils.ComplexTypeSerializer<ObjT> Instance = new JsonSerializationUtils.ComplexTypeSerializer<ObjT>();

            private List<FieldInfo> m_fieldInfos;
        }

        private class EnumSerializer<EnumT> : IJsonSerializer<EnumT>
        {
            private EnumSerializer()
            {
                m_enumType = typeof(EnumT);
            }

            public JToken ToJson(EnumT val)
            {
                // Enums are stored by member name, not by numeric value, so reordering members
                // keeps old JSON readable.
                return System.Enum.GetName(m_enumType, val);
            }

            public EnumT FromJson(JToken token)
            {
                // Enum.Parse throws on a name the enum does not define, unlike
                // CustomEnumSerializer, which falls back to default.
                return (EnumT)System.Enum.Parse(typeof(EnumT), token.Value<string>());
            }

            public static IJsonSerializer<EnumT> Instance = new EnumSerializer<EnumT>();

            private Type m_enumType;
        }

        private class CustomEnumSerializer<EnumT> : IJsonSerializer<EnumT> where EnumT : CustomEnum<EnumT>
        {
            private CustomEnumSerializer()
            {
                m_enumType = typeof(EnumT);
            }

            public JToken ToJson(EnumT val)
            {
                // Custom enums are written as the string returned by GetName.
                return val.GetName();
            }

            public EnumT FromJson(JToken token)
            {
                EnumT outEnum;
                // An unknown name makes TryToCast fail, and the result is default(EnumT), which is
                // null for a class, rather than an exception.
                if (CustomEnum<EnumT>.TryToCast(token.Value<string>(), out outEnum))
                {
                    return outEnum;
                }
                else
                {
                    return default(EnumT);
                }
            }

            public static IJsonSerializer<EnumT> Instance = new CustomEnumSerializer<EnumT>();

            private Type m_enumType;
        }

        private class DateTimeSerializer : IJsonSerializer<DateTime>
        {
            /// <summary>
            /// Written with the invariant culture, so the text does not depend on the machine's
            /// locale; it is read back through ParseInvariantUtils with DateTimeStyles.None.
            /// </summary>
            public JToken ToJson(DateTime val) => val.ToString(System.Globalization.CultureInfo.InvariantCulture);

            public DateTime FromJson(JToken token) => ParseInvariantUtils.ParseDateTime(token.Value<string>(), System.Globalization.DateTimeStyles.None);
        }

        private class QuaternionSerializer : IJsonSerializer<Quaternion>
        {
            /// <summary>
            /// Components are written in x, y, z, w order, so Quaternion.identity becomes [0, 0, 0,
            /// 1].
            /// </summary>
            public JToken ToJson(Quaternion val) => new JArray()
            {
                val.x,
                val.y,
                val.z,
                val.w
            };

            /// <summary>
            /// Reads indices 0 to 3 back into x, y, z, w, matching the order written by ToJson.
            /// </summary>
            public Quaternion FromJson(JToken token) => new Quaternion(token[0].Value<float>(), token[1].Value<float>(), token[2].Value<float>(), token[3].Value<float>());
        }

        private class Vector4Serializer : IJsonSerializer<Vector4>
        {
            /// <summary>
            /// Same four-element [x, y, z, w] layout as the quaternion format.
            /// </summary>
            public JToken ToJson(Vector4 val) => new JArray()
            {
                val.x,
                val.y,
                val.z,
                val.w
            };

            public Vector4 FromJson(JToken token) => new Vector4(token[0].Value<float>(), token[1].Value<float>(), token[2].Value<float>(), token[3].Value<float>());
        }

        private class Vector3Serializer : IJsonSerializer<Vector3>
        {
            /// <summary>
            /// Written as a three-element array, so Vector3(1, 2, 3) becomes [1, 2, 3].
            /// </summary>
            public JToken ToJson(Vector3 val) => new JArray()
            {
                val.x,
                val.y,
                val.z
            };

            /// <summary>
            /// Reads positions 0, 1 and 2 as floats, mirroring the order written above.
            /// </summary>
            public Vector3 FromJson(JToken token) => new Vector3(token[0].Value<float>(), token[1].Value<float>(), token[2].Value<float>());
        }

        private class Vector2Serializer : IJsonSerializer<Vector2>
        {
            public JToken ToJson(Vector2 val) => new JArray()
            {
                val.x,
                val.y
            };

            /// <summary>
            /// Reads exactly two array positions; any extra entries are ignored.
            /// </summary>
            public Vector2 FromJson(JToken token) => new Vector2(token[0].Value<float>(), token[1].Value<float>());
        }

        private class BoolSerializer : IJsonSerializer<bool>
        {
            /// <summary>
            /// Primitive values rely on Newtonsoft's implicit conversions to JValue, so they are
            /// written as plain JSON literals.
            /// </summary>
            public JToken ToJson(bool val) => val;

            public bool FromJson(JToken token) => token.Value<bool>();
        }

        private class IntSerializer : IJsonSerializer<int>
        {
            public JToken ToJson(int val) => val;

            public int FromJson(JToken token) => token.Value<int>();
        }

        private class UintSerializer : IJsonSerializer<uint>
        {
            public JToken ToJson(uint val) => val;

            public uint FromJson(JToken token) => token.Value<uint>();
        }

        private class FloatSerializer : IJsonSerializer<float>
        {
            public JToken ToJson(float val) => val;

            public float FromJson(JToken token) => token.Value<float>();
        }

        private class DoubleSerializer : IJsonSerializer<double>
        {
            public JToken ToJson(double val) => val;

            public double FromJson(JToken token) => token.Value<double>();
        }

        private class StringSerializer : IJsonSerializer<string>
        {
            public JToken ToJson(string val) => val;

            /// <summary>
            /// A JSON null token gives a null string.
            /// </summary>
            public string FromJson(JToken token) => token.Value<string>();
        }

        private class GuidSerializer : IJsonSerializer<Guid>
        {
            /// <summary>
            /// Guid.ToString() with no format gives the 36-character hyphenated form, which
            /// Guid.Parse below accepts.
            /// </summary>
            public JToken ToJson(Guid val) => val.ToString();

            public Guid FromJson(JToken token) => Guid.Parse(token.Value<string>());
        }

        /// <summary>
        /// Looked up by exact Type before any other rule in JsonSerializerSelector. Only these
        /// twelve types use the hand-written converters, and a type not listed here falls through
        /// to the later checks.
        /// </summary>
        private static Dictionary<Type, object> BaseTypeSerializers = new Dictionary<Type, object>()
        {
            {typeof(bool), new JsonSerializationUtils.BoolSerializer() },
            {typeof(int), new JsonSerializationUtils.IntSerializer() },
            {typeof(uint), new JsonSerializationUtils.UintSerializer() },
            {typeof(float), new JsonSerializationUtils.FloatSerializer() },
            {typeof(double), new JsonSerializationUtils.DoubleSerializer() },
            {typeof(string), new JsonSerializationUtils.StringSerializer() },
            { typeof(Vector2), new JsonSerializationUtils.Vector2Serializer() },
            { typeof(Vector3), new JsonSerializationUtils.Vector3Serializer() },
            { typeof(Vector4), new JsonSerializationUtils.Vector4Serializer() },
            { typeof(Quaternion), new JsonSerializationUtils.QuaternionSerializer() },
            { typeof(DateTime), new JsonSerializationUtils.DateTimeSerializer() },
            { typeof(Guid), new JsonSerializationUtils.GuidSerializer() }
            };

        #endregion
    }
}

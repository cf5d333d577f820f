/*
 * Defines the typed runtime parameters. A factory picks a parameter class for a value,
 * BaseParameter<T> holds the value, and subclasses decide how two parameters compare and which
 * DynamicCondition comparison modes they accept. ParameterData wraps one parameter for Unity
 * serialization by storing its type name and a Newtonsoft JSON copy, and rebuilds the object from
 * them after deserialization. Each Evaluate override casts the other parameter straight to its own
 * class, so both sides must be the same class.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Assets.Code.Utils;
using Newtonsoft.Json;

namespace Assets.Code.CommonLogic
{
    public static class DynamicParameterFactory
    {
        /// <summary>
        /// Called with an int, string, uint, float or bool and no explicit type argument, C# picks
        /// the matching non-generic overload below. So CreateParameter(5) yields an IntParameter,
        /// while CreateParameter&lt;int&gt;(5) forces this method and yields a plain
        /// BaseParameter&lt;int&gt;.
        /// </summary>
        public static IDynamicParameter CreateParameter<T>(T value)
        {
            if (typeof(T).IsEnum)
            {
                // CreateEnumParameter needs T constrained to Enum, which this unconstrained T
                // cannot satisfy at compile time, so it is found and called through reflection.
                return ReflectionUtils
                    .GetGenericMethodByName(typeof(DynamicParameterFactory), "CreateEnumParameter", true, typeof(T))
                    .Invoke(null, new object[] { value }) as IDynamicParameter;
            }

            var newParam = new BaseParameter<T>();
            newParam.SetValue(value);
            return newParam;
        }

        private static IDynamicParameter CreateEnumParameter<T>(T value)
            where T : System.Enum
        {
            var newParam = new EnumParameter<T>();
            newParam.SetValue(value);
            return newParam;
        }

        public static IDynamicParameter CreateParameter(string value)
        {
            var newParam = new StringParameter();
            newParam.SetValue(value);
            return newParam;
        }

        public static IDynamicParameter CreateParameter(int value)
        {
            var newParam = new IntParameter();
            newParam.SetValue(value);
            return newParam;
        }

        public static IDynamicParameter CreateParameter(uint value)
        {
            var newParam = new UintParameter();
            newParam.SetValue(value);
            return newParam;
        }

        public static IDynamicParameter CreateParameter(float value)
        {
            var newParam = new FloatParameter();
            newParam.SetValue(value);
            return newParam;
        }

        public static IDynamicParameter CreateParameter(bool value)
        {
            var newParam = new BoolParameter();
            newParam.SetValue(value);
            return newParam;
        }
    }

    public class BaseParameter<T> : IDynamicParameter
    {
        /// <summary>
        /// These are flags combined with bitwise OR, and SupportsComparisonMode accepts any mode
        /// that shares a bit with them. Each subclass that declares a field of this name hides this
        /// one and reads its own copy.
        /// </summary>
        static DynamicCondition.ComparisonMode SUPPORTED_COMPARISIONMODE = DynamicCondition.ComparisonMode.Equals |
                                                                           DynamicCondition.ComparisonMode.NotEqual;

        public string Name { get; set; }

        public void SetValue(object value)
        {
            // The boxed value is cast to T: a value of another type throws InvalidCastException,
            // and null throws when T is a value type.
            m_CurrentValue = (T)value;
        }

        /// <summary>
        /// JsonProperty lets Newtonsoft write this protected field as currentValue, next to the
        /// public Name property.
        /// </summary>
        [JsonProperty(PropertyName = "currentValue")]
        protected T m_CurrentValue;

        public object GetValue()
        {
            return m_CurrentValue;
        }

        public override string ToString()
        {
            return m_CurrentValue?.ToString();
        }

        public Type ValueType => typeof(T);

        virtual public int Evaluate(IDynamicParameter value, IParameterSource parameterSource)
        {
            // Only a T that implements IComparable<T> is ordered; for any other T the method
            // returns 0.
            if (typeof(IComparable<T>).IsAssignableFrom(typeof(T)))
            {
                // value must be a BaseParameter<T>. The result compares this value to the other,
                // so 3 against 5 gives a negative number.
                var parameter = value as BaseParameter<T>;

                return (m_CurrentValue as IComparable<T>).CompareTo(parameter.m_CurrentValue);
            }

            return 0;
        }

        public virtual bool SupportsComparisonMode(DynamicCondition.ComparisonMode mode)
        {
            return (SUPPORTED_COMPARISIONMODE & mode) != 0;
        }
    }

    public class EnumParameter<T> : BaseParameter<T>
        where T : System.Enum
    {
        static DynamicCondition.ComparisonMode SUPPORTED_COMPARISIONMODE = DynamicCondition.ComparisonMode.Equals |
                                                                           DynamicCondition.ComparisonMode.NotEqual;

        public override int Evaluate(IDynamicParameter value, IParameterSource parameterSource)
        {
            // Compares the other value to this one: with this set to A and the other to B, where A
            // is declared before B, the result is positive.
            var parameter = (EnumParameter<T>)value;

            return parameter.m_CurrentValue.CompareTo(m_CurrentValue);
        }

        public override bool SupportsComparisonMode(DynamicCondition.ComparisonMode mode)
        {
            return (SUPPORTED_COMPARISIONMODE & mode) != 0;
        }
    }

    public class StringParameter : BaseParameter<string>
    {
        static DynamicCondition.ComparisonMode SUPPORTED_COMPARISIONMODE = DynamicCondition.ComparisonMode.Equals |
                                                                           DynamicCondition.ComparisonMode.NotEqual;

        override public int Evaluate(IDynamicParameter otherParameter, IParameterSource parameterSource)
        {
            var parameter = (StringParameter)otherParameter;
            // string.Compare is culture-sensitive and sorts null before any string. Two nulls
            // compare equal.
            return string.Compare(m_CurrentValue, parameter.m_CurrentValue);
        }

        override public bool SupportsComparisonMode(DynamicCondition.ComparisonMode mode)
        {
            return (mode & SUPPORTED_COMPARISIONMODE) != 0;
        }
    }

    public class IntParameter : BaseParameter<int>
    {
        override public int Evaluate(IDynamicParameter otherParameter, IParameterSource parameterSource)
        {
            var parameter = (IntParameter)otherParameter;
            // Returns 1 when the other value is larger: this 3 against other 5 gives 1, and 5
            // against 3 gives -1.
            if (parameter.m_CurrentValue > m_CurrentValue)
            {
                return 1;
            }
            else if (parameter.m_CurrentValue < m_CurrentValue)
            {
                return -1;
            }

            return 0;
        }

        override public bool SupportsComparisonMode(DynamicCondition.ComparisonMode mode)
        {
            // Ordered numbers accept every comparison mode.
            return true;
        }
    }

    public class UintParameter : BaseParameter<uint>
    {
        override public int Evaluate(IDynamicParameter otherParameter, IParameterSource parameterSource)
        {
            // Uses the same sign rule as IntParameter.
            var parameter = (UintParameter)otherParameter;
            if (parameter.m_CurrentValue > m_CurrentValue)
            {
                return 1;
            }
            else if (parameter.m_CurrentValue < m_CurrentValue)
            {
                return -1;
            }

            return 0;
        }

        override public bool SupportsComparisonMode(DynamicCondition.ComparisonMode mode)
        {
            return true;
        }
    }

    public class FloatParameter : BaseParameter<float>
    {
        override public int Evaluate(IDynamicParameter otherParameter, IParameterSource parameterSource)
        {
            var parameter = (FloatParameter)otherParameter;
            // Any comparison with NaN is false, so a NaN on either side returns 0.
            if (parameter.m_CurrentValue > m_CurrentValue)
            {
                return 1;
            }
            else if (parameter.m_CurrentValue < m_CurrentValue)
            {
                return -1;
            }

            return 0;
        }

        override public bool SupportsComparisonMode(DynamicCondition.ComparisonMode mode)
        {
            return true;
        }
    }

    public class BoolParameter : BaseParameter<bool>
    {
        static DynamicCondition.ComparisonMode SUPPORTED_COMPARISIONMODE = DynamicCondition.ComparisonMode.Equals |
                                                                           DynamicCondition.ComparisonMode.NotEqual;

        override public int Evaluate(IDynamicParameter otherParameter, IParameterSource parameterSource)
        {
            var parameter = (BoolParameter)otherParameter;
            // Any difference returns -1 and equality returns 0, which is why only Equals and
            // NotEqual are accepted.
            if (parameter.m_CurrentValue != m_CurrentValue)
            {
                return -1;
            }

            return 0;
        }

        override public bool SupportsComparisonMode(DynamicCondition.ComparisonMode mode)
        {
            return (mode & SUPPORTED_COMPARISIONMODE) != 0;
        }
    }

    /// <summary>
    /// Unity property attribute that only records an interface type, for whatever reads it from a
    /// field's attributes.
    /// </summary>
    public class InterfaceReferenceAttribute : PropertyAttribute
    {
        public Type InterfaceType { get; private set; }
        public InterfaceReferenceAttribute(Type interfaceType)
        {
            InterfaceType = interfaceType;
        }
    }

    [Serializable]
    public class ParameterData: ISerializationCallbackReceiver
    {
        /// <summary>
        /// Both Ignore settings drop members that are null or equal to their type's default. So an
        /// IntParameter named Health with value 0 is written with Name only, and reading it back
        /// leaves the value at 0.
        /// </summary>
        static Newtonsoft.Json.JsonSerializerSettings SETTINGS_JSONSERIALIZER = new Newtonsoft.Json.JsonSerializerSettings()
        {
            NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
            DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore,
        };

        public enum ParameterScope
        {
            STORY, RUN, PROFILE
        }

        /// <summary>
        /// Unity does not serialize this field. m_ParameterTypeName and m_ParameterJson carry it
        /// across serialization.
        /// </summary>
        protected IDynamicParameter m_Parameter;

        [SerializeField] protected string m_ParameterTypeName;

        [SerializeField] protected string m_ParameterJson;

        [SerializeField] protected ParameterScope m_ParameterScope;

        bool m_checksIsDirty = false;
        bool m_IsDirty = false;

        #region Properties

        ////////////////////////////////////////////////////////////////////////// Properties

        // What is the value of the parameter?
        public IDynamicParameter Parameter
        {
            get{ return m_Parameter; }
        }

        public ParameterScope Scope
        {
            get { return m_ParameterScope; }
            set { m_ParameterScope = value; }
        }
        #endregion


        #region Constructors

        public ParameterData(IDynamicParameter parameter)
        {
            m_Parameter = parameter;
            // FullName carries no assembly name, and that string is what OnAfterDeserialize passes
            // to Type.GetType.
            m_ParameterTypeName = parameter.GetType().FullName;
        }

        public void OnBeforeSerialize()
        {
            if (m_Parameter != null)
            {
                // While m_checksIsDirty is false this condition always holds, so the JSON is
                // rewritten on every serialize.
                if (!m_checksIsDirty || m_IsDirty)
                {
                    m_ParameterJson = JsonConvert.SerializeObject(m_Parameter, SETTINGS_JSONSERIALIZER);
                    m_IsDirty = false;
                }
            }
        }

        public void OnAfterDeserialize()
        {
            // Given a name without an assembly, Type.GetType searches only the calling assembly
            // and the core library, and returns null instead of throwing.
            Type deserializedType = Type.GetType(m_ParameterTypeName);
            if (deserializedType == null)
            {
                Debug.LogError("Could not find type: " + m_ParameterTypeName);
                // When the type is unknown, m_Parameter is left as it was.
                return;
            }

            if (!String.IsNullOrEmpty(m_ParameterJson))
            {
                if (deserializedType != null)
                {
                    m_Parameter = (IDynamicParameter)JsonConvert.DeserializeObject(m_ParameterJson, deserializedType, SETTINGS_JSONSERIALIZER);
                }
            }
            else
            {
                // With empty JSON, a fresh instance is made with its default value and no name.
                // The type needs a public parameterless constructor, or ctor is null.
                ConstructorInfo ctor = deserializedType.GetConstructor(new Type[0]);
                m_Parameter = ctor.Invoke(new object[0]) as IDynamicParameter;
            }
        }

        #endregion
    }
}

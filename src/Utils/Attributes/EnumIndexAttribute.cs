using System;

namespace Assets.Code.Utils.Attributes
{
    /// <summary>
    /// Names an enum value by a fixed string, so the name survives renaming the value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumIndexAttribute : Attribute
    {
        public readonly string m_Name;

        public EnumIndexAttribute(string name)
        {
            m_Name = name;
        }
    }
}

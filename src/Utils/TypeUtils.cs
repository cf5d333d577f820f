/*
 * Type inspection helpers: a numeric check by TypeCode, short and split forms of a type's ToString
 * text, and an interface check.
 */
using System;

namespace Assets.Code.Utils
{
	public static class TypeUtils
	{
		public static bool IsNumericType(this object obj)
		{
			return obj != null && obj.GetType().IsNumericType();
		}

		public static bool IsNumericType(this Type type)
		{
			// Enums report their underlying type's code and so count as numeric. Nullable types,
			// char and bool do not.
			TypeCode typeCode = Type.GetTypeCode(type);
			switch (typeCode)
			{
				case TypeCode.Byte:
				case TypeCode.SByte:
				case TypeCode.UInt16:
				case TypeCode.UInt32:
				case TypeCode.UInt64:
				case TypeCode.Int16:
				case TypeCode.Int32:
				case TypeCode.Int64:
				case TypeCode.Decimal:
				case TypeCode.Double:
				case TypeCode.Single:
					return true;

				default:
					return false;
			}
		}

		public static string GetLastString(this Type type)
		{
			string typeString = type.ToString();
			// For "System.String", the last period is at 6, plus one gives 7, leaving "String".
			// With no period the sum is 0 and the whole text stays.
			int lastPeriod = typeString.LastIndexOf('.') + 1;
			return typeString.Remove(0, lastPeriod);
		}
		public static string[] GetSeperatedStrings(this Type type)
		{
			return type.ToString().Split('.');
		}

		public static bool GetDoesImplementInterface(this Type type, Type interfaceType)
		{
			if (type == interfaceType)
				return true;

			return ArrayUtils.Contains(type.GetInterfaces(), interfaceType);
		}
	}
}

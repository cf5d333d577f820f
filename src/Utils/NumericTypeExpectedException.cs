/*
 * Exception with optional message and inner exception; the protected constructor rebuilds it from
 * serialized data, as a [Serializable] exception needs.
 */
using System;
using System.Runtime.Serialization;

namespace Assets.Code.Utils
{
	[Serializable]
	public class NumericTypeExpectedException : Exception
	{
		public NumericTypeExpectedException() { }

 		public NumericTypeExpectedException(string message) : base(message) { }

 		public NumericTypeExpectedException(string message, Exception inner) : base(message, inner) { }

 		protected NumericTypeExpectedException(
		 		SerializationInfo info,
		 		StreamingContext context) : base(info, context) { }
	}
}

/*
 * String-named custom enum whose only value here is CANDLES. The private constructor limits the
 * values to the declared static fields.
 */
using System;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Profile
{
	public class ProfileValueType : CustomEnum<ProfileValueType>
	{
		[StaticInitializer]
		public static ProfileValueType CANDLES = new ProfileValueType("CANDLES".ToLowerInvariant());

		ProfileValueType(string name) : base(name)
		{
		}
	}
}

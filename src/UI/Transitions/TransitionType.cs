/*
 * Defines the scene transition kinds as named CustomEnum instances, used as the exit and enter
 * halves of SceneTransition. The private constructor limits the values to the static fields
 * declared here.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.UI.Transitions
{
	public class TransitionType : CustomEnum<TransitionType>
	{
		[StaticInitializer]
		public static readonly TransitionType FADE = new TransitionType("FADE");

		public static readonly TransitionType LEFT_TO_RIGHT = new TransitionType("LEFT_TO_RIGHT");

		public static readonly TransitionType RIGHT_TO_LEFT = new TransitionType("RIGHT_TO_LEFT");

		public static readonly TransitionType TOP_TO_BOTTOM = new TransitionType("TOP_TO_BOTTOM");

		public static readonly TransitionType BOTTOM_TO_TOP = new TransitionType("BOTTOM_TO_TOP");

		public static readonly TransitionType SKIP = new TransitionType("SKIP");

		public static readonly TransitionType MANUAL = new TransitionType("MANUAL");

		/// <summary>
		/// SIZE is built with a null name, unlike every other value.
		/// </summary>
		public static readonly TransitionType SIZE = new TransitionType(null);

		private TransitionType(string name)
			: base(name)
		{
		}
	}
}

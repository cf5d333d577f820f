/*
 * Defines four bark display kinds as instances of a custom enum base. Each instance's name is the
 * lowercase form of its field name, and COUNT defers to the base class's instance count.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Bark
{
   public class BarkDisplayType : CustomEnum<BarkDisplayType>
{
    public static int COUNT { get { return GetInstanceCount(); } }
[StaticInitializer]
public static readonly BarkDisplayType NEUTRAL = new BarkDisplayType("NEUTRAL".ToLowerInvariant());

public static readonly BarkDisplayType POSITIVE = new BarkDisplayType("POSITIVE".ToLowerInvariant());
      public static readonly BarkDisplayType NEGATIVE = new BarkDisplayType("NEGATIVE".ToLowerInvariant());
      public static readonly BarkDisplayType QUEST_POSITIVE = new BarkDisplayType("QUEST_POSITIVE".ToLowerInvariant());

      /// <summary>
      /// The constructor is private, so the static fields above are the only instances.
      /// </summary>
      private BarkDisplayType(string name) : base(name) {
      }
   }
}

/*
 * A closed set of three progress kinds used by achievement definitions. Each value carries its own
 * name in lower case, and the private constructor means no values exist beyond these static
 * fields.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Achievements
{
    public class AchievementProgressType : CustomEnum<AchievementProgressType>
    {
        [StaticInitializer]
        public static readonly AchievementProgressType NONE;
        public static readonly AchievementProgressType INT;
        public static readonly AchievementProgressType FLOAT;

        static AchievementProgressType()
        {
            NONE = new AchievementProgressType(nameof(NONE).ToLowerInvariant());
            INT = new AchievementProgressType(nameof(INT).ToLowerInvariant());
            FLOAT = new AchievementProgressType(nameof(FLOAT).ToLowerInvariant());
        }

        private AchievementProgressType(string name) : base(name) { }
    }
}

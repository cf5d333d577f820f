/*
 * Fixed set of intersection states built on CustomEnum: enter, slow down, choice selected, choice
 * result and exit. Each state is named by its lowercased identifier, such as "slow_down". The
 * private constructor allows no other instances.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Map
{
    public class IntersectionState : CustomEnum<IntersectionState>
    {
        [StaticInitializer]
        public static readonly IntersectionState ENTER = new IntersectionState(nameof(ENTER).ToLowerInvariant());
        public static readonly IntersectionState SLOW_DOWN = new IntersectionState(nameof(SLOW_DOWN).ToLowerInvariant());
        public static readonly IntersectionState CHOICE_SELECTED = new IntersectionState(nameof(CHOICE_SELECTED).ToLowerInvariant());
        public static readonly IntersectionState CHOICE_RESULT = new IntersectionState(nameof(CHOICE_RESULT).ToLowerInvariant());
        public static readonly IntersectionState EXIT = new IntersectionState(nameof(EXIT).ToLowerInvariant());

        private IntersectionState(string name) : base(name) { }
    }
}

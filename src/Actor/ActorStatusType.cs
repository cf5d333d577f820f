/*
 * Custom enum of actor statuses, holding the single deaths_door instance; COUNT returns the number
 * of instances the base reports.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Actor
{
    public class ActorStatusType : CustomEnum<ActorStatusType>
    {
        [StaticInitializer] public static readonly ActorStatusType DEATHS_DOOR = new ActorStatusType("deaths_door");

        public static int COUNT => GetInstanceCount();

        private ActorStatusType(string name)
            : base(name)
        {
        }
    }
}

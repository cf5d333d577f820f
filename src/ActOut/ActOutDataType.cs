/*
 * Declares the kinds of data an act out carries as named CustomEnum instances; COUNT reads the
 * instance count at call time, three as declared here.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.ActOut
{
public class ActOutDataType : CustomEnum<ActOutDataType>
{
    public static int COUNT => CustomEnum<ActOutDataType>.GetInstanceCount();

    private ActOutDataType(string name) : base(name) {}

    [StaticInitializer]
    public static readonly ActOutDataType SKILL = new ActOutDataType("skill");
    public static readonly ActOutDataType STORY_CHOICE = new ActOutDataType("story_choice");
    public static readonly ActOutDataType REST_ITEM = new ActOutDataType("rest_item");
}

}

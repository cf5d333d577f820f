/*
 * String-named enumeration of the two kinds a table option can have, a direct unlock or a nested
 * sub-table, matched from the option's type text.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Unlock
{
    public class UnlockDefinitionOptionType : CustomEnum<UnlockDefinitionOptionType>
    {
        [StaticInitializer]
        public static readonly UnlockDefinitionOptionType UNLOCK = new UnlockDefinitionOptionType("unlock");
        
        public static readonly UnlockDefinitionOptionType SUB_TABLE = new UnlockDefinitionOptionType("sub_table");

        public UnlockDefinitionOptionType(string name) : base(name) {}
    }
}

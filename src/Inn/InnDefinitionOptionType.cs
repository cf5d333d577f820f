/*
 * Names the two kinds of InnDefinitionOption row, matched by their text names inn and sub_table
 * when a row's type string is cast.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Inn {
    public class InnDefinitionOptionType : CustomEnum<InnDefinitionOptionType> {
        [StaticInitializer] public static readonly InnDefinitionOptionType INN = new InnDefinitionOptionType("inn");
        public static readonly InnDefinitionOptionType SUB_TABLE = new InnDefinitionOptionType("sub_table");

        public InnDefinitionOptionType(string name) : base(name) { }
    }
}

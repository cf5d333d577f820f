/*
 * Save scheme choice of OLD, NEW or BOTH, plus an assembly-internal enum naming parent or child.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Assets.Code.Utils.Serialization
{
    public enum RunSaveFileScheme
    {
        OLD,
        NEW,
        BOTH
    }
    enum PolymorphismEnum
    {
        PARENT,
        CHILD
    }
}

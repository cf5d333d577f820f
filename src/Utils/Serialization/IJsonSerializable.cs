/*
 * Converts an object to a Newtonsoft JToken.
 */
using Newtonsoft.Json.Linq;

namespace Assets.Code.Utils.Serialization
{
    public interface IJsonSerializable
    {
        public JToken ToJson();
    }
}

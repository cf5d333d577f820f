/*
 * Saves to a JToken and loads back from a JObject.
 */
using Newtonsoft.Json.Linq;

namespace Assets.Code.Utils.Serialization
{
    public interface IRunSaveFileTarget
    {
        JToken SaveToJson();
        void LoadFromJson(JObject data);
    }
}

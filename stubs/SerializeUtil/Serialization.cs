// Stand-in for the maker's utility library: JSON serialization base (SerializeUtil.Serialization).
using Newtonsoft.Json;

namespace Evritra.VantageService.Utilities.SerializeUtil
{
    public abstract class Serialization<T> where T : class
    {
        /// <summary>
        /// Deserializes json into T with Newtonsoft.Json; null for null or "null" input. Malformed
        /// JSON throws as JsonConvert does.
        /// </summary>
        public static T DeserializeFromJson(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}

/*
 * JSON model of a theme with five string settings, each mapped to a lower-case JSON name by
 * JsonProperty, deriving from Serialization<VantageCustomizedTheme>.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;


namespace GarneVel.CleanYourDevice.Utilities
{
    public sealed class VantageCustomizedTheme : Serialization<VantageCustomizedTheme>
    {
        [JsonProperty("direction")]
        public string direction { get; set; }

        [JsonProperty("mode")]
        public string mode { get; set; }

        [JsonProperty("colorSchemes")]
        public string colorSchemes { get; set; }

        [JsonProperty("shape")]
        public string shape { get; set; }

        [JsonProperty("typography")]
        public string typography { get; set; }
    }
}

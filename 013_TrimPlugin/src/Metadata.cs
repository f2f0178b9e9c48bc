/*
 * Holds one entry of the parameter metadata JSON array. Each property is bound by its JsonProperty
 * attribute to a lower-camel key, and a key that is absent from an entry leaves its property null
 * or zero.
 */
using Newtonsoft.Json;
using System;

namespace TrimPlugin
{
    internal class Metadata
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "default")]
        public float Default { get; set; }

        [JsonProperty(PropertyName = "group")]
        public string Group { get; set; }

        [JsonProperty(PropertyName = "shortDesc")]
        public string ShortDesc { get; set; }

        [JsonProperty(PropertyName = "longDesc")]
        public string LongDesc { get; set; }

        [JsonProperty(PropertyName = "units")]
        public string Units { get; set; }

        /// <summary>
        /// Min and max are floats, so integer limits written in the JSON bind here as well.
        /// </summary>
        [JsonProperty(PropertyName = "min")]
        public float MinValue { get; set; }

        [JsonProperty(PropertyName = "max")]
        public float MaxValue { get; set; }

        [JsonProperty(PropertyName = "decimalPlaces")]
        public int DecimalPlaces { get; set; }

    }
}

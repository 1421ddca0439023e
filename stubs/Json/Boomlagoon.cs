// Stand-in for Boomlagoon JSON (Boomlagoon.JSON), handing on to Newtonsoft.Json. The game only names
// the namespace (PhotonManager.cs); JSONObject parses an object, reads its strings and numbers, writes it.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Boomlagoon.JSON
{
    public class JSONObject
    {
        private readonly JObject values;

        private JSONObject(JObject values)
        {
            this.values = values;
        }

        /// <summary>The object that the text holds, or null when it is not a JSON object.</summary>
        public static JSONObject Parse(string json)
        {
            try
            {
                var obj = JToken.Parse(json) as JObject;
                return obj == null ? null : new JSONObject(obj);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public bool ContainsKey(string key)
        {
            return values.ContainsKey(key);
        }

        public string GetString(string key)
        {
            return (string)values[key];
        }

        public double GetNumber(string key)
        {
            return (double)values[key];
        }

        public override string ToString()
        {
            return values.ToString(Formatting.None);
        }
    }
}

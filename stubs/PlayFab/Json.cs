// Stand-in for the PlayFab client SDK (PlayFab.Json): its JSON helpers, handing on to Newtonsoft.Json.
// Objects read into an `object` place become JsonObject, arrays List<object> (JsonArray), whole numbers
// long, others double, strings stay strings (dates are not parsed).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace PlayFab.Json
{
    public class JsonObject : Dictionary<string, object>
    {
        public override string ToString()
        {
            return JsonWrapper.SerializeObject(this);
        }
    }

    public class JsonArray : List<object>
    {
        public override string ToString()
        {
            return JsonWrapper.SerializeObject(this);
        }
    }

    public static class JsonWrapper
    {
        internal static readonly JsonSerializerSettings WriteSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new StringEnumConverter() }
        };

        internal static readonly JsonSerializerSettings ReadSettings = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None,
            Converters = { new PlainObjectConverter(), new StringEnumConverter() }
        };

        public static string SerializeObject(object obj)
        {
            return JsonConvert.SerializeObject(obj, WriteSettings);
        }

        public static T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, ReadSettings);
        }

        public static object DeserializeObject(string json)
        {
            return JsonConvert.DeserializeObject<object>(json, ReadSettings);
        }

        private class PlainObjectConverter : JsonConverter
        {
            public override bool CanWrite
            {
                get { return false; }
            }

            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(object);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return ToPlain(JToken.ReadFrom(reader));
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }

            private static object ToPlain(JToken token)
            {
                switch (token.Type)
                {
                    case JTokenType.Object:
                        var obj = new JsonObject();
                        foreach (var property in (JObject)token)
                        {
                            obj[property.Key] = ToPlain(property.Value);
                        }
                        return obj;
                    case JTokenType.Array:
                        var array = new JsonArray();
                        foreach (var item in token)
                        {
                            array.Add(ToPlain(item));
                        }
                        return array;
                    case JTokenType.Null:
                    case JTokenType.Undefined:
                        return null;
                    default:
                        return ((JValue)token).Value;
                }
            }
        }
    }
}

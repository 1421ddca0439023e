// Stand-in for the Photon client SDK's serialization (ExitGames.Client.Photon): the values of
// operations and events travel as JSON between the client stand-in and the stand-in server, each
// value tagged with its .NET type so that it arrives as the same type.
//
// A value is null or [tag, payload]. Tags: z bool, b byte, h short, i int, l long, f float,
// d double, s string, o any value (the payload is itself [tag, payload]), H Hashtable
// (payload: [[key, value], ...] with both tagged), "[" + T an array of T (payload: the elements'
// payloads; "[b" is base64), "{" + K + V a Dictionary<K, V> (payload: [[key, value], ...]).
// A message is {"op", "params"} (request), {"op", "returnCode", "debugMessage", "params"}
// (response) or {"code", "params"} (event); params maps the byte code to a tagged value.
// The stand-in server (stubs/Server) reads and writes through this same class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ExitGames.Client.Photon
{
    /// <summary>
    /// Converts values to JSON tokens that carry their .NET type, and back, and packs operation
    /// requests, responses and events as JSON text; the Photon SDK sends these in its own binary
    /// protocol instead. Write and Read handle one value as [tag, payload]. WritePayload and
    /// ReadPayload recurse using the type decoded from the tag, so array elements and dictionary
    /// entries carry a tag of their own only when that type is object. Tag and TypeOf turn types
    /// into tags and back. Any type outside the list throws, while the SDK also accepts types
    /// registered with it as custom types.
    /// </summary>
    public static class PhotonWire
    {
        public static string Tag(Type type)
        {
            if (type == typeof(object)) return "o";
            if (type == typeof(bool)) return "z";
            if (type == typeof(byte)) return "b";
            if (type == typeof(short)) return "h";
            if (type == typeof(int)) return "i";
            if (type == typeof(long)) return "l";
            if (type == typeof(float)) return "f";
            if (type == typeof(double)) return "d";
            if (type == typeof(string)) return "s";
            if (type == typeof(Hashtable)) return "H";
            if (type.IsArray && type.GetArrayRank() == 1)
            {
                return "[" + Tag(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                Type[] arguments = type.GetGenericArguments();
                return "{" + Tag(arguments[0]) + Tag(arguments[1]);
            }
            throw new InvalidOperationException("Photon cannot serialize a value of type " + type);
        }

        public static Type TypeOf(string tag, ref int position)
        {
            char c = tag[position++];
            switch (c)
            {
                case 'o': return typeof(object);
                case 'z': return typeof(bool);
                case 'b': return typeof(byte);
                case 'h': return typeof(short);
                case 'i': return typeof(int);
                case 'l': return typeof(long);
                case 'f': return typeof(float);
                case 'd': return typeof(double);
                case 's': return typeof(string);
                case 'H': return typeof(Hashtable);
                case '[': return TypeOf(tag, ref position).MakeArrayType();
                case '{':
                    Type key = TypeOf(tag, ref position);
                    Type value = TypeOf(tag, ref position);
                    return typeof(Dictionary<,>).MakeGenericType(key, value);
            }
            throw new FormatException("Unknown type tag " + tag);
        }

        public static JToken Write(object value)
        {
            if (value == null)
            {
                return JValue.CreateNull();
            }
            Type type = value.GetType();
            return new JArray(Tag(type), WritePayload(type, value));
        }

        private static JToken WritePayload(Type type, object value)
        {
            if (type == typeof(object))
            {
                return Write(value);
            }
            if (value == null)
            {
                return JValue.CreateNull();
            }
            if (type == typeof(byte[]))
            {
                return new JValue(Convert.ToBase64String((byte[])value));
            }
            if (type == typeof(Hashtable))
            {
                JArray pairs = new JArray();
                foreach (KeyValuePair<object, object> pair in (Hashtable)value)
                {
                    pairs.Add(new JArray(Write(pair.Key), Write(pair.Value)));
                }
                return pairs;
            }
            if (type.IsArray)
            {
                Type elementType = type.GetElementType();
                JArray items = new JArray();
                foreach (object item in (Array)value)
                {
                    items.Add(WritePayload(elementType, item));
                }
                return items;
            }
            if (type.IsGenericType)
            {
                Type[] arguments = type.GetGenericArguments();
                JArray pairs = new JArray();
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    pairs.Add(new JArray(WritePayload(arguments[0], entry.Key), WritePayload(arguments[1], entry.Value)));
                }
                return pairs;
            }
            return new JValue(value);
        }

        public static object Read(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }
            JArray pair = (JArray)token;
            int position = 0;
            return ReadPayload(TypeOf((string)pair[0], ref position), pair[1]);
        }

        private static object ReadPayload(Type type, JToken payload)
        {
            if (type == typeof(object))
            {
                return Read(payload);
            }
            if (payload == null || payload.Type == JTokenType.Null)
            {
                return null;
            }
            if (type == typeof(byte[]))
            {
                return Convert.FromBase64String((string)payload);
            }
            if (type == typeof(Hashtable))
            {
                Hashtable table = new Hashtable();
                foreach (JToken entry in (JArray)payload)
                {
                    table[Read(entry[0])] = Read(entry[1]);
                }
                return table;
            }
            if (type.IsArray)
            {
                Type elementType = type.GetElementType();
                JArray items = (JArray)payload;
                Array array = Array.CreateInstance(elementType, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(ReadPayload(elementType, items[i]), i);
                }
                return array;
            }
            if (type.IsGenericType)
            {
                Type[] arguments = type.GetGenericArguments();
                IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);
                foreach (JToken entry in (JArray)payload)
                {
                    dictionary[ReadPayload(arguments[0], entry[0])] = ReadPayload(arguments[1], entry[1]);
                }
                return dictionary;
            }
            return Convert.ChangeType(((JValue)payload).Value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>Parses a JSON text, leaving date-like strings as strings.</summary>
        public static JToken Parse(string text)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(text)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                return JToken.Load(reader);
            }
        }

        public static JObject WriteParameters(Dictionary<byte, object> parameters)
        {
            JObject result = new JObject();
            if (parameters != null)
            {
                foreach (KeyValuePair<byte, object> pair in parameters)
                {
                    result[pair.Key.ToString(CultureInfo.InvariantCulture)] = Write(pair.Value);
                }
            }
            return result;
        }

        public static Dictionary<byte, object> ReadParameters(JToken parameters)
        {
            Dictionary<byte, object> result = new Dictionary<byte, object>();
            if (parameters is JObject)
            {
                foreach (JProperty property in ((JObject)parameters).Properties())
                {
                    result[byte.Parse(property.Name, CultureInfo.InvariantCulture)] = Read(property.Value);
                }
            }
            return result;
        }

        /// <summary>An operation request as one JSON text.</summary>
        public static string WriteRequest(byte operationCode, Dictionary<byte, object> parameters)
        {
            JObject message = new JObject();
            message["op"] = operationCode;
            message["params"] = WriteParameters(parameters);
            return message.ToString(Formatting.None);
        }

        /// <summary>A message for the client: an operation response (code is the operation) or an event.</summary>
        public static string WriteMessage(bool isEvent, byte code, short returnCode, string debugMessage, Dictionary<byte, object> parameters)
        {
            JObject message = new JObject();
            if (isEvent)
            {
                message["code"] = code;
            }
            else
            {
                message["op"] = code;
                message["returnCode"] = returnCode;
                message["debugMessage"] = debugMessage;
            }
            message["params"] = WriteParameters(parameters);
            return message.ToString(Formatting.None);
        }

        /// <summary>Whether two values are the same, type included.</summary>
        public static bool Same(object a, object b)
        {
            return JToken.DeepEquals(Write(a), Write(b));
        }

        /// <summary>Reads a message from the server: an EventData or an OperationResponse.</summary>
        public static object ReadMessage(string text)
        {
            JObject message = (JObject)Parse(text);
            if (message["code"] != null)
            {
                EventData eventData = new EventData();
                eventData.Code = (byte)message["code"];
                eventData.Parameters = ReadParameters(message["params"]);
                return eventData;
            }
            OperationResponse response = new OperationResponse();
            response.OperationCode = (byte)message["op"];
            response.ReturnCode = (short)message["returnCode"];
            response.DebugMessage = (string)message["debugMessage"];
            response.Parameters = ReadParameters(message["params"]);
            return response;
        }

        /// <summary>A readable text of a value, for logs.</summary>
        public static string Describe(object value)
        {
            if (value == null)
            {
                return "null";
            }
            if (value is string)
            {
                return (string)value;
            }
            StringBuilder text = new StringBuilder();
            if (value is IDictionary)
            {
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    text.Append(text.Length == 0 ? "{" : ", ").Append(Describe(entry.Key)).Append('=').Append(Describe(entry.Value));
                }
                return text.Length == 0 ? "{}" : text.Append('}').ToString();
            }
            if (value is Array)
            {
                foreach (object item in (Array)value)
                {
                    text.Append(text.Length == 0 ? "[" : ", ").Append(Describe(item));
                }
                return text.Length == 0 ? "[]" : text.Append(']').ToString();
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}

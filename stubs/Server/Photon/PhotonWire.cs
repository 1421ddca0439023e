// Stand-in for Photon's serialization, server side: reads and writes the tagged JSON values that
// the client stand-in (stubs/Photon/PhotonWire.cs) sends, so that each value keeps its .NET type.
//
// A value is null or [tag, payload]. Tags: z bool, b byte, h short, i int, l long, f float,
// d double, s string, o any value (the payload is itself [tag, payload]), H Hashtable
// (PhotonHashtable here; payload: [[key, value], ...] with both tagged), "[" + T an array of T
// (payload: the elements' payloads; "[b" is base64), "{" + K + V a Dictionary<K, V>
// (payload: [[key, value], ...]). A request is {"op", "params"}; the server answers
// {"op", "returnCode", "debugMessage", "params"} and sends events {"code", "params"}; params maps
// the byte code to a tagged value.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandInServer;

/// <summary>Photon's Hashtable as the server holds it.</summary>
public class PhotonHashtable : Dictionary<object, object>
{
}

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
        if (type == typeof(PhotonHashtable)) return "H";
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
            case 'H': return typeof(PhotonHashtable);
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
        if (type == typeof(PhotonHashtable))
        {
            JArray pairs = new JArray();
            foreach (KeyValuePair<object, object> pair in (PhotonHashtable)value)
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
        if (type == typeof(PhotonHashtable))
        {
            PhotonHashtable table = new PhotonHashtable();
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
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Helpers the whole game calls on engine, data and network types.
/// Tiles travel in two forms: a string "index:colourLetter" per tile (e.g. "12:3A", as
/// TileInfo.ToString writes it), or a table from the index as text to "colourLetter" (e.g.
/// "12" -> "3A"); the colour is one digit.
/// </summary>
public static class ExtensionMethods
{
    #region Null checks

    /// <summary>
    /// True for null, and for an engine object that has been destroyed.
    /// </summary>
    public static bool IsNull(this object obj)
    {
        UnityEngine.Object unityObject = obj as UnityEngine.Object;
        if (!ReferenceEquals(unityObject, null))
        {
            return unityObject == null;
        }
        return obj == null;
    }

    public static bool IsNullOrEmpty(this string text)
    {
        return string.IsNullOrEmpty(text);
    }

    public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
    {
        return collection == null || collection.Count == 0;
    }

    #endregion

    #region Text

    /// <summary>
    /// Readable text of any value: enums by name, collections and tables by their content. With
    /// multiline each entry of a table goes on its own line.
    /// </summary>
    public static string Stringify(this object obj, bool multiline = false)
    {
        if (obj == null)
        {
            return "null";
        }
        if (obj is string)
        {
            return (string)obj;
        }
        IDictionary dictionary = obj as IDictionary;
        if (dictionary != null)
        {
            StringBuilder builder = new StringBuilder("{");
            bool first = true;
            foreach (DictionaryEntry entry in dictionary)
            {
                if (!first)
                {
                    builder.Append(",");
                }
                builder.Append(multiline ? "\n  " : first ? string.Empty : " ");
                builder.Append(entry.Key.Stringify()).Append(": ").Append(entry.Value.Stringify(multiline));
                first = false;
            }
            builder.Append(multiline && !first ? "\n}" : "}");
            return builder.ToString();
        }
        IEnumerable enumerable = obj as IEnumerable;
        if (enumerable != null)
        {
            StringBuilder builder = new StringBuilder("[");
            bool first = true;
            foreach (object item in enumerable)
            {
                if (!first)
                {
                    builder.Append(", ");
                }
                builder.Append(item.Stringify(multiline));
                first = false;
            }
            return builder.Append("]").ToString();
        }
        return Convert.ToString(obj, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// How long ago a UTC time was, e.g. "JUST NOW", "5 MIN AGO", "3 H AGO", "2 DAYS AGO".
    /// </summary>
    public static string Ago(this DateTime time)
    {
        TimeSpan elapsed = DateTime.UtcNow - time;
        if (elapsed.TotalMinutes < 1)
        {
            return "JUST NOW";
        }
        if (elapsed.TotalHours < 1)
        {
            return string.Format("{0} MIN AGO", (int)elapsed.TotalMinutes);
        }
        if (elapsed.TotalDays < 1)
        {
            return string.Format("{0} H AGO", (int)elapsed.TotalHours);
        }
        int days = (int)elapsed.TotalDays;
        return days == 1 ? "1 DAY AGO" : string.Format("{0} DAYS AGO", days);
    }

    public static string ToIsoString(this DateTime time, string format = "yyyy-MM-ddTHH:mm:ss.fffZ")
    {
        return time.ToUniversalTime().ToString(format, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Reads an ISO 8601 time as UTC; a null text throws.
    /// </summary>
    public static DateTime ToDateTime(this string text)
    {
        return DateTime.Parse(text, CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
    }

    public static bool IsUrl(this string text)
    {
        Uri uri;
        return Uri.TryCreate(text, UriKind.Absolute, out uri)
            && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }

    #endregion

    #region Arrays

    public static T[] SubArray<T>(this T[] array, int index, int length)
    {
        T[] result = new T[length];
        Array.Copy(array, index, result, 0, length);
        return result;
    }

    /// <summary>
    /// Numbers of a list as ints; null when the list is null or holds something else.
    /// </summary>
    public static int[] ToIntArray(this IList list)
    {
        if (list == null)
        {
            return null;
        }
        try
        {
            int[] result = new int[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                result[i] = Convert.ToInt32(list[i], CultureInfo.InvariantCulture);
            }
            return result;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// The types of the wordukens, as they are sent.
    /// </summary>
    public static int[] ToIntArray(this WordukenInfo[] wordukens)
    {
        int[] result = new int[wordukens.Length];
        for (int i = 0; i < wordukens.Length; i++)
        {
            result[i] = (int)wordukens[i].Type;
        }
        return result;
    }

    /// <summary>
    /// Unused wordukens of the given types, owned by actorNr, indexed by their position.
    /// </summary>
    public static WordukenInfo[] ToWordukensArray(this int[] types, int actorNr)
    {
        WordukenInfo[] result = new WordukenInfo[types.Length];
        for (int i = 0; i < types.Length; i++)
        {
            result[i] = new WordukenInfo(actorNr, i, (WordukenType)types[i]);
        }
        return result;
    }

    #endregion

    #region Tiles

    public static string[] ToStringArray(this TileInfo[] tiles)
    {
        string[] result = new string[tiles.Length];
        for (int i = 0; i < tiles.Length; i++)
        {
            result[i] = tiles[i].ToString();
        }
        return result;
    }

    public static Hashtable ToHashtable(this TileInfo[] tiles)
    {
        Hashtable result = new Hashtable(tiles.Length);
        for (int i = 0; i < tiles.Length; i++)
        {
            result.Add(tiles[i].FlatIndex.ToString(CultureInfo.InvariantCulture), TileContent(tiles[i]));
        }
        return result;
    }

    public static TileInfo[] ToTileInfoArray(this string[] tiles)
    {
        TileInfo[] result = new TileInfo[tiles.Length];
        for (int i = 0; i < tiles.Length; i++)
        {
            int separator = tiles[i].IndexOf(':');
            result[i] = ParseTile(tiles[i].Substring(0, separator), tiles[i].Substring(separator + 1));
        }
        return SortByIndex(result);
    }

    /// <summary>
    /// A table of tiles as it comes over Photon.
    /// </summary>
    public static TileInfo[] ToTileInfoArray(this IDictionary tiles)
    {
        TileInfo[] result = new TileInfo[tiles.Count];
        int i = 0;
        foreach (DictionaryEntry entry in tiles)
        {
            result[i++] = ParseTile(entry.Key, entry.Value as string);
        }
        return SortByIndex(result);
    }

    /// <summary>
    /// A table of tiles as it comes in JSON from the game server.
    /// </summary>
    public static TileInfo[] ToTileInfoArray(this IDictionary<string, object> tiles)
    {
        TileInfo[] result = new TileInfo[tiles.Count];
        int i = 0;
        foreach (KeyValuePair<string, object> entry in tiles)
        {
            result[i++] = ParseTile(entry.Key, entry.Value as string);
        }
        return SortByIndex(result);
    }

    private static string TileContent(TileInfo tile)
    {
        return string.Format(CultureInfo.InvariantCulture, "{0}{1}", tile.ColorIndex, tile.Letter);
    }

    private static TileInfo ParseTile(object index, string content)
    {
        return new TileInfo(Convert.ToInt32(index, CultureInfo.InvariantCulture),
            content[0] - '0', content.Substring(1));
    }

    private static TileInfo[] SortByIndex(TileInfo[] tiles)
    {
        Array.Sort(tiles, (a, b) => a.FlatIndex.CompareTo(b.FlatIndex));
        return tiles;
    }

    #endregion

    #region Engine objects

    /// <summary>
    /// Activates or deactivates an object that may be missing.
    /// </summary>
    public static void SetActiveSafe(this GameObject gameObject, bool active)
    {
        if (gameObject != null)
        {
            gameObject.SetActive(active);
        }
    }

    public static bool HasChild(this Transform parent, string childName)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            if (parent.GetChild(i).name == childName)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Makes action the button's only click listener.
    /// </summary>
    public static void SetOnClick(this Button button, UnityAction action)
    {
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(action);
    }

    /// <summary>
    /// Makes action the field's only listener of text changes.
    /// </summary>
    public static void SetOnValueChanged(this InputField field, UnityAction<string> action)
    {
        field.onValueChanged.RemoveAllListeners();
        field.onValueChanged.AddListener(action);
    }

    public static void SetText(this Text label, string text)
    {
        label.text = text;
    }

    public static void SetText(this Text label, object value)
    {
        label.text = value.Stringify();
    }

    public static void SetText(this Text label, string format, params object[] args)
    {
        label.text = string.Format(format, args);
    }

    /// <summary>
    /// Shows the sprite; preserveAspect keeps its proportions inside the image's rect.
    /// </summary>
    public static void SetSprite(this Image image, Sprite sprite, bool preserveAspect = false)
    {
        image.sprite = sprite;
        if (preserveAspect)
        {
            image.preserveAspect = true;
        }
    }

    /// <summary>
    /// Shows a whole texture, through a sprite made of it.
    /// </summary>
    public static void SetTexture2D(this Image image, Texture2D texture)
    {
        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        image.SetSprite(sprite, true);
    }

    /// <summary>
    /// Shows a player's picture, or the default avatar of the given size ("1x", "3x") when there
    /// is none.
    /// </summary>
    public static void SetAvatar(this Image image, Texture2D avatar, string size = "3x")
    {
        if (avatar != null)
        {
            image.SetTexture2D(avatar);
        }
        else
        {
            image.SetSprite(SpriteDpiManager.GetSpriteByName("DefaultAvatar-{0}", size), true);
        }
    }

    #endregion

    #region Photon

    /// <summary>
    /// The client's state, server and room, for logs.
    /// </summary>
    public static string DebugInfo(this LoadBalancingClient client)
    {
        return string.Format("State={0} Server={1} Room={2}", client.State.Stringify(), client.Server.Stringify(),
            client.CurrentRoom == null ? "none" : client.CurrentRoom.Name);
    }

    #endregion
}

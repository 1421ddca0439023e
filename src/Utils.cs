using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using ExitGames.Client.Photon;
using UnityEngine;

/// <summary>
/// Grid arithmetic, copies, and small helpers for logs, files and web requests.
/// </summary>
public static class Utils
{
    #region Grid

    /// <summary>
    /// Turns 1 to 3 are round 0, 4 to 6 round 1, ... 13 to 15 round 4.
    /// </summary>
    public static int TurnToRound(int turn)
    {
        return (turn - 1) / GameConstants.TurnsPerRound;
    }

    /// <summary>
    /// x is the column, y the row: index 6 is x = 2, y = 1.
    /// </summary>
    public static void FlatIndexToCoordinates(int flatIndex, out int x, out int y)
    {
        x = flatIndex % GameConstants.GridWidth;
        y = flatIndex / GameConstants.GridWidth;
    }

    public static int CoordinatesToFlatIndex(int x, int y)
    {
        return y * GameConstants.GridWidth + x;
    }

    /// <summary>
    /// Deep copy: new tiles with the same values, so the copy can change without the original.
    /// </summary>
    public static TileInfo[] Copy(TileInfo[] tiles)
    {
        if (tiles == null)
        {
            return null;
        }
        TileInfo[] copy = new TileInfo[tiles.Length];
        for (int i = 0; i < tiles.Length; i++)
        {
            copy[i] = tiles[i] == null ? null : new TileInfo(tiles[i]);
        }
        return copy;
    }

    /// <summary>
    /// The tiles as they are shown now, each at its place on the grid.
    /// </summary>
    public static TileInfo[] ToInfo(TileScript[] tiles)
    {
        TileInfo[] infos = new TileInfo[tiles.Length];
        for (int i = 0; i < tiles.Length; i++)
        {
            infos[i] = new TileInfo(tiles[i]);
        }
        return infos;
    }

    #endregion

    #region Arrays

    /// <summary>
    /// Elements of a then those of b that a lacks, each once.
    /// </summary>
    public static T[] ArraysUnion<T>(T[] a, T[] b)
    {
        List<T> union = new List<T>(a.Length + b.Length);
        for (int i = 0; i < a.Length; i++)
        {
            if (!union.Contains(a[i]))
            {
                union.Add(a[i]);
            }
        }
        for (int i = 0; i < b.Length; i++)
        {
            if (!union.Contains(b[i]))
            {
                union.Add(b[i]);
            }
        }
        return union.ToArray();
    }

    public static void Swap<T>(ref T a, ref T b)
    {
        T tmp = a;
        a = b;
        b = tmp;
    }

    #endregion

    #region Logs

    public static string Format(string format, params object[] args)
    {
        if (args == null || args.Length == 0)
        {
            return format;
        }
        return string.Format(format, args);
    }

    /// <summary>
    /// Name of the constant of type that has this value (Photon's codes), or the value itself.
    /// </summary>
    public static string GetConstantNameFromValue(Type type, object value)
    {
        FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.Static);
        for (int i = 0; i < fields.Length; i++)
        {
            if (!fields[i].IsLiteral && !fields[i].IsInitOnly)
            {
                continue;
            }
            object constant = fields[i].GetValue(null);
            if (constant != null && value != null && IsNumber(constant) && IsNumber(value)
                && Convert.ToInt64(constant) == Convert.ToInt64(value))
            {
                return fields[i].Name;
            }
        }
        return value.Stringify();
    }

    /// <summary>
    /// Photon parameters with the names of their codes, e.g. "{ActorNr=1, Data=...}".
    /// </summary>
    public static string PrintPhotonParams(IDictionary parameters)
    {
        if (parameters == null)
        {
            return "null";
        }
        StringBuilder builder = new StringBuilder("{");
        foreach (DictionaryEntry entry in parameters)
        {
            if (builder.Length > 1)
            {
                builder.Append(", ");
            }
            builder.Append(GetConstantNameFromValue(typeof(ParameterCode), entry.Key))
                .Append("=").Append(entry.Value.Stringify());
        }
        return builder.Append("}").ToString();
    }

    private static bool IsNumber(object value)
    {
        return value is byte || value is sbyte || value is short || value is ushort || value is int
            || value is uint || value is long;
    }

    #endregion

    #region Device, files and web

    public static string GetDeviceId()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }

    /// <summary>
    /// Whole seconds since 1970-01-01 UTC.
    /// </summary>
    public static double GetUnixTimeStamp()
    {
        return Math.Floor((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds);
    }

    public static string GetBase64EncodedFile(string path)
    {
        return Convert.ToBase64String(File.ReadAllBytes(path));
    }

    /// <summary>
    /// Facebook Graph query of a user's picture; without redirect the answer is the picture's data
    /// ("data": {"url": ...}).
    /// </summary>
    public static string GetFBProfilePicture(string userId, int width, int height, bool redirect)
    {
        return string.Format("/{0}/picture?width={1}&height={2}&redirect={3}", userId, width, height,
            redirect ? "true" : "false");
    }

    #endregion
}

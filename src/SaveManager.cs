/*
 * Reads and writes single objects as DataContractSerializer XML files, and turns read failures
 * into log messages plus a default result. Save serializes with the object's runtime type and Load
 * deserializes with the requested type, so a file only loads back when T matches what was saved.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using UnityEngine;

public class SaveManager
{
    /// <summary>
    /// Attempts to load data at location <paramref name="path"/> as a serialized instance of type <typeparamref name="T"/>
    /// </summary>
    /// <returns>De-serialized instance or default (empty) instance of type <typeparamref name="T"/></returns>
    public static T Load<T>(string path)
    {
        // A missing file returns default(T), which is null for reference types such as the catalog
        // dictionary.
        if (File.Exists(path))
        {
            // File.Open sits outside the try, so errors from opening an existing file reach the
            // caller.
            using (FileStream dataStream = File.Open(path, FileMode.Open))
            {
                try
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(T));
                    return (T)serializer.ReadObject(dataStream);
                }
                catch (SerializationException serializationException)
                {
                    // Every exception thrown while reading is logged and falls through to
                    // default(T). The general catch has to come after the specific ones.
                    Debug.LogErrorFormat("SerializationException msg={0} data={1}", serializationException.Message, serializationException.Data);
                }
                catch (InvalidCastException invalidCastException)
                {
                    Debug.LogErrorFormat("InvalidCastException msg={0} data={1}", invalidCastException.Message, invalidCastException.Data);
                }
                catch (EndOfStreamException eosException)
                {
                    Debug.LogErrorFormat("EndOfStreamException msg={0} data={1}", eosException.Message, eosException.Data);
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("Execption msg={0} data={1}", e.Message, e.Data);
                }
                finally
                {
                    dataStream.Close();
                }
            }
        }
        return default(T);
    }

    /// <summary>
    /// Attempts to serialize <paramref name="data"/> at location <paramref name="path"/>
    /// </summary>
    public static void Save(string path, object data)
    {
        // A null or empty path, or null data, writes nothing and raises no error.
        if (!string.IsNullOrEmpty(path) && data != null)
        {
            // File.Create replaces any existing file before serialization begins.
            using (FileStream dataStream = File.Create(path))
            {
                try
                {
                    // Only SerializationException is caught; other exceptions reach the caller.
                    DataContractSerializer serializer = new DataContractSerializer(data.GetType());
                    serializer.WriteObject(dataStream, data);
                }
                catch (SerializationException serializationException)
                {
                    Debug.LogErrorFormat("SerializationException msg={0} data={1}", serializationException.Message, serializationException.Data);
                }
                finally
                {
                    dataStream.Close();
                }
            }
        }
    }
}

/*
 * Uploads a local image to Cloudinary and deletes it again, both as signed JSON POST requests. The
 * class is not a MonoBehaviour, so Upload and Delete run their coroutines on the behaviour passed
 * to the constructor. Both requests use profileId as the public id and share GetSignature, which
 * hashes that id and a fresh Unix timestamp together with the API secret. The JSON reply is
 * deserialized into a dictionary and passed to the callback. On a request error only a log entry
 * is written, and the callback never runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using PlayFab.Json;

using UnityEngine;
using UnityEngine.Networking;

public class CloudinaryHandler
{
	/// <summary>
	/// This behaviour hosts the coroutines, so if it is destroyed, pending uploads and deletes stop
	/// with it.
	/// </summary>
	private MonoBehaviour monoBehaviour;

	private string appKey;
	private string apiSecret;
	private string cloudName;
	private string profileId;

	public const string CloudinaryApiBase = "https://api.cloudinary.com/v1_1/";
	private const string CloudinaryUploadHandle = "/image/upload";
	private const string CloudinaryDeleteHandle = "/image/destroy";

	private const string CloudinarySignatureFormat = "public_id={0}&timestamp={1}{2}";
	/// <summary>
	/// The doubled braces become literal JSON braces in string.Format. Slots 4 and 5 build a data
	/// URI from the file extension and the base64 content.
	/// </summary>
	private const string CloudinaryUploadDataFormat = "{{\"public_id\":\"{0}\",\"api_key\":\"{1}\",\"timestamp\":\"{2}\",\"signature\":\"{3}\",\"file\":\"data:image/{4};base64,{5}\"}}";
	private const string CloudinaryDeleteDataFormat = "{{\"public_id\":\"{0}\",\"api_key\":\"{1}\",\"timestamp\":\"{2}\",\"signature\":\"{3}\"}}";

	public CloudinaryHandler(MonoBehaviour monoBehaviour, string _appKey, string _apiSecret, string _cloudName, string _profileId)
	{
		this.monoBehaviour = monoBehaviour;
		this.appKey = _appKey;
		this.apiSecret = _apiSecret;
		this.cloudName = _cloudName;
		this.profileId = _profileId;
	}

	/// <summary>
	/// deleteOriginal is not acted on here. It is handed back to the callback with filePath, so the
	/// caller decides what to do with the local file.
	/// </summary>
	public void Upload(string filePath, Action<Dictionary<string, object>, string, bool> callback, bool deleteOriginal)
	{
		this.monoBehaviour.StartCoroutine(this.UploadCoroutine(filePath, callback, deleteOriginal));
	}

	private IEnumerator UploadCoroutine(string filePath, Action<Dictionary<string, object>, string, bool> callback, bool deleteOriginal)
	{
		var timestamp = Utils.GetUnixTimeStamp();

		// The extension without its dot becomes the image subtype, so "shot.png" gives
		// "data:image/png;base64,". The timestamp in the body must be the same one that is signed,
		// which is why both come from the single value read above.
		var uploadRequestData = string.Format(CloudinaryUploadDataFormat, this.profileId, this.appKey, timestamp, this.GetSignature(timestamp), new FileInfo(filePath).Extension.TrimStart('.'), Utils.GetBase64EncodedFile(filePath));

		using (var cloudinaryUploadRequest = new UnityWebRequest(this.GetCloudinaryUploadUrl(), "POST"))
		{
			var bodyRaw = Encoding.UTF8.GetBytes(uploadRequestData);
			cloudinaryUploadRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
			cloudinaryUploadRequest.downloadHandler = new DownloadHandlerBuffer();
			cloudinaryUploadRequest.SetRequestHeader("Content-Type", "application/json");

			// The using block disposes the request whenever the coroutine leaves it, including
			// through yield break.
			yield return cloudinaryUploadRequest.Send();

			if (cloudinaryUploadRequest.isError)
			{
				Debug.LogErrorFormat("cloudinaryUploadRequest error={0}", cloudinaryUploadRequest.error);
				yield break;
			}

			var response = JsonWrapper.DeserializeObject<Dictionary<string, object>>(cloudinaryUploadRequest.downloadHandler.text);

			if (callback != null)
			{
				callback(response, filePath, deleteOriginal);
			}
		}
	}

	public void Delete(Action<Dictionary<string, object>> callback)
	{
		this.monoBehaviour.StartCoroutine(this.DeleteCoroutine(callback));
	}

	private IEnumerator DeleteCoroutine(Action<Dictionary<string, object>> callback)
	{
		var timestamp = Utils.GetUnixTimeStamp();

		// The request targets the same public id that Upload writes, so no file path is needed.
		var deleteRequestData = string.Format(CloudinaryDeleteDataFormat, this.profileId, this.appKey, timestamp, this.GetSignature(timestamp));

		using (var cloudinaryDeleteRequest = new UnityWebRequest(this.GetCloudinaryDeleteUrl(), "POST"))
		{
			var bodyRaw = Encoding.UTF8.GetBytes(deleteRequestData);
			cloudinaryDeleteRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
			cloudinaryDeleteRequest.downloadHandler = new DownloadHandlerBuffer();
			cloudinaryDeleteRequest.SetRequestHeader("Content-Type", "application/json");

			yield return cloudinaryDeleteRequest.Send();

			if (cloudinaryDeleteRequest.isError)
			{
				Debug.LogErrorFormat("cloudinaryDeleteRequest error={0}", cloudinaryDeleteRequest.error);
				yield break;
			}

			var response = JsonWrapper.DeserializeObject<Dictionary<string, object>>(cloudinaryDeleteRequest.downloadHandler.text);
			if (callback != null)
			{
				callback(response);
			}
		}
	}

	private string GetCloudinaryUploadUrl()
	{
		return string.Format("{0}{1}{2}", CloudinaryApiBase, this.cloudName, CloudinaryUploadHandle);
	}

	private string GetCloudinaryDeleteUrl()
	{
		return string.Format("{0}{1}{2}", CloudinaryApiBase, this.cloudName, CloudinaryDeleteHandle);
	}

	/// <summary>
	/// For example, profileId "p", timestamp 1000 and secret "s" give
	/// "public_id=p&amp;timestamp=1000s" to hash. The secret is appended with no separator.
	/// </summary>
	private string GetSignature(double timestamp)
	{
		var stringToHash = string.Format(CloudinarySignatureFormat, this.profileId, timestamp, this.apiSecret);
		return GetSha1HashString(stringToHash);
	}

	public static byte[] GetSha1Hash(string inputString)
	{
		var sha1 = SHA1.Create();
		return sha1.ComputeHash(Encoding.UTF8.GetBytes(inputString));
	}

	public static string GetSha1HashString(string inputString)
	{
		var stringBuilder = new StringBuilder();
		var sha1HashBytes = GetSha1Hash(inputString);
		for (int i = 0; i < sha1HashBytes.Length; i++)
		{
			// The format "X2" gives two uppercase hex digits per byte, so the 20-byte SHA-1 result
			// becomes a 40-character string.
			stringBuilder.Append(sha1HashBytes[i].ToString("X2"));
		}
		return stringBuilder.ToString();
	}
}

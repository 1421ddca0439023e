// Stand-in for Cloudinary (the image service that keeps the players' avatars): its upload API
// POST /v1_1/{cloud}/image/upload and /image/destroy, signed as Cloudinary signs (SHA-1 of the sorted
// parameters followed by the api secret), and its delivery URLs GET /{cloud}/image/upload/v{version}/{public_id}.{format}.
// The images are kept in the data folder; errors answer {"error":{"message":"..."}} as Cloudinary does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandInServer;

public class CloudinaryApi
{
    /// <summary>The api key and secret that the game's code holds (AvatarManager).</summary>
    private static readonly Dictionary<string, string> Secrets = new Dictionary<string, string>
    {
        { "YOUR_CLOUDINARY_API_KEY", "YOUR_CLOUDINARY_API_SECRET" }
    };

    /// <summary>Parameters that Cloudinary leaves out of the signed string.</summary>
    private static readonly HashSet<string> Unsigned = new HashSet<string> { "file", "api_key", "signature", "resource_type", "cloud_name" };

    private static readonly Regex Name = new Regex(@"^[A-Za-z0-9_\-]+(/[A-Za-z0-9_\-]+)*$");

    private static readonly Dictionary<string, string> ContentTypes = new Dictionary<string, string>
    {
        { "png", "image/png" }, { "jpg", "image/jpeg" }, { "gif", "image/gif" }, { "bmp", "image/bmp" }
    };

    private readonly string folder;

    public CloudinaryApi(string dataDir)
    {
        this.folder = Path.Combine(dataDir, "cloudinary");
    }

    public void Map(WebApplication app)
    {
        app.MapPost("/v1_1/{cloud}/image/upload", (HttpContext context, string cloud) => this.Handle(context, cloud, true));
        app.MapPost("/v1_1/{cloud}/image/destroy", (HttpContext context, string cloud) => this.Handle(context, cloud, false));
        app.MapGet("/{cloud}/image/upload/{**path}", (HttpContext context, string cloud, string path) => this.Serve(context, cloud, path));
    }

    private async Task Handle(HttpContext context, string cloud, bool upload)
    {
        var parameters = new Dictionary<string, string>();
        byte[] file = null;
        if (context.Request.HasFormContentType)
        {
            IFormCollection form = await context.Request.ReadFormAsync();
            foreach (var field in form)
            {
                parameters[field.Key] = field.Value.ToString();
            }
            IFormFile formFile = form.Files.GetFile("file");
            if (formFile != null)
            {
                using (var memory = new MemoryStream())
                {
                    await formFile.CopyToAsync(memory);
                    file = memory.ToArray();
                }
            }
        }
        else
        {
            string body;
            using (var reader = new StreamReader(context.Request.Body, Encoding.UTF8))
            {
                body = await reader.ReadToEndAsync();
            }
            try
            {
                foreach (JProperty property in JObject.Parse(body).Properties())
                {
                    parameters[property.Name] = property.Value.Type == JTokenType.String || property.Value.Type == JTokenType.Null
                        ? (string)property.Value : property.Value.ToString(Formatting.None);
                }
            }
            catch (JsonException)
            {
                await Answer(context, 400, Error("Invalid JSON body"));
                return;
            }
        }

        string message = this.CheckSignature(parameters, cloud);
        if (message != null)
        {
            await Answer(context, message.StartsWith("Missing") ? 400 : 401, Error(message));
            return;
        }
        object answer;
        int status;
        lock (this)
        {
            answer = upload ? this.Upload(parameters, file, cloud, out status) : this.Destroy(parameters, cloud, out status);
        }
        await Answer(context, status, answer);
    }

    /// <summary>Null when the request is signed with the secret of its api key, else Cloudinary's error message.</summary>
    private string CheckSignature(Dictionary<string, string> parameters, string cloud)
    {
        string apiKey, secret;
        if (!parameters.TryGetValue("api_key", out apiKey) || string.IsNullOrEmpty(apiKey))
        {
            return "Must supply api_key";
        }
        if (!Secrets.TryGetValue(apiKey, out secret))
        {
            return "Unknown API key " + apiKey;
        }
        foreach (string required in new[] { "timestamp", "signature" })
        {
            if (!parameters.ContainsKey(required) || string.IsNullOrEmpty(parameters[required]))
            {
                return "Missing required parameter - " + required;
            }
        }
        if (!Name.IsMatch(cloud))
        {
            return "Invalid cloud_name " + cloud;
        }
        string toSign = string.Join("&", parameters.Where(p => !Unsigned.Contains(p.Key) && !string.IsNullOrEmpty(p.Value))
            .OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
        // Only the SHA-1 form is checked, and the timestamp's age is not, whereas Cloudinary
        // rejects a request whose timestamp is more than an hour old as stale.
        string expected = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(toSign + secret)));
        if (!string.Equals(expected, parameters["signature"], StringComparison.OrdinalIgnoreCase))
        {
            return "Invalid Signature " + parameters["signature"] + ". String to sign - '" + toSign + "'.";
        }
        return null;
    }

    private object Upload(Dictionary<string, string> parameters, byte[] file, string cloud, out int status)
    {
        status = 400;
        string text;
        // Only a base64 data URI or an uploaded form file gives image bytes here; Cloudinary also
        // fetches a file given as an http or https URL, which this stub answers with Invalid image
        // file.
        if (file == null && parameters.TryGetValue("file", out text) && text != null && text.StartsWith("data:"))
        {
            int comma = text.IndexOf(',');
            try
            {
                file = comma < 0 ? null : Convert.FromBase64String(text.Substring(comma + 1));
            }
            catch (FormatException)
            {
                file = null;
            }
        }
        if (file == null)
        {
            return parameters.ContainsKey("file") ? Error("Invalid image file") : Error("Missing required parameter - file");
        }
        // Only PNG, JPEG, GIF and BMP are recognised; Cloudinary also takes other formats such as
        // WebP or TIFF, which this stub rejects.
        string format = FormatOf(file);
        if (format == null)
        {
            return Error("Invalid image file");
        }
        string publicId;
        if (!parameters.TryGetValue("public_id", out publicId) || string.IsNullOrEmpty(publicId))
        {
            publicId = PlayFabStore.RandomHex(10).ToLowerInvariant();
        }
        if (!Name.IsMatch(publicId))
        {
            return Error("Invalid public_id " + publicId);
        }

        this.Remove(cloud, publicId);
        string path = Path.Combine(this.folder, cloud, publicId + "." + format);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, file);

        long version = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        string address = "res.cloudinary.com/" + cloud + "/image/upload/v" + version + "/" + publicId + "." + format;
        status = 200;
        // Unlike Cloudinary's upload answer, this one carries no width, height, etag or signature.
        return new Dictionary<string, object>
        {
            { "public_id", publicId }, { "version", version }, { "format", format }, { "resource_type", "image" },
            { "type", "upload" }, { "created_at", DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'") }, { "bytes", file.Length },
            { "url", "http://" + address }, { "secure_url", "https://" + address }
        };
    }

    private object Destroy(Dictionary<string, string> parameters, string cloud, out int status)
    {
        string publicId;
        if (!parameters.TryGetValue("public_id", out publicId) || string.IsNullOrEmpty(publicId))
        {
            status = 400;
            return Error("Missing required parameter - public_id");
        }
        status = 200;
        bool removed = Name.IsMatch(publicId) && this.Remove(cloud, publicId);
        return new Dictionary<string, object> { { "result", removed ? "ok" : "not found" } };
    }

    /// <summary>Deletes the stored image of that public id, whatever its format.</summary>
    private bool Remove(string cloud, string publicId)
    {
        string stored = this.Find(cloud, publicId);
        if (stored == null)
        {
            return false;
        }
        File.Delete(stored);
        return true;
    }

    private string Find(string cloud, string publicId)
    {
        string directory = Path.GetDirectoryName(Path.Combine(this.folder, cloud, publicId));
        if (!Directory.Exists(directory))
        {
            return null;
        }
        string name = Path.GetFileName(publicId);
        return ContentTypes.Keys.Select(f => Path.Combine(directory, name + "." + f)).FirstOrDefault(File.Exists);
    }

    /// <summary>Serves an uploaded image at the path of its secure_url (a version segment, then public_id.format).</summary>
    private async Task Serve(HttpContext context, string cloud, string path)
    {
        List<string> segments = (path ?? "").Split('/').ToList();
        int version = segments.FindIndex(s => Regex.IsMatch(s, @"^v\d+$"));
        // Segments before the version are dropped rather than applied as transformations, as
        // Cloudinary would; with no version segment FindIndex gives -1, so every segment becomes
        // part of the public id.
        string publicId = string.Join("/", segments.Skip(version + 1));
        int dot = publicId.LastIndexOf('.');
        if (dot > publicId.LastIndexOf('/'))
        {
            publicId = publicId.Substring(0, dot);
        }
        byte[] bytes = null;
        string contentType = null;
        lock (this)
        {
            // The stored file is served whatever extension the URL asks for, where Cloudinary
            // converts the image to the requested format.
            string stored = Name.IsMatch(cloud) && Name.IsMatch(publicId) ? this.Find(cloud, publicId) : null;
            if (stored != null)
            {
                bytes = File.ReadAllBytes(stored);
                contentType = ContentTypes[Path.GetExtension(stored).TrimStart('.')];
            }
        }
        if (bytes == null)
        {
            context.Response.StatusCode = 404;
            return;
        }
        context.Response.ContentType = contentType;
        context.Response.ContentLength = bytes.Length;
        await context.Response.Body.WriteAsync(bytes);
    }

    /// <summary>The image format from the file's first bytes, as Cloudinary detects it.</summary>
    private static string FormatOf(byte[] file)
    {
        if (file.Length > 8 && file[0] == 0x89 && file[1] == (byte)'P' && file[2] == (byte)'N' && file[3] == (byte)'G')
        {
            return "png";
        }
        if (file.Length > 3 && file[0] == 0xFF && file[1] == 0xD8 && file[2] == 0xFF)
        {
            return "jpg";
        }
        if (file.Length > 6 && file[0] == (byte)'G' && file[1] == (byte)'I' && file[2] == (byte)'F')
        {
            return "gif";
        }
        if (file.Length > 14 && file[0] == (byte)'B' && file[1] == (byte)'M')
        {
            return "bmp";
        }
        return null;
    }

    private static object Error(string message)
    {
        return new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "message", message } } } };
    }

    private static async Task Answer(HttpContext context, int status, object answer)
    {
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        await context.Response.WriteAsync(JsonConvert.SerializeObject(answer));
    }
}

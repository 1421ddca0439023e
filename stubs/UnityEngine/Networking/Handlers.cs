// Stand-in for the Unity engine (UnityEngine.Networking): what a request sends and what it keeps of the answer.
using System.Text;

namespace UnityEngine.Networking
{
    public abstract class UploadHandler
    {
        public byte[] data { get; protected set; }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public abstract class DownloadHandler
    {
        /// <summary>The answer's body, null until the request is done.</summary>
        public byte[] data { get; private set; }

        /// <summary>The body read as UTF-8; empty when there is none.</summary>
        public string text
        {
            get { return this.data == null ? string.Empty : Encoding.UTF8.GetString(this.data); }
        }

        internal void SetData(byte[] body)
        {
            this.data = body;
        }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        private Texture2D decoded;

        /// <summary>The body decoded as an image; null when it is not one.</summary>
        public Texture2D texture
        {
            get
            {
                if (this.decoded == null && this.data != null)
                {
                    Texture2D image = new Texture2D(2, 2);
                    if (image.LoadImage(this.data))
                    {
                        this.decoded = image;
                    }
                }
                return this.decoded;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            DownloadHandlerTexture handler = www.downloadHandler as DownloadHandlerTexture;
            return handler == null ? null : handler.texture;
        }
    }
}

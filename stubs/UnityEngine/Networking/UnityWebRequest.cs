// Stand-in for the Unity engine (UnityEngine.Networking): real HTTP through HttpClient. Every URL passes
// through StandInSettings.MapUrl, so outside hosts that the code names reach the stand-in server.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler { UseProxy = false });

        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }

        public string method { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public bool isDone { get; private set; }

        /// <summary>True when the server was not reached or its answer not read; an HTTP error status is not one.</summary>
        public bool isError { get; private set; }

        public string error { get; private set; }

        /// <summary>The HTTP status, 0 until an answer arrived.</summary>
        public long responseCode { get; private set; }

        /// <summary>A GET whose answer is decoded as an image; every texture here is readable.</summary>
        public static UnityWebRequest GetTexture(string uri, bool nonReadable)
        {
            UnityWebRequest request = new UnityWebRequest(uri, "GET");
            request.downloadHandler = new DownloadHandlerTexture();
            return request;
        }

        public void SetRequestHeader(string name, string value)
        {
            this.requestHeaders[name] = value;
        }

        /// <summary>
        /// Sends the request on a worker thread. The answer is published on the main thread in a
        /// later frame: then isDone turns true, on the request and on the returned operation.
        /// </summary>
        public UnityWebRequestAsyncOperation Send()
        {
            UnityWebRequestAsyncOperation operation = new UnityWebRequestAsyncOperation(this);
            HttpRequestMessage message = this.BuildMessage();
            Task.Run(() =>
            {
                long code = 0;
                byte[] body = null;
                string failure = null;
                try
                {
                    using (HttpResponseMessage response = Client.Send(message))
                    {
                        code = (long)response.StatusCode;
                        body = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    }
                }
                catch (Exception e)
                {
                    failure = e.InnerException != null ? e.InnerException.Message : e.Message;
                }
                finally
                {
                    message.Dispose();
                }
                EngineLoop.Post(() => this.Complete(operation, code, body, failure));
            });
            return operation;
        }

        /// <summary>Nothing to release: the connection pool is shared.</summary>
        public void Dispose()
        {
        }

        private HttpRequestMessage BuildMessage()
        {
            HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(this.method), StandInSettings.MapUrl(this.url));
            if (this.uploadHandler != null)
            {
                message.Content = new ByteArrayContent(this.uploadHandler.data ?? new byte[0]);
            }
            foreach (KeyValuePair<string, string> header in this.requestHeaders)
            {
                if (message.Content != null && header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                {
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                else
                {
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            return message;
        }

        private void Complete(UnityWebRequestAsyncOperation operation, long code, byte[] body, string failure)
        {
            this.responseCode = code;
            this.isError = failure != null;
            this.error = failure;
            if (this.downloadHandler != null)
            {
                this.downloadHandler.SetData(body);
            }
            this.isDone = true;
            operation.SetDone();
        }
    }

    /// <summary>What Send returns: a coroutine yields on it until the request is done.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest webRequest)
        {
            this.webRequest = webRequest;
        }

        public UnityWebRequest webRequest { get; private set; }

        internal void SetDone()
        {
            this.done = true;
        }
    }
}

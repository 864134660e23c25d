// Stand-in for Unity's UnityEngine.Networking: UnityWebRequest over HttpClient (real HTTP) with Unity's
// result/error/responseCode; the request completes on the frame loop, so `await SendWebRequest()` resumes there.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public abstract class UploadHandler
    {
        internal byte[] payload;
        public string contentType { get; set; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { payload = data; }
    }

    public abstract class DownloadHandler
    {
        internal byte[] received;
        public string text => received == null ? "" : Encoding.UTF8.GetString(received);
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbDELETE = "DELETE";

        private static readonly HttpClient Http = new HttpClient(new SocketsHttpHandler { UseCookies = false }) { Timeout = Timeout.InfiniteTimeSpan };

        private readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();
        private UnityWebRequestAsyncOperation _op;

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone { get; private set; }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }
        public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, kHttpVerbDELETE); }

        /// <summary>Form-encoded POST; the string is sent url-escaped as Unity does.</summary>
        public static UnityWebRequest PostWwwForm(string uri, string form)
        {
            byte[] body = string.IsNullOrEmpty(form) ? null : Encoding.UTF8.GetBytes(Uri.EscapeDataString(form));
            var up = body == null ? null : new UploadHandlerRaw(body) { contentType = "application/x-www-form-urlencoded" };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), up);
        }

        public void SetRequestHeader(string name, string value) { _headers.Add(new KeyValuePair<string, string>(name, value)); }

        /// <summary>Starts the request; it completes in a frame after the reply (ConnectionError at once when the host is offline).</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_op != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its cannot be sent again");
            _op = new UnityWebRequestAsyncOperation();
            if (EngineHost.Offline)
            {
                Runtime.AddWaiter(() => { Finish(Result.ConnectionError, "Cannot resolve destination host", 0, null); return true; });
                return _op;
            }
            Task<(long code, byte[] body)> task = Task.Run(Send);
            Runtime.AddWaiter(() =>
            {
                if (isDone) return true;
                if (!task.IsCompleted) return false;
                var r = task.Result;
                // Every failed send, whether a name lookup, a refused connection or a dropped
                // link, becomes status 0 and this one message, where Unity reports the particular
                // failure, such as Cannot resolve destination host.
                if (r.code == 0) Finish(Result.ConnectionError, "Cannot connect to destination host", 0, null);
                else if (r.code >= 400) Finish(Result.ProtocolError, "HTTP/1.1 " + r.code + " " + ReasonPhrase(r.code), r.code, r.body);
                else Finish(Result.Success, null, r.code, r.body);
                return true;
            });
            return _op;
        }

        /// <summary>The reply's status and body; status 0 when no reply came.</summary>
        private async Task<(long, byte[])> Send()
        {
            try
            {
                using var msg = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler?.payload != null)
                {
                    msg.Content = new ByteArrayContent(uploadHandler.payload);
                    if (uploadHandler.contentType != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                }
                foreach (var h in _headers)
                {
                    if (h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                    {
                        if (msg.Content == null) msg.Content = new ByteArrayContent(new byte[0]);
                        msg.Content.Headers.Remove(h.Key);
                        msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    else
                    {
                        msg.Headers.Remove(h.Key);
                        msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                }
                using HttpResponseMessage resp = await Http.SendAsync(msg).ConfigureAwait(false);
                byte[] body = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                return ((long)resp.StatusCode, body);
            }
            catch (Exception) { return (0, null); }
        }

        private void Finish(Result r, string err, long code, byte[] body)
        {
            if (isDone) return;
            isDone = true;
            result = r;
            error = err;
            responseCode = code;
            if (downloadHandler != null) downloadHandler.received = body;
            _op.Complete();
        }

        private static string ReasonPhrase(long code)
        {
            string s = ((System.Net.HttpStatusCode)code).ToString();
            var sb = new StringBuilder();
            foreach (char c in s)
            {
                if (char.IsUpper(c) && sb.Length > 0) sb.Append(' ');
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Dispose does nothing here, where Unity releases the request's native memory and by
        /// default disposes its upload and download handlers.
        /// </summary>
        public void Dispose() { }
    }
}

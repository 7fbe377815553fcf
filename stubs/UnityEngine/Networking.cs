// Stands in for Unity's UnityWebRequest, DownloadHandler and WWWForm over real HTTP (HttpClient).
// The scripts name fixed hosts: the setting UNITY_WEB_REDIRECT=http://127.0.0.1:PORT, read for each
// request, replaces every request's scheme, host and port (path and query stay).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();
        internal readonly List<(string name, byte[] data, string file, string mime)> m_files = new List<(string, byte[], string, string)>();
        public void AddField(string fieldName, string value) { m_fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            m_files.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        internal HttpContent ToContent()
        {
            if (m_files.Count == 0) { return new FormUrlEncodedContent(m_fields); }
            MultipartFormDataContent mp = new MultipartFormDataContent();
            foreach (var f in m_fields) { mp.Add(new StringContent(f.Value, Encoding.UTF8), f.Key); }
            foreach (var f in m_files)
            {
                ByteArrayContent b = new ByteArrayContent(f.data);
                b.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(f.mime);
                mp.Add(b, f.name, f.file);
            }
            return mp;
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_data = new byte[0];
        public byte[] data { get { return m_data; } }
        public string text { get { return Encoding.UTF8.GetString(m_data); } }
        public bool isDone { get; internal set; }
        public void Dispose() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        /// <summary>
        /// In this stub every request gives up after 8 seconds and then ends as a ConnectionError
        /// with "Request timeout". Unity's UnityWebRequest has no timeout unless its timeout
        /// property is set.
        /// </summary>
        private static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(8) };
        private static int s_inFlight;
        internal static int InFlight { get { return Volatile.Read(ref s_inFlight); } }

        private WWWForm m_form;
        public string url { get; set; }
        public string method { get; set; } = "GET";
        /// <summary>
        /// Every request in this stub starts with a buffer download handler, even one made by the
        /// plain constructors. In Unity, new UnityWebRequest(url) leaves downloadHandler null, and
        /// only factory methods such as Get and Post attach one.
        /// </summary>
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandlerBuffer();
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public bool isDone { get; private set; }

        public UnityWebRequest() { }
        public UnityWebRequest(string url, string method = "GET") { this.url = url; this.method = method; }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET"); }
        public static UnityWebRequest Post(string uri, WWWForm formData) { return new UnityWebRequest(uri, "POST") { m_form = formData ?? new WWWForm() }; }
        public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? "").Replace("%20", "+"); }

        internal static string Redirect(string u)
        {
            string to = Environment.GetEnvironmentVariable("UNITY_WEB_REDIRECT");
            if (string.IsNullOrEmpty(to)) { return u; }
            Uri target = new Uri(to);
            UriBuilder b = new UriBuilder(new Uri(u)) { Scheme = target.Scheme, Host = target.Host, Port = target.Port };
            return b.Uri.AbsoluteUri;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation { webRequest = this };
            HttpRequestMessage msg;
            try
            {
                msg = new HttpRequestMessage(new HttpMethod(method), Redirect(url));
                if (m_form != null) { msg.Content = m_form.ToContent(); }
            }
            catch (Exception ex)
            {
                Done(op, Result.ConnectionError, ex.Message, null);
                return op;
            }
            Interlocked.Increment(ref s_inFlight);
            Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage resp = await s_client.SendAsync(msg))
                    {
                        byte[] body = await resp.Content.ReadAsByteArrayAsync();
                        int code = (int)resp.StatusCode;
                        if (code >= 400) { Done(op, Result.ProtocolError, "HTTP/1.1 " + code + " " + resp.ReasonPhrase, body); }
                        else { Done(op, Result.Success, null, body); }
                    }
                }
                catch (Exception ex) { Done(op, Result.ConnectionError, ex is OperationCanceledException ? "Request timeout" : "Cannot connect to destination host", null); }
                finally { msg.Dispose(); Interlocked.Decrement(ref s_inFlight); }
            });
            return op;
        }

        private void Done(UnityWebRequestAsyncOperation op, Result r, string err, byte[] body)
        {
            downloadHandler.m_data = body ?? new byte[0];
            downloadHandler.isDone = true;
            error = err;
            result = r;
            isDone = true;
            op.Finish();
        }

        /// <summary>
        /// This Dispose is empty. In Unity, Dispose frees the request's native resources, and using
        /// the request afterwards throws.
        /// </summary>
        public void Dispose() { }
    }
}

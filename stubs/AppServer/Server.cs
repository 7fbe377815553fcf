// Stand-in for the app's web server and for WeChat's sign-in web API (a plain stand-in: neither
// is rebuilt). HttpListener on 127.0.0.1; tables in memory from seed.json; files served from, and
// uploads written under, a fresh temp copy of www/ made at each Start. See shared/app-server.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace AppServer
{
    public class Server : IDisposable
    {
        private HttpListener m_listener;
        private Store m_store;
        private string m_www;
        private readonly object m_lock = new object();
        private static readonly JsonSerializerOptions s_json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        /// <summary>The temp copy of www/ this run serves and writes uploads to.</summary>
        public string WwwRoot { get { return m_www; } }
        public int Port { get; private set; }

        /// <summary>Loads seed.json, copies www/ to a fresh temp folder and listens on
        /// 127.0.0.1:port (0: a free port). Returns the port.</summary>
        public int Start(int port = 0)
        {
            Dispose();
            string data = FindData();
            m_www = Path.Combine(Path.GetTempPath(), "appserver-" + Guid.NewGuid().ToString("N"));
            Store.CopyDir(Path.Combine(data, "www"), m_www);
            m_store = new Store(File.ReadAllText(Path.Combine(data, "seed.json")), m_www);
            for (int tries = 0; ; tries++)
            {
                int p = port != 0 ? port : FreePort();
                HttpListener l = new HttpListener();
                l.Prefixes.Add("http://127.0.0.1:" + p + "/");
                try { l.Start(); }
                catch (HttpListenerException) { l.Close(); if (port != 0 || tries > 5) { throw; } continue; }
                m_listener = l;
                Port = p;
                break;
            }
            HttpListener listener = m_listener;
            Task.Run(() => Loop(listener));
            return Port;
        }

        public void Stop()
        {
            HttpListener l = m_listener;
            m_listener = null;
            if (l != null) { try { l.Close(); } catch (Exception) { } }
        }

        /// <summary>Stops and deletes the temp copy of www/.</summary>
        public void Dispose()
        {
            Stop();
            try { if (m_www != null && Directory.Exists(m_www)) { Directory.Delete(m_www, true); } } catch (Exception) { }
            m_www = null;
        }

        /// <summary>Copies of the shop rows of a table.</summary>
        public List<Dictionary<string, object>> Rows(string table) { lock (m_lock) { return Store.Copy(m_store.Shops(table)); } }
        /// <summary>Copies of the note rows of a table (each with "oid").</summary>
        public List<Dictionary<string, object>> Notes(string table) { lock (m_lock) { return Store.Copy(m_store.NoteList(table)); } }
        /// <summary>Copies of the users (the account in "_g").</summary>
        public List<Dictionary<string, object>> Users() { lock (m_lock) { return Store.Copy(m_store.UserList); } }

        private static string FindData()
        {
            foreach (string dir in new[] { Path.GetDirectoryName(typeof(Server).Assembly.Location), AppContext.BaseDirectory })
            {
                if (!string.IsNullOrEmpty(dir) && File.Exists(Path.Combine(dir, "seed.json"))) { return dir; }
            }
            throw new FileNotFoundException("seed.json not found beside " + typeof(Server).Assembly.Location);
        }

        private static int FreePort()
        {
            TcpListener t = new TcpListener(IPAddress.Loopback, 0);
            t.Start();
            int p = ((IPEndPoint)t.LocalEndpoint).Port;
            t.Stop();
            return p;
        }

        private async Task Loop(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(ctx));
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            try
            {
                HttpListenerRequest req = ctx.Request;
                string path = Uri.UnescapeDataString(req.Url.AbsolutePath);
                // The WeChat sign-in paths are answered on this same host and port. The real API
                // is on WeChat's own servers.
                if (path == "/sns/oauth2/access_token") { Reply(ctx, 200, WeChatToken(req.QueryString["code"])); }
                else if (path == "/sns/userinfo") { Reply(ctx, 200, WeChatUser(req.QueryString["access_token"], req.QueryString["openid"])); }
                else if (req.HttpMethod == "POST" && path.EndsWith("/server/post_app.php"))
                {
                    Dictionary<string, string> fields = new Dictionary<string, string>();
                    Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
                    ReadForm(req, fields, files);
                    string postData;
                    fields.TryGetValue("postData", out postData);
                    JsonObject res;
                    lock (m_lock)
                    {
                        res = m_store.Post(req.QueryString["webNo"], req.QueryString["type"], postData, files, req.Url.Host + ":" + req.Url.Port);
                    }
                    Reply(ctx, 200, res);
                }
                else { ServeFile(ctx, path); }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("AppServer: " + e);
                try { ctx.Response.StatusCode = 500; ctx.Response.Close(); } catch (Exception) { }
            }
        }

        private void ServeFile(HttpListenerContext ctx, string path)
        {
            string[] parts = path.Trim('/').Split('/');
            string rel = parts.Length > 1 ? string.Join("/", parts, 1, parts.Length - 1) : parts[0];
            string full = Path.GetFullPath(Path.Combine(m_www, rel));
            if (rel == "" || !full.StartsWith(m_www + Path.DirectorySeparatorChar) || !File.Exists(full))
            {
                ctx.Response.StatusCode = 404;
                Write(ctx, "text/plain", Encoding.UTF8.GetBytes("not found"));
                return;
            }
            string ext = Path.GetExtension(full).ToLowerInvariant();
            string type = ext == ".jpg" || ext == ".jpeg" ? "image/jpeg" : ext == ".png" ? "image/png"
                : ext == ".chao" || ext == ".txt" ? "text/plain; charset=utf-8" : "application/octet-stream";
            Write(ctx, type, File.ReadAllBytes(full));
        }

        // WeChat's sign-in stand-in: the token and openid are made from the code, the unionid from
        // the openid; a token that does not belong to the openid is refused as WeChat would.
        private static JsonObject WeChatToken(string code)
        {
            if (string.IsNullOrEmpty(code)) { return new JsonObject { ["errcode"] = 40029, ["errmsg"] = "invalid code" }; }
            // The real reply also carries expires_in, refresh_token and scope. Here the token and
            // openid are simply derived from the code, so the same code always gives the same
            // user.
            return new JsonObject { ["access_token"] = "AT_" + code, ["openid"] = "OP_" + code };
        }

        private static JsonObject WeChatUser(string token, string openid)
        {
            // The token must be exactly "AT_" plus the code taken from the openid. The real
            // endpoint checks a token it issued instead.
            if (string.IsNullOrEmpty(openid) || !openid.StartsWith("OP_") || token != "AT_" + openid.Substring(3))
            {
                return new JsonObject { ["errcode"] = 40001, ["errmsg"] = "invalid credential" };
            }
            string code = openid.Substring(3);
            return new JsonObject { ["openid"] = openid, ["unionid"] = "UN_" + code, ["nickname"] = "WeChat " + code, ["headimgurl"] = "" };
        }

        private static void Reply(HttpListenerContext ctx, int status, JsonObject o)
        {
            ctx.Response.StatusCode = status;
            Write(ctx, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(o.ToJsonString(s_json)));
        }

        private static void Write(HttpListenerContext ctx, string type, byte[] body)
        {
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }

        // Form parsing: application/x-www-form-urlencoded or multipart/form-data (file parts).
        private static void ReadForm(HttpListenerRequest req, Dictionary<string, string> fields, Dictionary<string, byte[]> files)
        {
            byte[] body;
            using (MemoryStream ms = new MemoryStream()) { req.InputStream.CopyTo(ms); body = ms.ToArray(); }
            string ct = req.ContentType ?? "";
            int b = ct.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (ct.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) && b >= 0)
            {
                string boundary = ct.Substring(b + 9).Split(';')[0].Trim().Trim('"');
                ParseMultipart(body, Encoding.ASCII.GetBytes("--" + boundary), fields, files);
                return;
            }
            foreach (string pair in Encoding.UTF8.GetString(body).Split('&'))
            {
                if (pair == "") { continue; }
                int eq = pair.IndexOf('=');
                string k = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                fields[k] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
        }

        private static void ParseMultipart(byte[] body, byte[] delim, Dictionary<string, string> fields, Dictionary<string, byte[]> files)
        {
            int pos = IndexOf(body, delim, 0);
            while (pos >= 0)
            {
                int start = pos + delim.Length;
                if (start + 2 <= body.Length && body[start] == '-' && body[start + 1] == '-') { break; }
                start += 2; // CRLF after the delimiter
                int next = IndexOf(body, delim, start);
                if (next < 0) { break; }
                int headEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                if (headEnd < 0 || headEnd > next) { break; }
                string head = Encoding.UTF8.GetString(body, start, headEnd - start);
                int dataStart = headEnd + 4, dataEnd = next - 2; // CRLF before the delimiter
                byte[] data = new byte[Math.Max(0, dataEnd - dataStart)];
                Array.Copy(body, dataStart, data, 0, data.Length);
                string name = HeaderParam(head, "name"), file = HeaderParam(head, "filename");
                if (name != null)
                {
                    if (file != null) { files[name] = data; }
                    else { fields[name] = Encoding.UTF8.GetString(data); }
                }
                pos = next;
            }
        }

        private static string HeaderParam(string head, string key)
        {
            foreach (string line in head.Split("\r\n"))
            {
                if (!line.StartsWith("Content-Disposition", StringComparison.OrdinalIgnoreCase)) { continue; }
                foreach (string p in line.Split(';'))
                {
                    string t = p.Trim();
                    if (t.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase)) { return t.Substring(key.Length + 1).Trim('"'); }
                }
            }
            return null;
        }

        private static int IndexOf(byte[] hay, byte[] needle, int from)
        {
            for (int i = from; i <= hay.Length - needle.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && hay[i + j] == needle[j]) { j++; }
                if (j == needle.Length) { return i; }
            }
            return -1;
        }
    }
}

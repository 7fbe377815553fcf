/*
 * Runs HttpLoad's coroutines on the engine against a loopback HttpListener that UNITY_WEB_REDIRECT
 * points to, so any https host in a test URL reaches handler(path). Each test resets the engine,
 * starts coroutines on a bare MonoBehaviour host and pumps frames with Engine.RunUntil until its
 * callbacks or wrappers report back.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// The app's own HttpLoad running on the engine stand-in.
public class EngineTests
{
    private class Host : MonoBehaviour { }

    // A loopback HTTP server answering each request with handler(path) -> (status, body).
    private sealed class LocalHttp : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();
        public int Hits;

        public LocalHttp(Func<string, (int, byte[])> handler)
        {
            // Binding port 0 lets the OS pick a free port; the probe is stopped so HttpListener
            // can take that same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            m_listener.Start();
            // From here on, the app's requests go to this port and keep only their path, which is
            // what the handler matches on, such as "/ok".
            Environment.SetEnvironmentVariable("UNITY_WEB_REDIRECT", "http://127.0.0.1:" + port);
            new Thread(() =>
            {
                while (m_listener.IsListening)
                {
                    HttpListenerContext ctx;
                    // GetContext throws once Dispose closes the listener, which ends this
                    // background thread.
                    try { ctx = m_listener.GetContext(); } catch (Exception) { return; }
                    // Counted with Interlocked because the test thread reads Hits while this
                    // thread updates it; the image test uses the count to prove a cached texture
                    // skipped the network.
                    Interlocked.Increment(ref Hits);
                    (int status, byte[] body) = handler(ctx.Request.Url.AbsolutePath);
                    ctx.Response.StatusCode = status;
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() { m_listener.Close(); }
    }

    private static (int, byte[]) Text(string s) { return (200, Encoding.UTF8.GetBytes(s)); }

    /// <summary>
    /// Lets a test see that a coroutine ended even when its callback never runs, as with a null
    /// callback or a body that is no image.
    /// </summary>
    private static IEnumerator Then(IEnumerator e, Action done)
    {
        yield return e;
        done();
    }

    private static Host NewHost() { return new GameObject("host").AddComponent<Host>(); }

    [Fact]
    public void DynGetAndDynPostHandFailedRequestsToTheCallback()
    {
        Engine.Reset();
        using (new LocalHttp(p => p == "/ok" ? Text("fine") : (500, new byte[0])))
        {
            Host host = NewHost();
            UnityWebRequest ok = null, bad = null, post = null;
            host.StartCoroutine(HttpLoad.DynGet("https://www.appserver.example/ok", r => ok = r));
            host.StartCoroutine(HttpLoad.DynGet("https://www.appserver.example/missing", r => bad = r));
            WWWForm form = new WWWForm();
            form.AddField("postData", "{}");
            host.StartCoroutine(HttpLoad.DynPost("https://www.appserver.example/post", form, r => post = r));
            bool nullDone = false;
            // With a null callback the coroutine must still run to its end without throwing, which
            // sets nullDone.
            host.StartCoroutine(Then(HttpLoad.DynGet("https://www.appserver.example/ok", null), () => nullDone = true));
            Assert.True(Engine.RunUntil(() => ok != null && bad != null && post != null && nullDone, 10));
            Assert.Equal("fine", ok.downloadHandler.text);
            Assert.True(string.IsNullOrEmpty(ok.error));
            // The 500 reply still reaches the callback, now carrying an error, and its empty body
            // yields no visible JSON.
            Assert.False(string.IsNullOrEmpty(bad.error));
            Assert.False(string.IsNullOrEmpty(post.error));
            Assert.Null(MainInit.GetVisibleJson(bad.downloadHandler.text));
        }
    }

    [Fact]
    public void DynImageCallsBackOnlyWithATextureAndReusesTheCachedOne()
    {
        Engine.Reset();
        Texture2D src = new Texture2D(3, 2);
        byte[] png = src.EncodeToPNG();
        using (LocalHttp http = new LocalHttp(p => p == "/a.png" ? (200, png) : Text("not an image")))
        {
            Host host = NewHost();
            int calls = 0, ended = 0;
            Texture first = null, second = null;
            // The text body cannot load as an image, so the callback must never fire, though the
            // coroutine still ends.
            host.StartCoroutine(Then(HttpLoad.DynImage("https://img.example/bad.png", t => calls++), () => ended++));
            host.StartCoroutine(Then(HttpLoad.DynImage("https://img.example/a.png", t => first = t, 60), () => ended++));
            Assert.True(Engine.RunUntil(() => ended == 2, 10));
            Assert.Equal(0, calls);
            Assert.Equal(3, first.width);
            Assert.Equal(2, first.height);
            host.StartCoroutine(HttpLoad.DynImage("https://img.example/a.png", t => second = t, 60));
            Assert.True(Engine.RunUntil(() => second != null, 10));
            // The repeat request returns the same Texture object, and Hits stays at 2: one for
            // bad.png, one for the first a.png, none for the repeat.
            Assert.Same(first, second);
            Assert.Equal(2, http.Hits);
        }
    }
}

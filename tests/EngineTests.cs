using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// The app's own engine-side classes (HttpLoad, MainInit's canvas stack, loading lock, pop bar,
// TopNavigation's title stack) running on the engine stand-in.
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
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            m_listener.Start();
            Environment.SetEnvironmentVariable("UNITY_WEB_REDIRECT", "http://127.0.0.1:" + port);
            new Thread(() =>
            {
                while (m_listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = m_listener.GetContext(); } catch (Exception) { return; }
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

    private static IEnumerator Then(IEnumerator e, Action done)
    {
        yield return e;
        done();
    }

    private static Host NewHost() { return new GameObject("host").AddComponent<Host>(); }

    private static IEnumerator Mark(Action a)
    {
        a();
        yield break;
    }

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
            host.StartCoroutine(Then(HttpLoad.DynGet("https://www.appserver.example/ok", null), () => nullDone = true));
            Assert.True(Engine.RunUntil(() => ok != null && bad != null && post != null && nullDone, 10));
            Assert.Equal("fine", ok.downloadHandler.text);
            Assert.True(string.IsNullOrEmpty(ok.error));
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
            host.StartCoroutine(Then(HttpLoad.DynImage("https://img.example/bad.png", t => calls++), () => ended++));
            host.StartCoroutine(Then(HttpLoad.DynImage("https://img.example/a.png", t => first = t, 60), () => ended++));
            Assert.True(Engine.RunUntil(() => ended == 2, 10));
            Assert.Equal(0, calls);
            Assert.Equal(3, first.width);
            Assert.Equal(2, first.height);
            host.StartCoroutine(HttpLoad.DynImage("https://img.example/a.png", t => second = t, 60));
            Assert.True(Engine.RunUntil(() => second != null, 10));
            Assert.Same(first, second);
            Assert.Equal(2, http.Hits);
        }
    }

    private static MainInit StartMain(LocalHttp http)
    {
        MainInit main = Program.BuildMainScene().GetComponent<MainInit>();
        Assert.True(Engine.RunUntil(() => main.m_canvas.childCount == 1 && main.m_canvas.GetChild(0).name == "TaskList", 10));
        Engine.Step(10);
        return main;
    }

    [Fact]
    public void CanvasStackShowsTheTopBarAndRunsTheBackAction()
    {
        Engine.Reset();
        using (LocalHttp http = new LocalHttp(p => p == "/config.chao" ? Text("v1") : (404, new byte[0])))
        {
            MainInit main = StartMain(http);
            Assert.True(main.m_bottomNavigation.m_target.activeSelf);
            Assert.False(main.m_topNavigation.m_target.activeSelf);

            bool backRan = false;
            GameObject page = MainInit.PushCanvas("Note", "隐私政策", o => Mark(() => backRan = true));
            Assert.Equal("Note", page.name);
            Assert.True(main.m_topNavigation.m_target.activeSelf);
            Assert.Equal("隐私政策", main.m_topNavigation.m_title.text);
            Assert.False(main.m_bottomNavigation.m_target.activeSelf);
            Engine.Step(10);

            GameObject again = MainInit.ReloadCanvas();
            Engine.Step();
            Assert.False(page);
            Assert.True(again);
            Assert.NotNull(again.GetComponent<Note>());
            Assert.Equal(2, main.m_canvas.childCount);

            MainInit.PopCanvas();
            Assert.True(backRan);
            Engine.Step(2);
            Assert.Equal(1, main.m_canvas.childCount);
            Assert.False(main.m_topNavigation.m_target.activeSelf);
            Assert.True(main.m_bottomNavigation.m_target.activeSelf);
        }
    }

    [Fact]
    public void TopNavigationRestoresTitleAndMenuOnPop()
    {
        Engine.Reset();
        using (LocalHttp http = new LocalHttp(p => p == "/config.chao" ? Text("v1") : (404, new byte[0])))
        {
            MainInit main = StartMain(http);
            TopNavigation top = main.m_topNavigation;
            MainInit.PushCanvas("Note", "First");
            MainInit.HasMenu(true);
            MainInit.PushCanvas("Note", "Second");
            Assert.Equal("Second", top.m_title.text);
            Assert.True(top.m_topMenu.activeSelf);
            Engine.Step(10);
            MainInit.PopCanvas();
            Assert.Equal("First", top.m_title.text);
            Assert.False(top.m_topMenu.activeSelf);
            Engine.Step(2);
            Assert.Equal("", EngineConsole.Execute("tap m_target/m_back"));
            Engine.Step(2);
            Assert.Equal("", top.m_title.text);
            Assert.False(top.m_target.activeSelf);
        }
    }

    [Fact]
    public void LoadingLockAndPopBar()
    {
        Engine.Reset();
        using (LocalHttp http = new LocalHttp(p => p == "/config.chao" ? Text("v1") : (404, new byte[0])))
        {
            MainInit main = StartMain(http);
            Assert.False(MainInit.IsLoading());
            MainInit.LockLoading();
            MainInit.LockLoading();
            Assert.True(MainInit.IsLoading());
            Assert.True(main.m_loadBar.target.activeSelf);
            MainInit.UnlockLoading();
            Assert.True(MainInit.IsLoading());
            MainInit.UnlockLoading();
            Assert.False(MainInit.IsLoading());
            Assert.False(main.m_loadBar.target.activeSelf);

            GameObject a = new GameObject("a"), b = new GameObject("b");
            a.transform.SetParent(main.m_root, false);
            b.transform.SetParent(main.m_root, false);
            Transform back = MainInit.ShowPopBar(a);
            Assert.Same(main.m_root, back);
            Assert.True(main.m_popBar.target.activeSelf);
            MainInit.ShowPopBar(b);
            Assert.False(a.activeSelf);
            MainInit.HidePopBar(b, back);
            Assert.True(a.activeSelf);
            Assert.True(main.m_popBar.target.activeSelf);
            MainInit.HidePopBar(a, back);
            Assert.False(main.m_popBar.target.activeSelf);
            Assert.Same(main.m_root, a.transform.parent);
        }
    }
}

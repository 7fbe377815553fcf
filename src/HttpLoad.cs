using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// HTTP 协程：DynGet/DynPost 不论成功失败都把完成的请求交给回调 (回调可为 null)；
/// DynImage 只在解码出图片时回调，cacheSeconds > 0 时复用这段时间内取过的图片。
/// </summary>
public class HttpLoad
{
    private struct CacheStr { public Texture texture; public DateTime time; }
    private static Dictionary<string, CacheStr> m_cache = new Dictionary<string, CacheStr>();

    /// <summary>
    /// Coroutines for a MonoBehaviour's StartCoroutine. DynGet and DynPost pass the finished
    /// request to the callback, and the callback must check the request's error itself. DynImage
    /// first looks in a static cache shared by all callers and keyed by the exact URL string. On a
    /// miss or a stale entry it downloads and decodes the image, and stores it only when the caller
    /// asked for caching.
    /// </summary>
    public static IEnumerator DynGet(string __url, Action<UnityWebRequest> __cb)
    {
        UnityWebRequest request = UnityWebRequest.Get(__url);
        yield return request.SendWebRequest();
        if (__cb != null) { __cb(request); }
    }

    public static IEnumerator DynPost(string __url, WWWForm __form, Action<UnityWebRequest> __cb)
    {
        UnityWebRequest request = UnityWebRequest.Post(__url, __form);
        yield return request.SendWebRequest();
        if (__cb != null) { __cb(request); }
    }

    public static IEnumerator DynImage(string __url, Action<Texture> __cb, int __cacheSeconds = 0)
    {
        CacheStr cache;
        // The age is checked against this call's own window. A hit does not refresh the stored
        // time, so an entry expires counting from its download.
        if (__cacheSeconds > 0 && m_cache.TryGetValue(__url, out cache) && cache.texture != null
            && (DateTime.Now - cache.time).TotalSeconds < __cacheSeconds)
        {
            if (__cb != null) { __cb(cache.texture); }
            yield break;
        }
        UnityWebRequest request = UnityWebRequest.Get(__url);
        yield return request.SendWebRequest();
        // On a network error or bytes that are not an image, the coroutine ends without calling
        // the callback at all.
        if (!string.IsNullOrEmpty(request.error)) { yield break; }
        // The 2x2 size is only a starting size; LoadImage resizes the texture to the decoded
        // image.
        Texture2D texture = new Texture2D(2, 2);
        if (!texture.LoadImage(request.downloadHandler.data)) { yield break; }
        if (__cacheSeconds > 0)
        {
            // A newer download replaces the entry for the URL. Nothing in this class removes
            // entries.
            m_cache[__url] = new CacheStr { texture = texture, time = DateTime.Now };
        }
        if (__cb != null) { __cb(texture); }
    }
}

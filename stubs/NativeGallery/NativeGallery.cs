// Stands in for the NativeGallery plug-in (the phone's gallery picker). GetImageFromGallery keeps
// the request pending until the console answers it: `pick PATH` hands PATH (made absolute) to the
// callback, `pick` alone cancels (null), as a person choosing in the gallery would. A newer request
// replaces a pending one. LoadImageAtPath decodes the file (PNG/JPEG) into a Texture2D.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class NativeGallery
{
    public enum Permission { Denied = 0, Granted = 1, ShouldAsk = 2 }

    public delegate void MediaPickCallback(string path);

    private static MediaPickCallback s_pending;

    [ModuleInitializer]
    internal static void RegisterConsole()
    {
        EngineConsole.Register("pick", Pick);
    }

    public static Permission GetImageFromGallery(MediaPickCallback callback, string title = "", string mime = "image/*", int maxSize = -1)
    {
        s_pending = callback;
        return Permission.Granted;
    }

    public static Texture2D LoadImageAtPath(string imagePath, int maxSize = -1, bool markTextureNonReadable = true, bool generateMipmaps = true, bool linearColorSpace = false)
    {
        try
        {
            Texture2D texture = new Texture2D(2, 2);
            return texture.LoadImage(File.ReadAllBytes(imagePath)) ? texture : null;
        }
        catch (Exception e)
        {
            Debug.Log("NativeGallery: cannot load " + imagePath + ": " + e.Message);
            return null;
        }
    }

    private static string Pick(string __arg)
    {
        MediaPickCallback callback = s_pending;
        if (callback == null)
        {
            return "no gallery pick pending";
        }
        s_pending = null;
        string path = __arg.Trim() == "" ? null : Path.GetFullPath(__arg.Trim());
        callback(path);
        return path == null ? "pick cancelled" : "picked " + path;
    }
}

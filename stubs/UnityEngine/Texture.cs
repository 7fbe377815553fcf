// Stands in for Unity's Texture and Texture2D: pixels held in memory (row 0 at the bottom, as in
// Unity), PNG/JPEG decoded with StbImageSharp and encoded with StbImageWriteSharp.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;
using ReadComponents = StbImageSharp.ColorComponents;
using WriteComponents = StbImageWriteSharp.ColorComponents;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private Color32[] m_pixels;

        public Texture2D(int width, int height)
        {
            Engine.MainThreadOnly("Texture2D");
            Resize(width, height);
        }

        private void Resize(int w, int h)
        {
            width = Math.Max(0, w);
            height = Math.Max(0, h);
            m_pixels = new Color32[width * height];
        }

        public Color32[] GetPixels32() { return (Color32[])m_pixels.Clone(); }
        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < m_pixels.Length) { throw new ArgumentException("Texture2D.SetPixels32: array size is wrong"); }
            Array.Copy(colors, m_pixels, m_pixels.Length);
        }
        /// <summary>
        /// Out-of-range coordinates are always clamped to the nearest edge pixel in this stub, so
        /// GetPixelBilinear clamps too. Unity clamps or repeats them according to the texture's
        /// wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y)
        {
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return m_pixels.Length == 0 ? Color.clear : (Color)m_pixels[y * width + x];
        }
        public void SetPixel(int x, int y, Color c)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) { m_pixels[y * width + x] = c; }
        }
        public Color GetPixelBilinear(float u, float v)
        {
            if (m_pixels.Length == 0) { return Color.clear; }
            float fx = u * width - 0.5f, fy = v * height - 0.5f;
            int x0 = Mathf.FloorToInt(fx), y0 = Mathf.FloorToInt(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx);
            Color b = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
            return Color.Lerp(a, b, ty);
        }
        public Color[] GetPixels() { return GetPixels(0, 0, width, height); }
        public Color[] GetPixels(int x, int y, int w, int h)
        {
            Color[] r = new Color[w * h];
            for (int j = 0; j < h; j++) { for (int i = 0; i < w; i++) { r[j * w + i] = GetPixel(x + i, y + j); } }
            return r;
        }
        public void SetPixels(Color[] colors) { SetPixels(0, 0, width, height, colors); }
        public void SetPixels(int x, int y, int w, int h, Color[] colors)
        {
            if (colors == null || colors.Length < w * h) { throw new ArgumentException("Texture2D.SetPixels: array size is wrong"); }
            for (int j = 0; j < h; j++) { for (int i = 0; i < w; i++) { SetPixel(x + i, y + j, colors[j * w + i]); } }
        }
        /// <summary>
        /// Both Apply overloads do nothing in this stub because the pixels live only in this array,
        /// so SetPixel changes take effect at once. In Unity, Apply uploads the changed pixels to
        /// the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }

        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) { return false; }
            ImageResult img;
            try { img = ImageResult.FromMemory(data, ReadComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            Resize(img.Width, img.Height);
            for (int y = 0; y < height; y++)
            {
                int src = (height - 1 - y) * width * 4;
                for (int x = 0; x < width; x++, src += 4)
                {
                    m_pixels[y * width + x] = new Color32(img.Data[src], img.Data[src + 1], img.Data[src + 2], img.Data[src + 3]);
                }
            }
            return true;
        }

        private byte[] TopDownBytes(int comps)
        {
            byte[] b = new byte[width * height * comps];
            int o = 0;
            for (int y = height - 1; y >= 0; y--)
            {
                for (int x = 0; x < width; x++)
                {
                    Color32 c = m_pixels[y * width + x];
                    b[o++] = c.r; b[o++] = c.g; b[o++] = c.b;
                    if (comps == 4) { b[o++] = c.a; }
                }
            }
            return b;
        }

        public byte[] EncodeToPNG()
        {
            Engine.MainThreadOnly("EncodeToPNG");
            if (width == 0 || height == 0) { return null; }
            using (MemoryStream ms = new MemoryStream())
            {
                new ImageWriter().WritePng(TopDownBytes(4), width, height, WriteComponents.RedGreenBlueAlpha, ms);
                return ms.ToArray();
            }
        }

        public byte[] EncodeToJPG(int quality = 75)
        {
            Engine.MainThreadOnly("EncodeToJPG");
            if (width == 0 || height == 0) { return null; }
            using (MemoryStream ms = new MemoryStream())
            {
                new ImageWriter().WriteJpg(TopDownBytes(3), width, height, WriteComponents.RedGreenBlue, ms, quality);
                return ms.ToArray();
            }
        }
    }
}

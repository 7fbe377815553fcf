// Stands in for ZXing's Unity writer: ZXing.BarcodeWriter, whose Write(string) gives the code as
// Color32[] pixels, black on white, for Texture2D.SetPixels32. The encoding is ZXing.Net's own
// (BarcodeWriter<Color32[]>); this only renders its bit matrix. Unity's pixel rows start at the
// bottom, so the matrix's top row is written last and the code reads upright on the texture.
using ZXing.Common;
using ZXing.Rendering;
using UnityEngine;

namespace ZXing
{
    public class BarcodeWriter : BarcodeWriter<Color32[]>
    {
        public BarcodeWriter()
        {
            Renderer = new Color32Renderer();
        }
    }

    public class Color32Renderer : IBarcodeRenderer<Color32[]>
    {
        public Color32 Foreground = new Color32(0, 0, 0, 255);
        public Color32 Background = new Color32(255, 255, 255, 255);

        public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content)
        {
            return Render(matrix, format, content, null);
        }

        public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
        {
            int w = matrix.Width, h = matrix.Height;
            Color32[] pixels = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                int row = (h - 1 - y) * w;
                for (int x = 0; x < w; x++)
                {
                    pixels[row + x] = matrix[x, y] ? Foreground : Background;
                }
            }
            return pixels;
        }
    }
}

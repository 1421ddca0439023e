// Stand-in for the Unity engine (UnityEngine): textures holding their pixels in memory; image files are
// decoded by StbImageSharp and encoded by StbImageWriteSharp.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    /// <summary>A texture whose pixels are kept as Color32, row 0 at the bottom as in Unity.</summary>
    public class Texture2D : Texture
    {
        private Color32[] pixels;

        public Texture2D(int width, int height)
        {
            this.Allocate(width, height);
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])this.pixels.Clone();
        }

        public void SetPixels32(Color32[] colors)
        {
            this.CheckLength(colors.Length);
            Array.Copy(colors, this.pixels, colors.Length);
        }

        /// <summary>Nothing to upload: the pixels are already where readers find them.</summary>
        public void Apply()
        {
        }

        /// <summary>Replaces size and pixels with the decoded PNG/JPG; false (texture untouched) if it does not decode.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return false;
            }
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            if (image == null || image.Data == null)
            {
                return false;
            }
            this.Allocate(image.Width, image.Height);
            for (int y = 0; y < this.height; y++)
            {
                // Files store the top row first; Unity's row 0 is the bottom.
                int src = (this.height - 1 - y) * this.width * 4;
                for (int x = 0; x < this.width; x++, src += 4)
                {
                    this.pixels[y * this.width + x] = new Color32(image.Data[src], image.Data[src + 1], image.Data[src + 2], image.Data[src + 3]);
                }
            }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new ImageWriter().WritePng(this.TopDownBytes(), this.width, this.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }

        /// <summary>At quality 75, Unity's default.</summary>
        public byte[] EncodeToJPG()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new ImageWriter().WriteJpg(this.TopDownBytes(), this.width, this.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, 75);
                return stream.ToArray();
            }
        }

        private void Allocate(int width, int height)
        {
            if (width <= 0 || height <= 0)
            {
                throw new ArgumentException(string.Format("Texture2D: invalid size {0}x{1}", width, height));
            }
            this.width = width;
            this.height = height;
            this.pixels = new Color32[width * height];
        }

        private void CheckLength(int length)
        {
            if (length != this.pixels.Length)
            {
                throw new ArgumentException(string.Format("Texture2D: {0} colors given for {1}x{2} pixels", length, this.width, this.height));
            }
        }

        private byte[] TopDownBytes()
        {
            byte[] bytes = new byte[this.width * this.height * 4];
            int dst = 0;
            for (int y = this.height - 1; y >= 0; y--)
            {
                for (int x = 0; x < this.width; x++)
                {
                    Color32 c = this.pixels[y * this.width + x];
                    bytes[dst++] = c.r;
                    bytes[dst++] = c.g;
                    bytes[dst++] = c.b;
                    bytes[dst++] = c.a;
                }
            }
            return bytes;
        }
    }
}

// Stand-ins for the engine's textures (UnityEngine.Texture, Texture2D, RenderTexture and its format
// enums): sizes and settings only; no pixels are ever drawn, so none are held.
using System;
using System.Buffers.Binary;

namespace UnityEngine
{
    public class Texture : Object
    {
        internal Texture()
        {
        }

        public virtual int width { get; set; }

        public virtual int height { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Copies from the screen or the active render texture, which hold no pixels: nothing changes.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
        }

        public void Apply(bool updateMipmaps)
        {
        }

        /// <summary>A stub image: the PNG signature, then width and height (big-endian).</summary>
        public byte[] EncodeToPNG()
        {
            byte[] bytes = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 0, 0, 0, 0, 0 };
            BinaryPrimitives.WriteInt32BigEndian(bytes.AsSpan(8), width);
            BinaryPrimitives.WriteInt32BigEndian(bytes.AsSpan(12), height);
            return bytes;
        }

        /// <summary>A stub image: JPEG start marker, a frame header with height and width, end marker.</summary>
        public byte[] EncodeToJPG(int quality)
        {
            return new byte[]
            {
                0xFF, 0xD8, 0xFF, 0xC0, 0x00, 0x0B, 0x08,
                (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width,
                0x01, 0x01, 0x11, 0x00, 0xFF, 0xD9,
            };
        }
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
    }

    public enum RenderTextureReadWrite
    {
        sRGB = 2,
    }

    public sealed class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            this.width = width;
            this.height = height;
        }

        public bool useMipMap { get; set; }

        /// <summary>The render texture that ReadPixels reads from (null: the screen).</summary>
        public static RenderTexture active { get; set; }
    }
}

// Stand-ins for UnityEngine.Texture, Texture2D, RenderTexture and Cubemap (Unity engine): plain
// replacements. They keep their size, settings and (Texture2D) pixels; nothing is uploaded or drawn.
// The parameterless constructors give the blank placeholders that Resources.Load hands out for art.
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;

        public int width
        {
            get { return m_Width; }
        }

        public int height
        {
            get { return m_Height; }
        }
    }

    public sealed class Texture2D : Texture
    {
        Color32[] m_Pixels;

        public Texture2D() : this(0, 0)
        {
        }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
        {
        }

        /// <summary>
        /// Format, mip chain and linear are ignored: pixels stay plain Color32 with no mip levels,
        /// where Unity keeps the given format and builds mips.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Width = Math.Max(0, width);
            m_Height = Math.Max(0, height);
            m_Pixels = new Color32[m_Width * m_Height];
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])m_Pixels.Clone();
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != m_Pixels.Length)
            {
                Debug.LogError("SetPixels32 called with invalid number of pixels in the array");
                return;
            }
            Array.Copy(colors, m_Pixels, colors.Length);
        }

        /// <summary>Reads RGBA32 bytes, four per pixel, rows from the bottom up.</summary>
        public void LoadRawTextureData(byte[] data)
        {
            if (data == null || data.Length < m_Pixels.Length * 4)
                throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < m_Pixels.Length; i++)
                m_Pixels[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]);
        }

        /// <summary>Nothing to upload.</summary>
        public void Apply()
        {
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture() : this(0, 0, 0)
        {
        }

        public RenderTexture(int width, int height, int depth)
            : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            m_Width = width;
            m_Height = height;
        }

        public int antiAliasing { get; set; } = 1;
        public bool useDynamicScale { get; set; }

        /// <summary>Nothing to allocate.</summary>
        public bool Create()
        {
            return true;
        }

        /// <summary>Nothing to free.</summary>
        public void Release()
        {
        }
    }

    public sealed class Cubemap : Texture
    {
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum RenderTextureFormat
    {
        Default = 7
    }

    public enum RenderTextureReadWrite
    {
        Default = 0,
        Linear = 1
    }
}

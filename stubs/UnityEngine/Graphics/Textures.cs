// Stand-in for UnityEngine (CoreModule): textures that keep their size and pixels, render textures, sprites; PNG encode/size-decode.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { RGBA32, ARGB32 }
    public enum RenderTextureFormat { Default, ARGB64, R8 }

    public class Texture : Object
    {
        internal int m_Width, m_Height;
        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        // Texture memory statistics: nothing is uploaded here, so all are zero.
        public static ulong currentTextureMemory => 0;
        public static ulong desiredTextureMemory => 0;
        public static ulong targetTextureMemory => 0;
        public static ulong totalTextureMemory => 0;
        public static ulong nonStreamingTextureMemory => 0;
        public static ulong nonStreamingTextureCount => 0;
        public static ulong streamingTextureCount => 0;
        public static ulong streamingMipmapUploadCount => 0;
        public static ulong streamingRendererCount => 0;
        public static ulong streamingTextureLoadingCount => 0;
        public static ulong streamingTexturePendingLoadCount => 0;
    }

    public class Texture2D : Texture
    {
        Color[] m_Pixels;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        /// <summary>
        /// mipChain and linear are accepted but not kept, so there are no mip levels and no
        /// colour-space flag, unlike Unity.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Width = Math.Max(0, width); m_Height = Math.Max(0, height); format = textureFormat;
            m_Pixels = new Color[m_Width * m_Height];
        }


        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat) { x = ((x % width) + width) % width; y = ((y % height) + height) % height; }
            else { x = Math.Clamp(x, 0, width - 1); y = Math.Clamp(y, 0, height - 1); }
            return y * width + x;
        }
        public void SetPixel(int x, int y, Color color) { if (width > 0 && height > 0) m_Pixels[Index(x, y)] = color; }
        /// <summary>
        /// An array shorter than width × height fills only its first pixels, unlike Unity, which
        /// rejects it with an error.
        /// </summary>
        public void SetPixels(Color[] colors) { Array.Copy(colors, m_Pixels, Math.Min(colors.Length, m_Pixels.Length)); }
        /// <summary>
        /// Empty, because the pixels set above already are the texture's data, whereas Unity
        /// uploads them to the GPU here; updateMipmaps is ignored.
        /// </summary>
        public void Apply(bool updateMipmaps) { }
        public bool Reinitialize(int width, int height)
        {
            m_Width = width; m_Height = height; m_Pixels = new Color[width * height];
            return true;
        }

        internal byte[] ToPng()
        {
            using var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color32 c = m_Pixels[y * width + x];
                    raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a);
                }
            }
            using var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) raw.WriteTo(zs);
            using var o = new MemoryStream();
            o.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var hdr = new byte[13];
            WriteBE(hdr, 0, width); WriteBE(hdr, 4, height); hdr[8] = 8; hdr[9] = 6;
            Chunk(o, "IHDR", hdr); Chunk(o, "IDAT", z.ToArray()); Chunk(o, "IEND", Array.Empty<byte>());
            return o.ToArray();
        }
        static void WriteBE(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            WriteBE(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8); s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFFu;
            void Add(byte b) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1; }
            for (int i = 4; i < 8; i++) Add(head[i]);
            foreach (var b in data) Add(b);
            crc ^= 0xFFFFFFFFu;
            var c = new byte[4]; WriteBE(c, 0, (int)crc); s.Write(c, 0, 4);
        }

        // Reads the image's size from a PNG or JPEG header; pixel contents are not decoded (all white).
        internal bool LoadHeader(byte[] data)
        {
            int w = 0, h = 0;
            if (data == null || data.Length < 24) return false;
            if (data[0] == 137 && data[1] == 80 && data[2] == 78 && data[3] == 71)
            {
                w = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
                h = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            }
            else if (data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < data.Length)
                {
                    if (data[i] != 0xFF) { i++; continue; }
                    byte m = data[i + 1];
                    int len = data[i + 2] << 8 | data[i + 3];
                    if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                    {
                        h = data[i + 5] << 8 | data[i + 6]; w = data[i + 7] << 8 | data[i + 8];
                        break;
                    }
                    i += 2 + len;
                }
            }
            if (w <= 0 || h <= 0) return false;
            Reinitialize(w, h);
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Color.white;
            return true;
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.LoadHeader(data);
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.ToPng();
    }

    public static class ScreenCapture
    {
        // Nothing is drawn, so the capture is a black image of the screen's size.
        public static Texture2D CaptureScreenshotAsTexture(int superSize = 1)
        {
            int k = Math.Max(1, superSize);
            var t = new Texture2D(Screen.width * k, Screen.height * k, TextureFormat.RGBA32, false);
            var px = new Color[t.width * t.height];
            for (int i = 0; i < px.Length; i++) px[i] = Color.black;
            t.SetPixels(px);
            return t;
        }
    }

    public struct RenderTextureDescriptor
    {
        public int width { get; set; }
        public int height { get; set; }
        public int msaaSamples { get; set; }
        public int volumeDepth { get; set; }
        public int mipCount { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public int depthBufferBits { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }
        public bool useDynamicScale { get; set; }
        public bool sRGB { get; set; }
        public bool enableRandomWrite { get; set; }

        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits) : this(width, height, colorFormat, depthBufferBits, -1) { }
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits, int mipCount)
        {
            this.width = width; this.height = height; this.colorFormat = colorFormat; this.depthBufferBits = depthBufferBits;
            this.mipCount = mipCount; msaaSamples = 1; volumeDepth = 1; useMipMap = false; autoGenerateMips = true;
            useDynamicScale = false; sRGB = true; enableRandomWrite = false;
        }
    }

    public class RenderTexture : Texture
    {
        RenderTextureDescriptor m_Desc;
        bool m_Created;

        public RenderTexture(RenderTextureDescriptor desc) { m_Desc = desc; m_Width = desc.width; m_Height = desc.height; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(new RenderTextureDescriptor(width, height, format, depth)) { }

        public static RenderTexture active { get; set; }
        /// <summary>
        /// Allocates nothing and always returns true, unlike Unity, which creates the GPU surface
        /// and can fail.
        /// </summary>
        public bool Create() { m_Created = true; return true; }
        public void Release() { m_Created = false; }
    }

    public enum SpriteMeshType { Tight }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        /// <summary>
        /// Always covers the full rect, whereas Unity's bounds for a Tight sprite follow its
        /// generated mesh, which can leave out transparent edges.
        /// </summary>
        public Bounds bounds => new Bounds(new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f),
                                           new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        /// <summary>
        /// extrude and meshType are ignored and no sprite mesh is built, unlike Unity, which uses
        /// them to generate the sprite's geometry.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null) return null;
            // The pivot is given normalised to the rect and kept in pixels.
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border };
        }
    }
}

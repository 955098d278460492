// Stand-in for Unity's Texture, Texture2D, RenderTexture, Sprite and ImageConversion: real pixel buffers, PNG encode/decode, no GPU.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, ETC_RGB4 = 34, ETC2_RGBA8 = 47, ASTC_4x4 = 48, R8 = 63 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16, ARGBInt = 17, RGInt = 18, RInt = 19, BGRA32 = 20, RGB111110Float = 22, RG32 = 23, RGBAUShort = 24, RG16 = 25 }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public class Texture : Object
    {
        internal int m_width, m_height;
        internal Color[] m_pixels;

        public virtual int width { get { return m_width; } set { throw new NotSupportedException("Texture.width can't be set"); } }
        public virtual int height { get { return m_height; } set { throw new NotSupportedException("Texture.height can't be set"); } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get { return wrapModeU; } set { wrapModeU = value; wrapModeV = value; } }
        public TextureWrapMode wrapModeU { get; set; }
        public TextureWrapMode wrapModeV { get; set; }
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        public virtual int mipmapCount { get { return 1; } }
        public virtual bool isReadable { get { return true; } }
        public Vector2 texelSize { get { return new Vector2(m_width > 0 ? 1f / m_width : 0f, m_height > 0 ? 1f / m_height : 0f); } }
        public static int masterTextureLimit { get; set; }
        /// <summary>
        /// Always IntPtr.Zero because no GPU texture exists, whereas Unity returns the native
        /// graphics handle.
        /// </summary>
        public IntPtr GetNativeTexturePtr() { return IntPtr.Zero; }

        // A fill (a camera's clear each frame) is kept as its colour and written into the buffer when the pixels are next read.
        private Color[] m_filledBuffer;
        private Color m_fillColor;

        private Color[] Buffer
        {
            get
            {
                int n = Math.Max(m_width, 0) * Math.Max(m_height, 0);
                if (m_pixels == null || m_pixels.Length != n) m_pixels = new Color[n];
                return m_pixels;
            }
        }

        internal Color[] Pixels
        {
            get
            {
                Color[] p = Buffer;
                if (m_filledBuffer != null)
                {
                    if (m_filledBuffer == p) for (int i = 0; i < p.Length; i++) p[i] = m_fillColor;
                    m_filledBuffer = null;
                }
                return p;
            }
        }
        internal Color SampleNearest(float u, float v)
        {
            Color[] p = Pixels;
            if (p.Length == 0) return new Color(0f, 0f, 0f, 0f);
            int x = Wrap((int)Math.Floor(u * m_width), m_width, wrapModeU), y = Wrap((int)Math.Floor(v * m_height), m_height, wrapModeV);
            return p[y * m_width + x];
        }
        internal static int Wrap(int i, int size, TextureWrapMode mode)
        {
            if (mode == TextureWrapMode.Clamp || mode == TextureWrapMode.MirrorOnce) return Math.Min(Math.Max(i, 0), size - 1);
            int m = ((i % size) + size) % size;
            if (mode == TextureWrapMode.Mirror && ((i < 0 ? -i - 1 : i) / size) % 2 == 1) m = size - 1 - m;
            return m;
        }
        internal static void Fill(Texture t, Color c) { t.m_filledBuffer = t.Buffer; t.m_fillColor = c; }
        internal static void CopyScaled(Texture src, Texture dst)
        {
            Color[] d = dst.Pixels;
            for (int y = 0; y < dst.m_height; y++)
                for (int x = 0; x < dst.m_width; x++)
                    d[y * dst.m_width + x] = src.SampleNearest((x + 0.5f) / dst.m_width, (y + 0.5f) / dst.m_height);
        }
    }

    public class Texture2D : Texture
    {
        private static Texture2D s_white, s_black;

        private Texture2D() : this(2, 2) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_width = width; m_height = height; format = textureFormat; m_mipChain = mipChain;
            Fill(this, new Color(1f, 1f, 1f, 1f) * 0.8039216f);
        }
        private bool m_mipChain;

        public TextureFormat format { get; private set; }
        public override int mipmapCount { get { return m_mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(m_width, m_height)), 2)) : 1; } }
        public static Texture2D whiteTexture { get { if (s_white == null) { s_white = new Texture2D(4, 4); Fill(s_white, new Color(1f, 1f, 1f, 1f)); } return s_white; } }
        public static Texture2D blackTexture { get { if (s_black == null) { s_black = new Texture2D(4, 4); Fill(s_black, new Color(0f, 0f, 0f, 0f)); } return s_black; } }

        public Color GetPixel(int x, int y)
        {
            if (m_width == 0 || m_height == 0) return new Color(0f, 0f, 0f, 0f);
            return Pixels[Wrap(y, m_height, wrapModeV) * m_width + Wrap(x, m_width, wrapModeU)];
        }
        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * m_width - 0.5f, fy = v * m_height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx), b = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
            return Color.Lerp(a, b, ty);
        }
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_width || y >= m_height) return;
            Pixels[y * m_width + x] = Quantize(color);
        }
        public Color[] GetPixels() { return (Color[])Pixels.Clone(); }
        /// <summary>
        /// The mip level is ignored and level 0 is returned, where Unity returns that level's
        /// pixels.
        /// </summary>
        public Color[] GetPixels(int miplevel) { return GetPixels(); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel(x + i, y + j);
            return r;
        }
        public void SetPixels(Color[] colors) { SetPixels(0, 0, m_width, m_height, colors); }
        /// <summary>
        /// Writes to any other mip level are dropped, where Unity writes that level.
        /// </summary>
        public void SetPixels(Color[] colors, int miplevel) { if (miplevel == 0) SetPixels(colors); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public Color32[] GetPixels32() { Color[] p = Pixels; var r = new Color32[p.Length]; for (int i = 0; i < p.Length; i++) r[i] = p[i]; return r; }
        public void SetPixels32(Color32[] colors) { Color[] p = Pixels; for (int i = 0; i < p.Length && i < colors.Length; i++) p[i] = colors[i]; }
        /// <summary>
        /// The Apply overloads and Compress do nothing here. Pixels are read straight from the
        /// buffer, no mips are built, makeNoLongerReadable leaves isReadable true, and the format
        /// never changes. Unity instead uploads the pixels, regenerates mips, and can drop the CPU
        /// copy or compress.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public void Compress(bool highQuality) { }
        public bool Resize(int width, int height) { m_width = width; m_height = height; m_pixels = null; return true; }
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { this.format = format; m_mipChain = hasMipMap; return Resize(width, height); }
        public bool Reinitialize(int width, int height) { return Resize(width, height); }

        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }
        /// <summary>
        /// With no active render texture, the copied pixels are opaque black, where Unity reads
        /// from the screen. recalculateMipMaps is ignored.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            RenderTexture src = RenderTexture.active;
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++)
                {
                    int x = sx + i, y = sy + j;
                    Color c = src != null && x >= 0 && y >= 0 && x < src.width && y < src.height ? src.Pixels[y * src.width + x] : new Color(0f, 0f, 0f, 1f);
                    SetPixel(destX + i, destY + j, c);
                }
        }

        /// <summary>
        /// Every format but RGB24 comes out as 4 bytes per pixel in R,G,B,A order, including
        /// ARGB32, BGRA32, float and compressed ones, while Unity returns the bytes in the
        /// texture's own layout. For example, a 2×2 RGBA32 texture gives 16 bytes.
        /// </summary>
        public byte[] GetRawTextureData()
        {
            bool rgb = format == TextureFormat.RGB24;
            Color[] p = Pixels;
            var r = new byte[p.Length * (rgb ? 3 : 4)];
            for (int i = 0, k = 0; i < p.Length; i++)
            {
                Color32 c = p[i];
                r[k++] = c.r; r[k++] = c.g; r[k++] = c.b;
                if (!rgb) r[k++] = c.a;
            }
            return r;
        }
        /// <summary>
        /// Reads the layout that GetRawTextureData writes. A short array fills only the leading
        /// pixels and leaves the rest unchanged, where Unity throws when the data is too small.
        /// </summary>
        public void LoadRawTextureData(byte[] data)
        {
            bool rgb = format == TextureFormat.RGB24;
            Color[] p = Pixels;
            for (int i = 0, k = 0; i < p.Length && k + (rgb ? 2 : 3) < data.Length; i++)
            {
                byte a = 255, r = data[k++], g = data[k++], b = data[k++];
                if (!rgb) a = data[k++];
                p[i] = new Color32(r, g, b, a);
            }
        }

        public byte[] EncodeToPNG() { return ImageConversion.EncodeToPNG(this); }
        public bool LoadImage(byte[] data) { return ImageConversion.LoadImage(this, data, false); }
        public bool LoadImage(byte[] data, bool markNonReadable) { return ImageConversion.LoadImage(this, data, markNonReadable); }

        internal Color Quantize(Color c)
        {
            if (format == TextureFormat.RGBAFloat || format == TextureFormat.RGBAHalf || format == TextureFormat.RFloat || format == TextureFormat.RHalf) return c;
            Color32 q = c;
            if (format == TextureFormat.RGB24) q.a = 255;
            return q;
        }
        internal void SetSize(int w, int h) { m_width = w; m_height = h; m_pixels = null; }
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> s_temporaryPool = new List<RenderTexture>();
        private bool m_created;

        private RenderTexture() : this(256, 256, 24) { }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            m_width = width; m_height = height; this.depth = depth; this.format = format; this.readWrite = readWrite;
        }
        public RenderTexture(RenderTexture other) : this(other.width, other.height, other.depth, other.format, other.readWrite) { }

        public static RenderTexture active { get; set; }
        public override int width { get { return m_width; } set { m_width = value; m_pixels = null; } }
        public override int height { get { return m_height; } set { m_height = value; m_pixels = null; } }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public RenderTextureReadWrite readWrite { get; private set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public bool enableRandomWrite { get; set; }
        public bool sRGB { get { return readWrite == RenderTextureReadWrite.sRGB; } }
        public int volumeDepth { get; set; } = 1;

        public bool Create() { m_created = true; return true; }
        public bool IsCreated() { return m_created; }
        public void Release() { m_created = false; m_pixels = null; }
        public void DiscardContents() { }
        public void DiscardContents(bool discardColor, bool discardDepth) { }
        public void MarkRestoreExpected() { }
        public void GenerateMips() { }

        public static RenderTexture GetTemporary(int width, int height) { return GetTemporary(width, height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default, 1); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default, RenderTextureReadWrite.Default, 1); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) { return GetTemporary(width, height, depthBuffer, format, RenderTextureReadWrite.Default, 1); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) { return GetTemporary(width, height, depthBuffer, format, readWrite, 1); }
        /// <summary>
        /// A pooled texture is reused when its size, depth, format and antiAliasing match, whatever
        /// its readWrite, which Unity also matches on. Pooled textures stay in the list forever,
        /// while Unity frees the ones left unused for a few frames.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
        {
            for (int i = 0; i < s_temporaryPool.Count; i++)
            {
                RenderTexture rt = s_temporaryPool[i];
                if (rt.m_width == width && rt.m_height == height && rt.depth == depthBuffer && rt.format == format && rt.antiAliasing == antiAliasing)
                {
                    s_temporaryPool.RemoveAt(i);
                    return rt;
                }
            }
            var created = new RenderTexture(width, height, depthBuffer, format, readWrite) { antiAliasing = antiAliasing, name = "TempBuffer" };
            created.Create();
            return created;
        }
        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !s_temporaryPool.Contains(temp)) s_temporaryPool.Add(temp);
        }
    }

    public sealed class Sprite : Object
    {
        private Sprite() { pixelsPerUnit = 100f; }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect { get { return rect; } }
        public Vector2 textureRectOffset { get { return Vector2.zero; } }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }
        public bool packed { get { return false; } }
        public Texture2D associatedAlphaSplitTexture { get { return null; } }
        public Bounds bounds
        {
            get
            {
                Vector2 size = rect.size;
                Vector2 c = (size * 0.5f - pivot) / pixelsPerUnit;
                return new Bounds(new Vector3(c.x, c.y, 0f), new Vector3(size.x / pixelsPerUnit, size.y / pixelsPerUnit, 0f));
            }
        }
        public Vector2[] uv
        {
            get
            {
                float w = texture != null ? texture.width : 1f, h = texture != null ? texture.height : 1f;
                Rect r = rect;
                return new[] { new Vector2(r.xMin / w, r.yMax / h), new Vector2(r.xMax / w, r.yMax / h), new Vector2(r.xMin / w, r.yMin / h), new Vector2(r.xMax / w, r.yMin / h) };
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) { return Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) { return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero); }
        /// <summary>
        /// extrude and meshType are ignored, so uv always gives the rect's four corners and
        /// textureRectOffset stays zero, whereas Unity can build a tight outline mesh.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null) return null;
            if (rect.xMin < 0 || rect.yMin < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
            {
                Debug.LogError("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ") from a " + texture.width + "x" + texture.height + " texture.");
                return null;
            }
            var s = new Sprite();
            s.texture = texture; s.rect = rect; s.pixelsPerUnit = pixelsPerUnit > 0f ? pixelsPerUnit : 100f; s.border = border;
            s.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            s.name = texture.name;
            return s;
        }
    }

    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            bool rgb = tex.format == TextureFormat.RGB24;
            int w = tex.width, h = tex.height, bpp = rgb ? 3 : 4;
            Color[] p = tex.Pixels;
            var raw = new MemoryStream();
            for (int y = h - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < w; x++)
                {
                    Color32 c = p[y * w + x];
                    raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b);
                    if (!rgb) raw.WriteByte(c.a);
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
            var o = new MemoryStream();
            o.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            WriteBE(ihdr, 0, (uint)w); WriteBE(ihdr, 4, (uint)h);
            ihdr[8] = 8; ihdr[9] = (byte)(rgb ? 2 : 6);
            WriteChunk(o, "IHDR", ihdr);
            WriteChunk(o, "IDAT", z.ToArray());
            WriteChunk(o, "IEND", new byte[0]);
            return o.ToArray();
        }

        public static bool LoadImage(this Texture2D tex, byte[] data) { return LoadImage(tex, data, false); }
        /// <summary>
        /// markNonReadable is ignored. Only PNG with 8-bit channels and no interlacing decodes
        /// here, so JPG or 16-bit PNG, which Unity also loads, take the failure branch.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            int w, h;
            Color32[] px;
            if (data == null || !DecodePng(data, out w, out h, out px))
            {
                tex.SetSize(8, 8);
                Texture.Fill(tex, new Color(1f, 0f, 1f, 1f));
                return false;
            }
            tex.SetSize(w, h);
            Color[] p = tex.Pixels;
            for (int i = 0; i < p.Length; i++) p[i] = px[i];
            return true;
        }

        private static void WriteBE(byte[] b, int o, uint v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
        private static uint ReadBE(byte[] b, int o) { return (uint)(b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]); }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            WriteBE(head, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = Crc(Crc(0xFFFFFFFFu, head, 4, 4), data, 0, data.Length) ^ 0xFFFFFFFFu;
            var c = new byte[4];
            WriteBE(c, 0, crc);
            s.Write(c, 0, 4);
        }

        private static uint[] s_crcTable;
        private static uint Crc(uint crc, byte[] b, int off, int len)
        {
            if (s_crcTable == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; t[n] = c; }
                s_crcTable = t;
            }
            for (int i = off; i < off + len; i++) crc = s_crcTable[(crc ^ b[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }

        private static bool DecodePng(byte[] d, out int w, out int h, out Color32[] px)
        {
            w = h = 0; px = null;
            if (d.Length < 8 || d[0] != 137 || d[1] != 80 || d[2] != 78 || d[3] != 71) return false;
            int depth = 0, colorType = 0, interlace = 0;
            byte[] palette = null, trns = null;
            var idat = new MemoryStream();
            for (int pos = 8; pos + 8 <= d.Length;)
            {
                int len = (int)ReadBE(d, pos);
                string type = System.Text.Encoding.ASCII.GetString(d, pos + 4, 4);
                int start = pos + 8;
                if (start + len > d.Length) return false;
                if (type == "IHDR") { w = (int)ReadBE(d, start); h = (int)ReadBE(d, start + 4); depth = d[start + 8]; colorType = d[start + 9]; interlace = d[start + 12]; }
                else if (type == "PLTE") { palette = new byte[len]; Array.Copy(d, start, palette, 0, len); }
                else if (type == "tRNS") { trns = new byte[len]; Array.Copy(d, start, trns, 0, len); }
                else if (type == "IDAT") idat.Write(d, start, len);
                else if (type == "IEND") break;
                pos = start + len + 4;
            }
            if (w <= 0 || h <= 0 || depth != 8 || interlace != 0) return false;
            int channels = colorType == 0 ? 1 : colorType == 2 ? 3 : colorType == 3 ? 1 : colorType == 4 ? 2 : colorType == 6 ? 4 : 0;
            if (channels == 0) return false;
            int stride = w * channels;
            var raw = new byte[(stride + 1) * h];
            idat.Position = 0;
            using (var zs = new ZLibStream(idat, CompressionMode.Decompress))
            {
                int read = 0, n;
                while (read < raw.Length && (n = zs.Read(raw, read, raw.Length - read)) > 0) read += n;
                if (read < raw.Length) return false;
            }
            var prev = new byte[stride];
            var cur = new byte[stride];
            px = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                int filter = raw[y * (stride + 1)];
                Array.Copy(raw, y * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? cur[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                    int add = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2 : filter == 4 ? Paeth(a, b, c) : 0;
                    cur[i] = (byte)(cur[i] + add);
                }
                int row = (h - 1 - y) * w;
                for (int x = 0; x < w; x++)
                {
                    int k = x * channels;
                    Color32 c;
                    switch (colorType)
                    {
                        case 0: c = new Color32(cur[k], cur[k], cur[k], 255); break;
                        case 2: c = new Color32(cur[k], cur[k + 1], cur[k + 2], 255); break;
                        case 3:
                            int pi = cur[k];
                            c = palette != null && pi * 3 + 2 < palette.Length ? new Color32(palette[pi * 3], palette[pi * 3 + 1], palette[pi * 3 + 2], trns != null && pi < trns.Length ? trns[pi] : (byte)255) : new Color32(0, 0, 0, 255);
                            break;
                        case 4: c = new Color32(cur[k], cur[k], cur[k], cur[k + 1]); break;
                        default: c = new Color32(cur[k], cur[k + 1], cur[k + 2], cur[k + 3]); break;
                    }
                    px[row + x] = c;
                }
                byte[] t = prev; prev = cur; cur = t;
            }
            return true;
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }
    }
}

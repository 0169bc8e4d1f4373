// Part of the stand-in of the Unity engine: textures (size and pixels kept, nothing drawn).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, RGBA4444 = 13 }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

	public class Texture : Object
	{
		internal int m_width, m_height;

		public virtual int width { get { return m_width; } }
		public virtual int height { get { return m_height; } }
		public TextureWrapMode wrapMode { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

		/// <summary>Stands for the graphics driver's texture name: unique per texture.</summary>
		public int GetNativeTextureID() { return GetInstanceID(); }
	}

	public class Texture2D : Texture
	{
		Color[] m_pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		/// <summary>
		/// Format and mipmap are ignored here, so every texture keeps one level of full-precision
		/// Color pixels; Unity stores pixels in the given format and, when asked, builds a chain of
		/// mip levels.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { Allocate(width, height); }

		void Allocate(int w, int h)
		{
			m_width = Math.Max(w, 0);
			m_height = Math.Max(h, 0);
			m_pixels = new Color[m_width * m_height];
		}

		internal override Object CloneShallow()
		{
			var copy = (Texture2D)base.CloneShallow();
			copy.m_pixels = (Color[])m_pixels.Clone();
			return copy;
		}

		int Wrap(int v, int size)
		{
			if (wrapMode == TextureWrapMode.Repeat) return ((v % size) + size) % size;
			return v < 0 ? 0 : v >= size ? size - 1 : v;
		}

		public Color GetPixel(int x, int y)
		{
			if (m_width == 0 || m_height == 0) return Color.clear;
			return m_pixels[Wrap(y, m_height) * m_width + Wrap(x, m_width)];
		}
		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_width || y >= m_height) return;
			m_pixels[y * m_width + x] = color;
		}

		public Color[] GetPixels() { return (Color[])m_pixels.Clone(); }
		/// <summary>
		/// The mip level is ignored and level 0 is read, whereas Unity reads the named level.
		/// </summary>
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel) { return GetPixels(x, y, blockWidth, blockHeight); }
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			var block = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					block[j * blockWidth + i] = GetPixel(x + i, y + j);
			return block;
		}
		public void SetPixels(Color[] colors) { SetPixels(0, 0, m_width, m_height, colors); }
		/// <summary>
		/// As with GetPixels, the mip level is ignored and level 0 is written, whereas Unity writes
		/// the named level.
		/// </summary>
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel) { SetPixels(x, y, blockWidth, blockHeight, colors); }
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					SetPixel(x + i, y + j, colors[j * blockWidth + i]);
		}

		public Color32[] GetPixels32()
		{
			var result = new Color32[m_pixels.Length];
			for (int i = 0; i < result.Length; i++) result[i] = m_pixels[i];
			return result;
		}
		public void SetPixels32(Color32[] colors)
		{
			if (colors == null || colors.Length < m_pixels.Length) throw new ArgumentException("Array size must be at least width*height");
			for (int i = 0; i < m_pixels.Length; i++) m_pixels[i] = colors[i];
		}

		/// <summary>
		/// Nothing is uploaded here because the pixels live only in the array; in Unity, changes
		/// made by SetPixel and SetPixels reach the graphics card only after Apply.
		/// </summary>
		public void Apply() { }

		public bool Resize(int width, int height) { Allocate(width, height); return true; }

		/// <summary>Reads the active render target (a render texture holds no drawn pixels, so the area read is clear).</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int j = 0; j < (int)source.height; j++)
				for (int i = 0; i < (int)source.width; i++)
					SetPixel(destX + i, destY + j, Color.clear);
		}

		/// <summary>Takes the size from a PNG or JPEG header and keeps blank pixels of that size.</summary>
		public bool LoadImage(byte[] data)
		{
			int w, h;
			if (!ImageSize(data, out w, out h)) { Allocate(8, 8); return false; }
			Allocate(w, h);
			return true;
		}

		static bool ImageSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d == null) return false;
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
			{
				w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return w > 0 && h > 0;
			}
			if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
			{
				int p = 2;
				while (p + 9 < d.Length)
				{
					if (d[p] != 0xFF) { p++; continue; }
					byte marker = d[p + 1];
					if (marker == 0xFF) { p++; continue; }
					if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { p += 2; continue; }
					int len = (d[p + 2] << 8) | d[p + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						h = (d[p + 5] << 8) | d[p + 6];
						w = (d[p + 7] << 8) | d[p + 8];
						return w > 0 && h > 0;
					}
					p += 2 + len;
				}
			}
			return false;
		}

		/// <summary>A PNG (8-bit RGBA, unfiltered rows, top row first) of the kept pixels.</summary>
		public byte[] EncodeToPNG()
		{
			var raw = new byte[m_height * (1 + m_width * 4)];
			int k = 0;
			for (int y = m_height - 1; y >= 0; y--)
			{
				raw[k++] = 0;
				for (int x = 0; x < m_width; x++)
				{
					Color32 c = m_pixels[y * m_width + x];
					raw[k++] = c.r; raw[k++] = c.g; raw[k++] = c.b; raw[k++] = c.a;
				}
			}
			var png = new MemoryStream();
			png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			var ihdr = new byte[13];
			PutBE(ihdr, 0, (uint)m_width);
			PutBE(ihdr, 4, (uint)m_height);
			ihdr[8] = 8; ihdr[9] = 6;
			WriteChunk(png, "IHDR", ihdr);
			WriteChunk(png, "IDAT", Zlib(raw));
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static byte[] Zlib(byte[] data)
		{
			var z = new MemoryStream();
			z.WriteByte(0x78); z.WriteByte(0x9C);
			using (var deflate = new DeflateStream(z, CompressionMode.Compress, true)) deflate.Write(data, 0, data.Length);
			uint a = 1, b = 0;
			foreach (byte v in data) { a = (a + v) % 65521; b = (b + a) % 65521; }
			var adler = new byte[4];
			PutBE(adler, 0, (b << 16) | a);
			z.Write(adler, 0, 4);
			return z.ToArray();
		}

		static uint[] s_crcTable;
		static void WriteChunk(Stream s, string type, byte[] data)
		{
			if (s_crcTable == null)
			{
				var t = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int i = 0; i < 8; i++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					t[n] = c;
				}
				s_crcTable = t;
			}
			var head = new byte[8];
			PutBE(head, 0, (uint)data.Length);
			for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
			s.Write(head, 0, 8);
			s.Write(data, 0, data.Length);
			uint crc = 0xFFFFFFFFu;
			for (int i = 4; i < 8; i++) crc = s_crcTable[(crc ^ head[i]) & 0xFF] ^ (crc >> 8);
			foreach (byte v in data) crc = s_crcTable[(crc ^ v) & 0xFF] ^ (crc >> 8);
			var tail = new byte[4];
			PutBE(tail, 0, crc ^ 0xFFFFFFFFu);
			s.Write(tail, 0, 4);
		}

		static void PutBE(byte[] buf, int at, uint v)
		{
			buf[at] = (byte)(v >> 24); buf[at + 1] = (byte)(v >> 16); buf[at + 2] = (byte)(v >> 8); buf[at + 3] = (byte)v;
		}
	}
}

// Stand-in for Unity's engine: textures with real pixels (Texture, Texture2D, RenderTexture) and Sprite.
// Pixel rows follow Unity: y = 0 is the bottom row. Decoding/encoding is done by SixLabors.ImageSharp.
using System;
using System.IO;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.PixelFormats;
using IS = SixLabors.ImageSharp;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, BGRA32 = 14, RGBAFloat = 20 }

	public enum TextureWrapMode { Repeat, Clamp }

	public partial class Texture : Object
	{
		internal int m_Width, m_Height;
		/// <summary>Pixels row by row from the bottom row up; null until first needed.</summary>
		internal Color[] m_Pixels;

		public int width { get { return m_Width; } }
		public int height { get { return m_Height; } }
		public TextureWrapMode wrapMode { get; set; }

		/// <summary>Instantiate's copy: the clone gets its own pixels.</summary>
		internal override Object CloneObject()
		{
			var copy = (Texture)base.CloneObject();
			if (m_Pixels != null) copy.m_Pixels = (Color[])m_Pixels.Clone();
			return copy;
		}

		internal Color[] Pixels
		{
			get { return m_Pixels ?? (m_Pixels = new Color[Math.Max(0, m_Width * m_Height)]); }
		}

		internal Color PixelAt(int x, int y)
		{
			if (m_Width <= 0 || m_Height <= 0) return new Color(0, 0, 0, 0);
			if (wrapMode == TextureWrapMode.Repeat)
			{
				x = ((x % m_Width) + m_Width) % m_Width;
				y = ((y % m_Height) + m_Height) % m_Height;
			}
			else
			{
				x = Math.Clamp(x, 0, m_Width - 1);
				y = Math.Clamp(y, 0, m_Height - 1);
			}
			return Pixels[y * m_Width + x];
		}
	}

	public partial class Texture2D : Texture
	{
		public TextureFormat format { get; private set; }
		/// <summary>How many times Apply uploaded the pixels (there is no GPU: this is the upload record).</summary>
		public int appliedCount { get; private set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			Init(width, height, format);
		}

		private void Init(int w, int h, TextureFormat fmt)
		{
			if (w < 0 || h < 0) throw new ArgumentException("Texture size must not be negative");
			m_Width = w; m_Height = h; format = fmt;
			m_Pixels = new Color[w * h];
		}

		/// <summary>Stores a colour as the texture format keeps it (8-bit channels are quantized, RGB24 has no alpha).</summary>
		private Color Store(Color c)
		{
			if (format == TextureFormat.RGBAFloat) return c;
			Func<float, float> q = v => (float)Math.Round(Math.Clamp(v, 0f, 1f) * 255f) / 255f;
			switch (format)
			{
				case TextureFormat.RGB24: return new Color(q(c.r), q(c.g), q(c.b), 1f);
				case TextureFormat.Alpha8: return new Color(1f, 1f, 1f, q(c.a));
				default: return new Color(q(c.r), q(c.g), q(c.b), q(c.a));
			}
		}

		public Color GetPixel(int x, int y) { return PixelAt(x, y); }

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
			Pixels[y * m_Width + x] = Store(color);
		}

		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { appliedCount++; }

		/// <summary>Changes the size; like Unity, the pixels are not scaled (the new contents are blank).</summary>
		public bool Resize(int width, int height) { Init(width, height, format); return true; }

		/// <summary>Decodes PNG/JPG bytes; the texture takes the image's size. False (texture unchanged) when not an image.</summary>
		public bool LoadImage(byte[] data, bool markNonReadable = false)
		{
			if (data == null || data.Length == 0) return false;
			IS.Image<Rgba32> img;
			IImageFormat fmt;
			try { img = IS.Image.Load<Rgba32>(data, out fmt); }
			catch (Exception) { return false; }
			using (img)
			{
				bool jpg = fmt != null && fmt.Name.Equals("JPEG", StringComparison.OrdinalIgnoreCase);
				Init(img.Width, img.Height, jpg ? TextureFormat.RGB24 : TextureFormat.RGBA32);
				Rgba32[] raw = new Rgba32[img.Width * img.Height];
				img.CopyPixelDataTo(raw);
				for (int y = 0; y < m_Height; y++)
				{
					int src = (m_Height - 1 - y) * m_Width, dst = y * m_Width;
					for (int x = 0; x < m_Width; x++)
					{
						Rgba32 p = raw[src + x];
						m_Pixels[dst + x] = new Color(p.R / 255f, p.G / 255f, p.B / 255f, p.A / 255f);
					}
				}
			}
			return true;
		}

		private IS.Image<Rgba32> ToImage()
		{
			Rgba32[] raw = new Rgba32[m_Width * m_Height];
			Func<float, byte> b = v => (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);
			for (int y = 0; y < m_Height; y++)
			{
				int src = y * m_Width, dst = (m_Height - 1 - y) * m_Width;
				for (int x = 0; x < m_Width; x++)
				{
					Color c = Pixels[src + x];
					raw[dst + x] = new Rgba32(b(c.r), b(c.g), b(c.b), b(c.a));
				}
			}
			return IS.Image.LoadPixelData<Rgba32>(raw, m_Width, m_Height);
		}

		public byte[] EncodeToPNG()
		{
			using (var img = ToImage())
			using (var ms = new MemoryStream())
			{
				IS.ImageExtensions.SaveAsPng(img, ms);
				return ms.ToArray();
			}
		}

		public byte[] EncodeToJPG(int quality = 75)
		{
			using (var img = ToImage())
			using (var ms = new MemoryStream())
			{
				IS.ImageExtensions.SaveAsJpeg(img, ms, new JpegEncoder { Quality = Math.Clamp(quality, 1, 100) });
				return ms.ToArray();
			}
		}

		/// <summary>Copies the source rectangle of the active render texture (a blank screen when none) to (destX, destY).</summary>
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
		{
			RenderTexture rt = RenderTexture.active;
			int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
			for (int j = 0; j < h; j++)
			{
				for (int i = 0; i < w; i++)
				{
					int x = sx + i, y = sy + j, dx = destX + i, dy = destY + j;
					if (dx < 0 || dy < 0 || dx >= m_Width || dy >= m_Height) continue;
					bool inside = rt != null && x >= 0 && y >= 0 && x < rt.width && y < rt.height;
					Pixels[dy * m_Width + dx] = Store(inside ? rt.Pixels[y * rt.width + x] : new Color(0, 0, 0, 0));
				}
			}
		}
	}

	public partial class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }
		public int depth { get; private set; }

		public RenderTexture(int width, int height, int depth)
		{
			m_Width = width; m_Height = height; this.depth = depth;
		}

		/// <summary>The contents become undefined: here, blank.</summary>
		public void DiscardContents()
		{
			if (m_Pixels != null) Array.Clear(m_Pixels, 0, m_Pixels.Length);
		}
	}

	public partial class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			if (texture == null) return null;
			return new Sprite
			{
				texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit,
				pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), name = texture.name
			};
		}
	}
}

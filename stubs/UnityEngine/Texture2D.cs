// Stand-in for the Unity engine's Texture2D: keeps size and the pixels set on it; LoadImage reads the size from PNG/JPEG headers.
namespace UnityEngine
{
	public class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }

		// linear: colours are not sRGB; nothing is drawn, so only the size and pixels are kept.
		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
		{
			pixelWidth = width;
			pixelHeight = height;
			pixels = new Color[width * height];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < pixelWidth && y < pixelHeight)
				pixels[y * pixelWidth + x] = color;
		}

		// Nothing to upload: there is no graphics device.
		public void Apply() { }

		// Takes the image size from a PNG or JPEG header; the pixels themselves are not decoded.
		// Returns false, leaving the texture as it was, when data is neither.
		public bool LoadImage(byte[] data)
		{
			int w, h;
			if (!ImageSize(data, out w, out h))
				return false;
			pixelWidth = w;
			pixelHeight = h;
			pixels = new Color[w * h];
			return true;
		}

		static bool ImageSize(byte[] data, out int width, out int height)
		{
			width = height = 0;
			if (data == null)
				return false;
			// PNG: signature, then the IHDR chunk with big-endian width and height.
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
				return width > 0 && height > 0;
			}
			// JPEG: walk the marker segments to the first start-of-frame (SOF0-SOF15 except DHT, JPG, DAC).
			if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < data.Length)
				{
					if (data[i] != 0xFF)
						return false;
					int marker = data[i + 1];
					if (marker == 0xFF)
					{
						i++;
						continue;
					}
					int length = (data[i + 2] << 8) | data[i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						height = (data[i + 5] << 8) | data[i + 6];
						width = (data[i + 7] << 8) | data[i + 8];
						return width > 0 && height > 0;
					}
					i += 2 + length;
				}
			}
			return false;
		}
	}
}

// Stand-in for the Unity engine's RenderTexture: keeps size and format, the active target and a pool of temporaries; renders nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class RenderTexture : Texture
	{
		static readonly List<RenderTexture> freeTemporaries = new List<RenderTexture>();

		readonly int depth;
		readonly RenderTextureFormat format;

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

		RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			pixelWidth = width;
			pixelHeight = height;
			this.depth = depth;
			this.format = format;
		}

		public static RenderTexture active { get; set; }

		// There is no graphics device: nothing to allocate, release or restore.
		public bool Create() { return true; }
		public void Release() { }
		public void MarkRestoreExpected() { }

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
		{
			return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default);
		}

		// A released temporary of the same size and format is reused, otherwise a new one is made.
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			for (int i = 0; i < freeTemporaries.Count; i++)
			{
				RenderTexture rt = freeTemporaries[i];
				if (rt.pixelWidth == width && rt.pixelHeight == height && rt.depth == depthBuffer && rt.format == format)
				{
					freeTemporaries.RemoveAt(i);
					return rt;
				}
			}
			return new RenderTexture(width, height, depthBuffer, format);
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp != null && !freeTemporaries.Contains(temp))
				freeTemporaries.Add(temp);
		}
	}
}

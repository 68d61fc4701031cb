// Stand-in for the Unity engine's SystemInfo: which render texture formats the (absent) graphics device supports.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class SystemInfo
	{
		// Stand-in only: the formats a test marks unsupported; every other format is supported.
		public static readonly HashSet<RenderTextureFormat> unsupportedRenderTextureFormats = new HashSet<RenderTextureFormat>();

		public static bool SupportsRenderTextureFormat(RenderTextureFormat format)
		{
			return !unsupportedRenderTextureFormats.Contains(format);
		}
	}
}

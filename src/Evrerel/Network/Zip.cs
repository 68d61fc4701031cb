using ICSharpCode.SharpZipLib.Zip;

namespace Evrerel.Network
{
	public static class Zip
	{
		/// <summary>
		/// Unpacks every entry of the zip file into dir, keeping the entries' folders and
		/// overwriting files already there.
		/// </summary>
		public static void ExtractFiles(string zipPath, string dir)
		{
			new FastZip().ExtractZip(zipPath, dir, null);
		}
	}
}

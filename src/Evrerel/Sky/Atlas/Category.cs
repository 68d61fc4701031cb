using System.Collections.Generic;
using System.IO;

namespace Evrerel.Sky.Atlas
{
	/// <summary>
	/// A kind of surface feature: its code, its name and, once loaded, the indexes of its features.
	/// index is its place before the categories are sorted.
	/// </summary>
	public struct Category
	{
		public string code;
		public string name;
		public int index;
		public List<int> fdIndexes;

		public void Save(BinaryWriter writer)
		{
			writer.Write(code);
			writer.Write(name);
		}

		public void Load(BinaryReader reader)
		{
			code = reader.ReadString();
			name = reader.ReadString();
			fdIndexes = new List<int>();
		}
	}
}

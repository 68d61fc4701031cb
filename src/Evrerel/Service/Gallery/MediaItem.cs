using System.Collections.Generic;
using Evrerel.MathLib;

namespace Evrerel.Service.Gallery
{
	/// <summary>
	/// One picture of the gallery server: the picture data (stored sizes, each an attachment named
	/// "WIDTHxHEIGHT" with its content type, and the texts) plus the address to share it by.
	/// </summary>
	public class MediaItem : GalleryPictureData
	{
		public MediaItem(string id, Vector2I[] sizes, Dictionary<string, string> types, string name, string description, string copyright, string shareURL)
			: base(id, sizes, types, name, description, copyright)
		{
			ShareURL = shareURL;
		}

		public string ID { get { return id; } }

		public string Name { get { return name; } }

		public string Description { get { return description; } }

		public string Copyright { get { return copyright; } }

		/// <summary>
		/// Empty when the picture is shared as its image file.
		/// </summary>
		public string ShareURL { get; private set; }

		public Vector2I[] Sizes { get { return sizes; } }
	}
}

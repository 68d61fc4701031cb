// Stands in for the native share sheet: a share request is written to the log.
using UnityEngine;

namespace Evrerel.Service.Gallery
{
	public class Sharing
	{
		static Sharing instance;

		public static Sharing Instance
		{
			get
			{
				if (instance == null)
					instance = new Sharing();
				return instance;
			}
		}

		public void ShareActivity(string text, string subject, string url, string tag, string filePath, string contentType)
		{
			Debug.Log("Sharing: " + subject + " | " + text + " " + url + " " + tag + (filePath != null ? " | " + filePath + " (" + contentType + ")" : string.Empty));
		}
	}
}

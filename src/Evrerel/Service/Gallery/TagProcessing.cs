using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Evrerel.Service.Gallery
{
	/// <summary>
	/// Finds the links (&lt;a ...&gt; tags) of a text with markup.
	/// </summary>
	public static class TagProcessing
	{
		static readonly Regex AnchorTag = new Regex("<a\\b[^>]*>", RegexOptions.IgnoreCase);

		public class HrefInfo
		{
			/// <summary>
			/// Where the link's opening tag starts in the text.
			/// </summary>
			public int StartTag { get; private set; }

			public HrefInfo(int startTag)
			{
				StartTag = startTag;
			}
		}

		public class TagProcessingResult
		{
			/// <summary>
			/// The text's links in order.
			/// </summary>
			public List<HrefInfo> Hrefs { get; private set; }

			public TagProcessingResult(List<HrefInfo> hrefs)
			{
				Hrefs = hrefs;
			}
		}

		public static TagProcessingResult Process(string text)
		{
			var hrefs = new List<HrefInfo>();
			foreach (Match match in AnchorTag.Matches(text))
			{
				hrefs.Add(new HrefInfo(match.Index));
			}
			return new TagProcessingResult(hrefs);
		}
	}
}

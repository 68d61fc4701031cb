using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Evrerel.Service.Gallery;

namespace Evrerel.Interface
{
    /// <summary>
    /// A text control. Text may hold &lt;color=...&gt;, &lt;b&gt;, &lt;i&gt; and &lt;a href="..."&gt;
    /// tags; they are not measured. Each character advances half the character size and a line is
    /// 1.25 character sizes high (design units). With an expected width the text wraps at word
    /// boundaries and DesignSize follows the wrapped text.
    /// </summary>
    public class SpriteText : SpriteBase
    {
        const float CharAdvance = 0.5f;
        const float LineSpacing = 1.25f;

        static readonly Regex TagPattern = new Regex("</?(color|b|i|a)\\b[^>]*>", RegexOptions.IgnoreCase);
        static readonly Regex HrefPattern = new Regex("href\\s*=\\s*[\"']([^\"']*)[\"']", RegexOptions.IgnoreCase);

        [SerializeField]
        string text = string.Empty;

        public int characterSize = 14;
        public string characterSizeTag;
        public Font font;

        [SerializeField]
        Material _textMaterial;

        float expectedWidth;
        float expectedHeight;

        // The text without tags, its wrapped lines (start index into plain) and its links.
        string plain = string.Empty;
        readonly List<int> lineStarts = new List<int>();
        readonly List<string> lines = new List<string>();
        readonly List<Link> links = new List<Link>();

        struct Link
        {
            public int start;
            public int end;
            public string href;
        }

        public event EventHandler<OpenHrefEventsArg> OpenHref;

        public string Text
        {
            get { return text; }
            set
            {
                text = value ?? string.Empty;
                Rebuild();
            }
        }

        public Material TextMaterial
        {
            get { return _textMaterial; }
            set { _textMaterial = value; }
        }

        /// <summary>
        /// The text as shown: tags removed, a line break at each wrap.
        /// </summary>
        public string DisplayString
        {
            get { return string.Join("\n", lines.ToArray()); }
        }

        /// <summary>
        /// Width of the longest shown line, in design units.
        /// </summary>
        public float RealTextWidth
        {
            get
            {
                float width = 0;
                foreach (string line in lines)
                {
                    width = Mathf.Max(width, LineWidth(line));
                }
                return width;
            }
        }

        public override void Awake()
        {
            base.Awake();
            Rebuild();
        }

        /// <summary>
        /// Width of s written on one line per its own line breaks, in design units.
        /// </summary>
        public float GetTextWidth(string s)
        {
            float width = 0;
            foreach (string line in TagPattern.Replace(s ?? string.Empty, string.Empty).Split('\n'))
            {
                width = Mathf.Max(width, LineWidth(line));
            }
            return width;
        }

        /// <summary>
        /// Width of s as a single line and the height of one line.
        /// </summary>
        public Vector2 GetTextSizeSimple(string s)
        {
            string stripped = TagPattern.Replace(s ?? string.Empty, string.Empty).Replace("\n", " ");
            return new Vector2(LineWidth(stripped), LineHeight);
        }

        public void SetExpectedWidth(float width)
        {
            expectedWidth = width;
            expectedHeight = 0;
            Rebuild();
        }

        public void SetExpectedWidthAndHeight(float width, float height)
        {
            expectedWidth = width;
            expectedHeight = height;
            Rebuild();
        }

        /// <summary>
        /// Sets the character size (from a style) and measures the text again.
        /// </summary>
        internal void SetCharacterSize(int newSize)
        {
            characterSize = newSize;
            Rebuild();
        }

        float LineHeight
        {
            get { return characterSize * LineSpacing; }
        }

        float LineWidth(string line)
        {
            return line.Length * characterSize * CharAdvance;
        }

        /// <summary>
        /// Strips the tags, collects the links and wraps the text.
        /// </summary>
        void Rebuild()
        {
            links.Clear();
            StringBuilder sb = new StringBuilder();
            int last = 0;
            int linkStart = -1;
            string href = null;
            foreach (Match m in TagPattern.Matches(text))
            {
                sb.Append(text, last, m.Index - last);
                last = m.Index + m.Length;
                if (m.Groups[1].Value.ToLowerInvariant() != "a")
                {
                    continue;
                }
                if (!m.Value.StartsWith("</"))
                {
                    Match h = HrefPattern.Match(m.Value);
                    href = h.Success ? h.Groups[1].Value : string.Empty;
                    linkStart = sb.Length;
                }
                else if (linkStart >= 0)
                {
                    links.Add(new Link { start = linkStart, end = sb.Length, href = href });
                    linkStart = -1;
                }
            }
            sb.Append(text, last, text.Length - last);
            plain = sb.ToString();
            Wrap();

            if (expectedWidth > 0)
            {
                float height = lines.Count * LineHeight;
                DesignSize = new Vector2(expectedWidth, expectedHeight > 0 ? Mathf.Min(height, expectedHeight) : height);
            }
        }

        void Wrap()
        {
            lines.Clear();
            lineStarts.Clear();
            int maxChars = expectedWidth > 0 ? Math.Max(1, (int)(expectedWidth / (characterSize * CharAdvance))) : int.MaxValue;
            int paragraphStart = 0;
            foreach (string paragraph in plain.Split('\n'))
            {
                int pos = 0;
                do
                {
                    int count = Math.Min(maxChars, paragraph.Length - pos);
                    if (pos + count < paragraph.Length)
                    {
                        // Breaks after the last space that fits; a word longer than a line is cut.
                        int space = paragraph.LastIndexOf(' ', pos + count, count + 1);
                        if (space > pos)
                        {
                            count = space - pos;
                        }
                    }
                    lineStarts.Add(paragraphStart + pos);
                    lines.Add(paragraph.Substring(pos, count));
                    pos += count;
                    while (pos < paragraph.Length && paragraph[pos] == ' ')
                    {
                        pos++;
                    }
                }
                while (pos < paragraph.Length);
                paragraphStart += paragraph.Length + 1;
            }
        }

        /// <summary>
        /// A tap on a link raises OpenHref with its address.
        /// </summary>
        public override void OnClick(Vector2 pos)
        {
            if (OpenHref == null || links.Count == 0)
            {
                return;
            }
            float scale = PixelScale;
            Vector2 topLeft = position + new Vector2(Screen.width, Screen.height) / 2 + new Vector2(-size.x, size.y) * scale / 2;
            int line = (int)((topLeft.y - pos.y) / (LineHeight * scale));
            int column = (int)((pos.x - topLeft.x) / (characterSize * CharAdvance * scale));
            if (line < 0 || line >= lines.Count || column < 0 || column >= lines[line].Length)
            {
                return;
            }
            int index = lineStarts[line] + column;
            foreach (Link link in links)
            {
                if (index >= link.start && index < link.end)
                {
                    OpenHref(this, new OpenHrefEventsArg(link.href));
                    return;
                }
            }
        }
    }
}

using System;
using System.Text;

namespace WebseitenMonitor.HtmlUtilities
{
	/// <summary>
	/// Reads the tags of an html text one after another. Comments, doctype and the contents of
	/// script and style are no tags; after the last tag every call returns eof.
	/// </summary>
	internal class HtmlTagScanner
	{
		private string text;
		private int pos;
		// set after an opening script or style tag: its content is skipped up to this text
		private string rawTextEnd;

		internal void Init(string text)
		{
			this.text = text;
			pos = 0;
			rawTextEnd = null;
		}

		internal void Init(StringBuilder text)
		{
			Init(text.ToString());
		}

		internal HtmlTagToken NextTag()
		{
			HtmlTagToken t = new HtmlTagToken();
			if (rawTextEnd != null)
			{
				int rawEnd = text.IndexOf(rawTextEnd, pos, StringComparison.OrdinalIgnoreCase);
				pos = (rawEnd < 0 ? text.Length : rawEnd);
				rawTextEnd = null;
			}
			while (pos < text.Length)
			{
				int begin = text.IndexOf('<', pos);
				if (begin < 0)
					break;
				pos = begin + 1;
				if (String.CompareOrdinal(text, begin, "<!--", 0, 4) == 0)
				{
					int commentEnd = text.IndexOf("-->", begin + 4, StringComparison.Ordinal);
					pos = (commentEnd < 0 ? text.Length : commentEnd + 3);
					continue;
				}
				// doctype and processing instructions
				if (pos < text.Length && (text[pos] == '!' || text[pos] == '?'))
				{
					int declEnd = text.IndexOf('>', pos);
					pos = (declEnd < 0 ? text.Length : declEnd + 1);
					continue;
				}
				int nameBegin = (pos < text.Length && text[pos] == '/' ? pos + 1 : pos);
				// a '<' not followed by a letter is text
				if (nameBegin >= text.Length || !Char.IsLetter(text[nameBegin]))
					continue;
				int nameEnd = nameBegin;
				while (nameEnd < text.Length && !Char.IsWhiteSpace(text[nameEnd]) && text[nameEnd] != '/' && text[nameEnd] != '>')
					nameEnd++;
				// a quote right after '=' opens a value, which may hold '>'
				char quote = '\0', last = '\0';
				int i = nameEnd;
				for (; i < text.Length; i++)
				{
					char c = text[i];
					if (quote != '\0')
					{
						if (c == quote)
							quote = '\0';
					}
					else if (c == '>')
						break;
					else if ((c == '"' || c == '\'') && last == '=')
						quote = c;
					if (!Char.IsWhiteSpace(c))
						last = c;
				}
				// a tag without its '>' ends the document
				if (i >= text.Length)
					break;
				pos = i + 1;
				t.name = text.Substring(nameBegin, nameEnd - nameBegin).ToLowerInvariant();
				t.beginPos = begin;
				t.endPos = i;
				if (nameBegin > begin + 1)
					t.kind = HtmlTagToken.closingTag;
				else if (last == '/')
					t.kind = HtmlTagToken.bothTag;
				else
				{
					t.kind = HtmlTagToken.openingTag;
					if (t.name == "script" || t.name == "style")
						rawTextEnd = "</" + t.name;
				}
				return t;
			}
			pos = text.Length;
			t.kind = HtmlTagToken.eof;
			t.name = "";
			t.beginPos = text.Length;
			t.endPos = text.Length;
			return t;
		}
	}
}

using System;

namespace WebseitenMonitor.HtmlUtilities
{
	/// <summary>
	/// Reads the attributes of one tag, given as its text from '&lt;' to '&gt;'; all positions
	/// are relative to that text.
	/// </summary>
	internal class HtmlTagAttributeScanner
	{
		private string text;
		private int pos;

		internal void Init(string tagText)
		{
			text = tagText;
			// skip '<', a closing '/' and the tag name
			pos = 1;
			if (pos < text.Length && text[pos] == '/')
				pos++;
			while (pos < text.Length && !Char.IsWhiteSpace(text[pos]) && text[pos] != '/' && text[pos] != '>')
				pos++;
		}

		internal HtmlTagAttributeToken NextAttribute()
		{
			HtmlTagAttributeToken t = new HtmlTagAttributeToken();
			while (pos < text.Length && (Char.IsWhiteSpace(text[pos]) || text[pos] == '/'))
				pos++;
			t.nameBeginPos = pos;
			if (pos >= text.Length || text[pos] == '>')
			{
				t.kind = HtmlTagAttributeToken.eof;
				t.name = "";
				t.val = "";
				t.nameOuterEndPos = t.valBeginPos = t.valOuterEndPos = pos;
				return t;
			}
			while (pos < text.Length && !Char.IsWhiteSpace(text[pos]) && text[pos] != '/' && text[pos] != '>' && text[pos] != '=')
				pos++;
			t.nameOuterEndPos = pos;
			t.name = text.Substring(t.nameBeginPos, pos - t.nameBeginPos).ToLowerInvariant();
			t.kind = HtmlTagAttributeToken.nonQuotedAttribute;
			int i = pos;
			while (i < text.Length && Char.IsWhiteSpace(text[i]))
				i++;
			// an attribute without '=' has an empty value
			if (i >= text.Length || text[i] != '=')
			{
				t.val = "";
				t.valBeginPos = t.valOuterEndPos = pos;
				return t;
			}
			i++;
			while (i < text.Length && Char.IsWhiteSpace(text[i]))
				i++;
			if (i < text.Length && (text[i] == '"' || text[i] == '\''))
			{
				t.kind = HtmlTagAttributeToken.quotedAttribute;
				t.valBeginPos = i + 1;
				int closingQuote = text.IndexOf(text[i], i + 1);
				if (closingQuote < 0)
					closingQuote = text.Length;
				t.val = text.Substring(t.valBeginPos, closingQuote - t.valBeginPos);
				pos = Math.Min(closingQuote + 1, text.Length);
			}
			else
			{
				t.valBeginPos = i;
				while (i < text.Length && !Char.IsWhiteSpace(text[i]) && text[i] != '>')
					i++;
				t.val = text.Substring(t.valBeginPos, i - t.valBeginPos);
				pos = i;
			}
			t.valOuterEndPos = pos;
			return t;
		}

		/// <summary>
		/// The first following attribute of that name, or null.
		/// </summary>
		internal HtmlTagAttributeToken ScanForAttribute(string name)
		{
			HtmlTagAttributeToken t = NextAttribute();
			while (t.kind != HtmlTagAttributeToken.eof)
			{
				if (t.name.Equals(name))
					return t;
				t = NextAttribute();
			}
			return null;
		}
	}
}

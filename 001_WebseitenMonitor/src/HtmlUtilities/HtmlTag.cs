/*
 * Two plain data holders for an HTML tag scanner. One describes a tag by its kind, name, start and
 * end position; the other describes an attribute by name, value and the positions of both. Kinds
 * are int constants.
 */
namespace WebseitenMonitor.HtmlUtilities
{
	internal class HtmlTagToken
	{
		#region constant values to describe kinds of tags
		internal const int none		= 0;
		internal const int openingTag	= 1;
		internal const int closingTag	= 2;
		internal const int bothTag	= 3;
		internal const int eof		= 4;
		#endregion constant values to describe kinds of tags

		#region member variables
		internal int		kind;
		internal string		name;
		internal int		beginPos;
		internal int		endPos;
		#endregion member variables
	}

	internal class HtmlTagAttributeToken
	{
		#region constant values to describe kinds of attributes
		/// <summary>
		/// These kind codes are separate from HtmlTagToken's: eof is 3 here but 4 there, so the
		/// constants of the two classes must not be mixed.
		/// </summary>
		internal const int none			= 0;
		internal const int quotedAttribute	= 1;
		internal const int nonQuotedAttribute	= 2;
		internal const int eof			= 3;
		#endregion constant values to describe kinds of attributes

		#region member variables
		internal int		kind;
		internal string		name;
		internal string		val;
		internal int 		nameBeginPos;
		internal int 		nameOuterEndPos;
		internal int		valBeginPos;
		internal int		valOuterEndPos;
		#endregion member variables
	}
}

using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using RtfPipe;

namespace GARSALIA.Core
{
	public class RtfToText
	{
		// RtfPipe reads the Windows code pages (1252 and others), which .NET serves only through this provider
		static RtfToText() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

		public static string Convert(string rtf)
		{
			string html = Rtf.ToHtml(rtf);
			// paragraph and line breaks become new lines (an empty paragraph is written <p><br></p>);
			// the entities of the HTML are decoded
			html = Regex.Replace(html, "</p>|<br>(?!</p>)", Environment.NewLine);
			return WebUtility.HtmlDecode(Regex.Replace(html, "<.*?>", string.Empty)).TrimEnd(Environment.NewLine.ToCharArray());
		}

	}
}

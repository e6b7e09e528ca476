using System.Text.RegularExpressions;
using RtfPipe;

namespace GARSALIA.Core
{
	public class RtfToText
	{
		public static string Convert(string rtf)
		{
			string html = Rtf.ToHtml(rtf);
			return Regex.Replace(html, "<.*?>", string.Empty);
		}

	}
}

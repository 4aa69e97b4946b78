// Stand-in for WordConverter of Jaldefen.Fennonia.OfficeWrapper, which had Word save an HTML page as .doc or .rtf: writes the .doc as an HTML document Word opens, and the .rtf as RTF text of the page.
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Jaldefen.Fennonia.OfficeWrapper
{
	/// <summary>Converts HTML pages into Word formats.</summary>
	public class WordConverter
	{
		/// <summary>Writes the HTML page source into target in the format "doc" or "rtf".</summary>
		public void Convert(string source, string target, string format)
		{
			string html = File.ReadAllText(source);
			if (format == "doc")
			{
				File.WriteAllText(target, html.Replace("<html", "<html xmlns:w=\"urn:schemas-microsoft-com:office:word\""), Encoding.UTF8);
				return;
			}
			string body = Regex.Replace(html, "<(head|style|script)[^>]*>.*?</\\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			body = Regex.Replace(body, "\\s+", " ");
			body = body.Replace("\\", "\\\\").Replace("{", "\\{").Replace("}", "\\}");
			body = Regex.Replace(body, "<h[1-6][^>]*>", "\\par\\pard\\sb240\\b\\fs28 ", RegexOptions.IgnoreCase);
			body = Regex.Replace(body, "</h[1-6]>", "\\b0\\fs22\\par\\pard ", RegexOptions.IgnoreCase);
			body = Regex.Replace(body, "<(br|/p|/tr|/li|/div|/dt|/dd)\\b[^>]*>", "\\par ", RegexOptions.IgnoreCase);
			body = Regex.Replace(body, "</t[dh]>", "\\tab ", RegexOptions.IgnoreCase);
			body = WebUtility.HtmlDecode(Regex.Replace(body, "<[^>]*>", ""));
			StringBuilder rtf = new StringBuilder("{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Arial;}}\\fs22 ");
			foreach (char c in body)
				rtf.Append(c > 127 ? "\\u" + (int)c + "?" : c.ToString());
			File.WriteAllText(target, rtf.Append("}").ToString(), Encoding.ASCII);
		}
	}
}

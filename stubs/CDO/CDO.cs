// Stand-in for the CDO (cdosys) and ADODB COM interop that LibrariesDoc uses for MHT output: it builds a real MHTML (MIME multipart/related) file from a local HTML page and the files it references.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace CDO
{
	/// <summary>Flags of CreateMHTMLBody: which referenced resources are left out.</summary>
	public enum CdoMHTMLFlags
	{
		cdoSuppressNone = 0
	}

	/// <summary>A message whose body is made from a web page.</summary>
	public class MessageClass
	{
		private string mht;

		public bool MimeFormatted
		{
			set { }
		}

		/// <summary>Makes the body from the page at URL (file:) and the local files its src attributes and link elements name.</summary>
		public void CreateMHTMLBody(string URL, CdoMHTMLFlags Flags, string UserName, string Password)
		{
			string page = Path.GetFullPath(URL.StartsWith("file:") ? URL.Substring(5) : URL);
			string html = File.ReadAllText(page);
			string boundary = "----=_NextPart_" + Guid.NewGuid().ToString("N");
			StringBuilder sb = new StringBuilder();
			sb.Append("MIME-Version: 1.0\r\nContent-Type: multipart/related; boundary=\"" + boundary + "\"; type=\"text/html\"\r\n\r\n");
			AppendPart(sb, boundary, "text/html; charset=\"utf-8\"", new Uri(page).AbsoluteUri, Encoding.UTF8.GetBytes(html));
			HashSet<string> done = new HashSet<string>();
			foreach (Match m in Regex.Matches(html, "(?:\\bsrc|<link[^>]*\\bhref)\\s*=\\s*\"([^\"#]+)\""))
			{
				string link = m.Groups[1].Value;
				string file = link.StartsWith("file:") ? link.Substring(5) : link;
				if (link.Contains("://") && !link.StartsWith("file:"))
					continue;
				file = Path.Combine(Path.GetDirectoryName(page), Uri.UnescapeDataString(file));
				if (!File.Exists(file) || !done.Add(file))
					continue;
				AppendPart(sb, boundary, ContentType(file), new Uri(file).AbsoluteUri, File.ReadAllBytes(file));
			}
			sb.Append("--" + boundary + "--\r\n");
			mht = sb.ToString();
		}

		/// <summary>The whole message.</summary>
		public ADODB.Stream GetStream()
		{
			return new ADODB.Stream(mht);
		}

		private static void AppendPart(StringBuilder sb, string boundary, string type, string location, byte[] data)
		{
			bool text = type.StartsWith("text/");
			sb.Append("--" + boundary + "\r\nContent-Type: " + type + "\r\nContent-Transfer-Encoding: " + (text ? "8bit" : "base64") + "\r\nContent-Location: " + location + "\r\n\r\n");
			sb.Append((text ? Encoding.UTF8.GetString(data) : Convert.ToBase64String(data, Base64FormattingOptions.InsertLineBreaks)) + "\r\n\r\n");
		}

		private static string ContentType(string file)
		{
			switch (Path.GetExtension(file).ToLower())
			{
				case ".css": return "text/css; charset=\"utf-8\"";
				case ".jpg": return "image/jpeg";
				case ".png": return "image/png";
				case ".gif": return "image/gif";
				case ".ico": return "image/x-icon";
				default: return "application/octet-stream";
			}
		}
	}
}

namespace ADODB
{
	/// <summary>How SaveToFile treats an existing file.</summary>
	public enum SaveOptionsEnum
	{
		adSaveCreateOverWrite = 2
	}

	/// <summary>A stream of text.</summary>
	public class Stream
	{
		private string text;

		public Stream(string text)
		{
			this.text = text;
		}

		public void SaveToFile(string FileName, SaveOptionsEnum Options)
		{
			File.WriteAllText(FileName, text, new UTF8Encoding(false));
		}

		public void Close()
		{
			text = null;
		}
	}
}

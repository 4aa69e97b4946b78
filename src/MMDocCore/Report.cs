/*
 * Writes progress and warning lines to the console. Callers can add a run of leading spaces, and
 * AddIf prints only when a condition holds, such as a show-warnings option.
 */
using System;

namespace Jaldefen.Fennonia.MMDocCore
{
	/// <summary>
	/// Summary description for Report.
	/// </summary>
	internal class Report
	{
		/// <summary>
		/// Default indent width in spaces for nested report lines.
		/// </summary>
		public const int INDENT = 2;

		public static void Add(string s)
		{
			Console.WriteLine(s);
		}

		public static void Add(string s, int indent)
		{
			// Writes one space per indent level before the message; zero or a negative value
			// writes none.
			for(int i = 0; i < indent; i++)
			{
				Console.Write(" ");
			}
			Add(s);
		}

		public static void AddIf(bool condition, string s, int indent)
		{
			if(condition)
			{
				Add(s, indent);
			}
		}
	}
}

// Stand-in for ExcelExporter of Jaldefen.Fennonia.OfficeWrapper, which copied a table into a new Excel 2007 workbook: Excel is a host program, so the table is written as a SpreadsheetML workbook (an .xml file that Excel opens) into the temp folder.
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace Jaldefen.Fennonia.OfficeWrapper
{
	/// <summary>Exports tables to Excel.</summary>
	public static class ExcelExporter
	{
		private const string Spreadsheet = "urn:schemas-microsoft-com:office:spreadsheet";

		/// <summary>Writes the column headers and the rows of the table into a new workbook in the temp folder, and its path to the console.</summary>
		public static void Export(DataGridView dataGridView)
		{
			string file = Path.Combine(Path.GetTempPath(), "Workbook_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".xml");
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			using (XmlWriter writer = XmlWriter.Create(file, settings))
			{
				writer.WriteStartDocument();
				writer.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
				writer.WriteStartElement("Workbook", Spreadsheet);
				writer.WriteStartElement("", "Worksheet", Spreadsheet);
				writer.WriteAttributeString("ss", "Name", Spreadsheet, "Sheet1");
				writer.WriteStartElement("", "Table", Spreadsheet);
				writer.WriteStartElement("", "Row", Spreadsheet);
				foreach (DataGridViewColumn column in dataGridView.Columns)
				{
					WriteCell(writer, column.HeaderText);
				}
				writer.WriteEndElement();
				foreach (DataGridViewRow row in dataGridView.Rows)
				{
					writer.WriteStartElement("", "Row", Spreadsheet);
					foreach (DataGridViewCell cell in row.Cells)
					{
						WriteCell(writer, Convert.ToString(cell.Value, CultureInfo.InvariantCulture));
					}
					writer.WriteEndElement();
				}
				writer.WriteEndDocument();
			}
			Console.WriteLine("Exported to Excel: " + file);
		}

		/// <summary>Writes a cell: a number where the text is one, else the text; an empty cell holds no data.</summary>
		private static void WriteCell(XmlWriter writer, string text)
		{
			double number;
			writer.WriteStartElement("", "Cell", Spreadsheet);
			if (text.Length > 0)
			{
				writer.WriteStartElement("", "Data", Spreadsheet);
				bool isNumber = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
				writer.WriteAttributeString("ss", "Type", Spreadsheet, isNumber ? "Number" : "String");
				writer.WriteString(text);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}
	}
}

// Stand-in for ExcelExporter of Jaldefen.Fennonia.OfficeWrapper, which copied a table into a new Excel 2007 workbook: Excel is a host program, so nothing is exported (the Experiment Log's button for it stays disabled without Excel).
using System.Windows.Forms;

namespace Jaldefen.Fennonia.OfficeWrapper
{
	/// <summary>Exports tables to Excel.</summary>
	public static class ExcelExporter
	{
		/// <summary>Would copy the table into a new Excel workbook; does nothing without Excel.</summary>
		public static void Export(DataGridView dataGridView)
		{
		}
	}
}

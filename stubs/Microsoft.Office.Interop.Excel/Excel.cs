// Stand-in for the Excel 2007 primary interop assembly (version 12.0.0.0): only its name and version, so that the Experiment Log finds "Excel" and ExcelExporter writes the workbook.
using System.Reflection;

[assembly: AssemblyVersion("12.0.0.0")]

using System.Windows.Forms;

namespace Jaldefen.Fennonia.MapEditor {
  /// <summary>
  ///   This object represents a ToolForm: the base of the tool windows
  ///   of the map editor (consoles, experiment log).
  /// </summary>
  public class ToolForm : Form {
  }
}

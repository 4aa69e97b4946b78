/*
 * Tool window that shows text output in a read-only rich text box fed through a StringRedirect. A
 * toolbar saves the text as plain text or clears it, and a "Scroll to End" checkbox sets the
 * redirect's auto-scroll. When a MapEditor is given, position, size and the auto-scroll choice are
 * stored in MEConfig under configName. Closing is cancelled and either clicks the linked menu item
 * or hides the window, so the form and its redirect live on.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.MapEditor {
  /// <summary>
  ///   This object represents a TextConsole.
  /// </summary>
  public class TextConsole : ToolForm {
    private IContainer components;
    private RichTextBox richTextBox;
    private ImageList imageList;
    private SaveFileDialog saveFileDialog;
    private ToolTip toolTip;
    private ToolBar toolBar;
    private ToolBarButton save;
    private ToolBarButton separator1;
    private ToolBarButton clear;
    private CheckBox chAutoScroll;
    private MapEditor mapEditor;
    private StringRedirect stringRedirect;
    private ToolStripMenuItem item;
    private string configName;

    internal TextConsole(MapEditor mapEditor, string title, string configName) {
      InitializeComponent();

      Text = title;
      TabStop = false;

      this.mapEditor = mapEditor;
      this.configName = configName;

      // StringOut hands this redirect to callers that write into the rich text box.
      stringRedirect = new StringRedirect(richTextBox);

      if (this.mapEditor != null) {
        // Setting Checked to true raises CheckedChanged, which pushes the value into the redirect
        // and saves it back. A stored false raises no event.
        chAutoScroll.Checked = this.mapEditor.MEConfig.GetAppSettingsBoolValue(
            this.configName, false);
      }
    }

    private void InitializeComponent() {
      this.components = new Container();
      ComponentResourceManager resources =
          new ComponentResourceManager(typeof(TextConsole));
      this.imageList = new ImageList(this.components);
      this.toolBar = new ToolBar();
      this.save = new ToolBarButton();
      this.separator1 = new ToolBarButton();
      this.clear = new ToolBarButton();
      this.richTextBox = new RichTextBox();
      this.saveFileDialog = new SaveFileDialog();
      this.toolTip = new ToolTip(this.components);
      this.chAutoScroll = new CheckBox();
      this.SuspendLayout();
      //
      // imageList
      //
      this.imageList.ImageStream = ((ImageListStreamer) (
          resources.GetObject("imageList.ImageStream")));
      this.imageList.TransparentColor = Color.Magenta;
      this.imageList.Images.SetKeyName(0, "save.bmp");
      this.imageList.Images.SetKeyName(1, "delete.bmp");
      //
      // toolBar
      //
      this.toolBar.Appearance = ToolBarAppearance.Flat;
      this.toolBar.AutoSize = false;
      this.toolBar.Buttons.AddRange(new ToolBarButton[] {
          this.save,
          this.separator1,
          this.clear});
      this.toolBar.ButtonSize = new Size(18, 18);
      this.toolBar.DropDownArrows = true;
      this.toolBar.ImageList = this.imageList;
      this.toolBar.Location = new Point(0, 0);
      this.toolBar.Name = "toolBar";
      this.toolBar.ShowToolTips = true;
      this.toolBar.Size = new Size(208, 23);
      this.toolBar.TabIndex = 2;
      this.toolBar.ButtonClick += new ToolBarButtonClickEventHandler(
          this.toolBar_ButtonClick);
      //
      // save
      //
      this.save.ImageIndex = 0;
      this.save.Name = "save";
      this.save.ToolTipText = "Save";
      //
      // separator1
      //
      this.separator1.Name = "separator1";
      this.separator1.Style = ToolBarButtonStyle.Separator;
      //
      // clear
      //
      this.clear.ImageIndex = 1;
      this.clear.Name = "clear";
      this.clear.ToolTipText = "Clear";
      //
      // richTextBox
      //
      this.richTextBox.BackColor = Color.Black;
      this.richTextBox.Dock = DockStyle.Fill;
      this.richTextBox.Font = new Font("Microsoft Sans Serif", 8.25F,
          FontStyle.Regular, GraphicsUnit.Point, ((byte) (238)));
      this.richTextBox.ForeColor = Color.White;
      this.richTextBox.Location = new Point(0, 23);
      this.richTextBox.Name = "richTextBox";
      this.richTextBox.ReadOnly = true;
      this.richTextBox.Size = new Size(208, 165);
      this.richTextBox.TabIndex = 3;
      this.richTextBox.TabStop = false;
      this.richTextBox.Text = "";
      this.richTextBox.WordWrap = false;
      //
      // saveFileDialog
      //
      this.saveFileDialog.DefaultExt = "txt";
      this.saveFileDialog.Filter = "Text files|*.txt|All files|*.*";
      //
      // chAutoScroll
      //
      this.chAutoScroll.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.chAutoScroll.Location = new Point(120, 5);
      this.chAutoScroll.Name = "chAutoScroll";
      this.chAutoScroll.Size = new Size(88, 16);
      this.chAutoScroll.TabIndex = 4;
      this.chAutoScroll.Text = "Scroll to End";
      this.chAutoScroll.UseVisualStyleBackColor = true;
      this.chAutoScroll.CheckedChanged += new System.EventHandler(
          this.AutoScrollChanged);
      //
      // TextConsole
      //
      this.AutoScaleBaseSize = new Size(5, 13);
      this.ClientSize = new Size(208, 188);
      this.Controls.Add(this.richTextBox);
      this.Controls.Add(this.chAutoScroll);
      this.Controls.Add(this.toolBar);
      this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.MinimumSize = new Size(136, 136);
      this.Name = "TextConsole";
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.Manual;
      this.ResumeLayout(false);
    }

    /// <summary>
    /// Every move and resize is written to the configuration at once, keyed by configName.
    /// </summary>
    protected override void OnLocationChanged(System.EventArgs evn) {
      base.OnLocationChanged(evn);

      if (mapEditor != null) {
        mapEditor.MEConfig.SetWindowPosition(configName, Location);
      }
    }

    protected override void OnSizeChanged(System.EventArgs evn) {
      base.OnSizeChanged(evn);

      if (mapEditor != null) {
        mapEditor.MEConfig.SetWindowSize(configName, Size);
      }
    }

    protected override void OnClosing(CancelEventArgs evn) {
      // Cancelling keeps the form alive. When a menu item is linked, its click handling decides
      // what happens; otherwise the window just hides.
      evn.Cancel = true;

      if (item != null) {
        item.PerformClick();
      } else {
        Hide();
      }
    }

    private void toolBar_ButtonClick(
        object sender, ToolBarButtonClickEventArgs evn) {

      if (evn.Button == save) {
        // The suggested file name is the window title, and save failures are shown as Error
        // dialogs.
        saveFileDialog.FileName = Text;

        if (saveFileDialog.ShowDialog() == DialogResult.OK) {
          try {
            richTextBox.SaveFile(saveFileDialog.FileName,
                RichTextBoxStreamType.PlainText);
          } catch (System.Exception e) {
            MapEditor.ErrorDialog(this, e, ExceptionState.Error);
          }
        }
      } else if (evn.Button == clear) {
        richTextBox.Clear();
      }
    }

    private void AutoScrollChanged(object sender, System.EventArgs e) {
      stringRedirect.AutoScroll = chAutoScroll.Checked;
      if (mapEditor != null) {
        mapEditor.MEConfig.SetAppSettingsEntry(
            configName, stringRedirect.AutoScroll);
      }
    }

    protected override void Dispose(
        bool disposing) {

      if (disposing && components != null) {
        components.Dispose();
      }

      // Base disposal runs through Invoke, which marshals it onto the thread owning the window
      // handle, and only when the handle has been created.
      if (Created) {
        if (disposing) {
          Invoke(new VoidDelegate(BaseDisposeTrue));
        } else {
          Invoke(new VoidDelegate(BaseDisposeFalse));
        }
      }
    }

    private void BaseDisposeTrue() {
      base.Dispose(true);
    }

    private void BaseDisposeFalse() {
      base.Dispose(false);
    }

    internal StringRedirect StringOut {
      get {
        return stringRedirect;
      }
    }

    internal ToolStripMenuItem Item {
      get {
        return item;
      }
      // Set from outside to link the menu item that OnClosing clicks.
      set {
        item = value;
      }
    }
  }
}

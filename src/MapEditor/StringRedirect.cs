using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.MapEditor {
  /// <summary>
  ///   This object represents a StringRedirect: a writer that appends the
  ///   text written to it, from any thread, to a RichTextBox.
  /// </summary>
  internal class StringRedirect : TextWriter {
    private RichTextBox richTextBox;
    private StringBuilder pending = new StringBuilder();
    private bool autoScroll;

    internal StringRedirect(RichTextBox richTextBox) {
      this.richTextBox = richTextBox;
      // Text written before the box has a window stays pending and is posted once the window
      // exists.
      this.richTextBox.HandleCreated += delegate { Post(); };
    }

    public override Encoding Encoding {
      get {
        return Encoding.Unicode;
      }
    }

    public override void Write(char value) {
      Write(value.ToString());
    }

    public override void Write(string value) {
      // Any thread may append here; the box itself is touched only on its own thread, in
      // AppendPending.
      lock (pending) {
        pending.Append(value);
      }

      Post();
    }

    // The text waits until the box has a window to take it.
    private void Post() {
      if (richTextBox.IsHandleCreated) {
        richTextBox.BeginInvoke(new VoidDelegate(AppendPending));
      }
    }

    private void AppendPending() {
      string text;

      // Several posts may be queued for one batch; the first takes all pending text and later ones
      // find it empty.
      lock (pending) {
        text = pending.ToString();
        pending.Length = 0;
      }

      if (text.Length == 0) {
        return;
      }

      richTextBox.AppendText(text);

      if (autoScroll) {
        richTextBox.SelectionStart = richTextBox.TextLength;
        richTextBox.ScrollToCaret();
      }
    }

    internal bool AutoScroll {
      get {
        return autoScroll;
      }
      set {
        autoScroll = value;
      }
    }
  }
}

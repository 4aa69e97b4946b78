/*
 * Shows an exception in a modal, always-on-top dialog. The dialog has an icon chosen by severity,
 * a title naming where the error came from, the message, and a collapsible read-only box holding
 * the exception's full text. The static ShowError builds and fills the dialog, then blocks in
 * ShowDialog. The constructor records the details box's margins and two minimum window sizes from
 * the designer layout. Load collapses the details, ShowDetails switches between the two states,
 * and the Layout handler stretches the visible details box to the client area using the recorded
 * margins.
 */
using System.Windows.Forms;

using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor {
  /// <summary>
  ///   This object represents an ErrorDialog.
  /// </summary>
  internal class ErrorDialog : Form {
    /// <summary>
    /// Last height of the details box, captured on collapse so that expanding restores it; Load
    /// collapses first, so it holds the designer height before any expand.
    /// </summary>
    private int detailsHeight;
    private System.ComponentModel.IContainer components;
    private Button butOK;
    private Button butDetailsShow;
    private TextBox lblDetails;
    private Button butDetailsHide;
    private TextBox lblBasicInfo;
    private PictureBox icon;

    public static void ShowError(
        System.Exception error, ExceptionState exceptionState) {

      ErrorDialog errorDialog = new ErrorDialog();

      // Any state other than the three listed gets the asterisk icon.
      switch (exceptionState) {
        case ExceptionState.Error:
          errorDialog.icon.Image =
              System.Drawing.SystemIcons.Error.ToBitmap();
          break;
        case ExceptionState.Warning:
          errorDialog.icon.Image =
              System.Drawing.SystemIcons.Warning.ToBitmap();
          break;
        case ExceptionState.Information:
          errorDialog.icon.Image =
              System.Drawing.SystemIcons.Information.ToBitmap();
          break;
        default:
          errorDialog.icon.Image =
              System.Drawing.SystemIcons.Asterisk.ToBitmap();
          break;
      }

      if (error is FennoniaException) {
        FennoniaException me = error as FennoniaException;

        // For a FennoniaException the title also names the source, e.g. "MapEditor Error: " plus
        // the module name, or the source type when IsSourceModule is false.
        if (me.IsSourceModule) {
          errorDialog.Text = "MapEditor " + exceptionState.ToString() + ": " +
              me.SourceModuleName;
        } else {
          errorDialog.Text = "MapEditor " + exceptionState.ToString() + ": " +
              me.SourceType.ToString();
        }
        errorDialog.lblBasicInfo.Text = error.Message;
      } else {
        errorDialog.Text = "MapEditor " + exceptionState.ToString();
        errorDialog.lblBasicInfo.Text = error.Message;
      }

      // Exception.ToString includes the type, message and stack trace, so the details box carries
      // more than lblBasicInfo.
      errorDialog.lblDetails.Text = error.ToString();
      errorDialog.ShowDialog();
    }

    /// <summary>
    /// Left and top offsets of the details box from the client area's corner.
    /// </summary>
    private System.Drawing.Point detailsLeftTop
        = new System.Drawing.Point();
    /// <summary>
    /// Distances of the details box from the client area's right and bottom edges, not a corner
    /// point.
    /// </summary>
    private System.Drawing.Point detailsRightBottom
        = new System.Drawing.Point();
    private System.Drawing.Size detailsOnMinSize
        = new System.Drawing.Size();
    private System.Drawing.Size detailsOffMinSize
        = new System.Drawing.Size();

    protected ErrorDialog() {
      InitializeComponent();

      detailsLeftTop.X = lblDetails.Left;
      // With the designer values (client 495 by 271, box at 75,110 sized 408 by 154), the right
      // margin is 495-75-408 = 12 and the bottom margin is 271-110-154 = 7.
      detailsRightBottom.X = ClientSize.Width - lblDetails.Left
          - lblDetails.Width;
      detailsLeftTop.Y = lblDetails.Top;
      detailsRightBottom.Y = ClientSize.Height - lblDetails.Top
          - lblDetails.Height;

      System.Drawing.Size s = Size;
      detailsOnMinSize = s;
      // The collapsed minimum is the full window size less the box height, 154 pixels here.
      detailsOffMinSize = new System.Drawing.Size(s.Width,
          s.Height - lblDetails.Size.Height);
    }

    private void ShowDetails(bool show) {
      SuspendLayout();

      // Expanding grows the window by exactly the remembered height, and collapsing shrinks it by
      // the same amount, so the rest of the layout stays put.
      if (show) {
        Size = new System.Drawing.Size(Size.Width,
            Size.Height + detailsHeight);
        lblDetails.Size = new System.Drawing.Size(lblDetails.Size.Width,
            detailsHeight);
        lblDetails.Show();
        butDetailsShow.Hide();
        butDetailsHide.Show();

        MinimumSize = detailsOnMinSize;
        // When collapsed, the maximum height equals the collapsed minimum, so only the width can
        // be resized.
        MaximumSize = new System.Drawing.Size(1000, 1000);
      } else {
        // The height is read before hiding, so any resize the user made while expanded is kept for
        // the next expand.
        detailsHeight = lblDetails.Size.Height;
        lblDetails.Hide();
        butDetailsShow.Show();
        butDetailsHide.Hide();
        Size = new System.Drawing.Size(Size.Width, Size.Height
            - detailsHeight);

        MinimumSize = detailsOffMinSize;
        MaximumSize = new System.Drawing.Size(1000, detailsOffMinSize.Height);
      }

      // Focus goes to OK after each toggle, because the details button that was clicked has just
      // been hidden.
      butOK.Select();

      // Resuming layout raises Layout, and ErrorDialog_Layout then sizes the details box to the
      // new client area.
      ResumeLayout();
    }

    private void ErrorDialog_Load(object sender, System.EventArgs e) {
      ShowDetails(false);
    }

    private void DetailsHide_Click(object sender, System.EventArgs e) {
      ShowDetails(false);
    }

    private void DetailsShow_Click(object sender, System.EventArgs e) {
      ShowDetails(true);
    }

    private void ErrorDialog_Layout(
        object sender, System.Windows.Forms.LayoutEventArgs e) {
      if (lblDetails.Visible) {
        // Width is client width minus both horizontal margins; for the designer window that is
        // 495-75-12 = 408.
        lblDetails.SetBounds(detailsLeftTop.X, detailsLeftTop.Y,
            ClientSize.Width - detailsLeftTop.X - detailsRightBottom.X,
            ClientSize.Height - detailsLeftTop.Y - detailsRightBottom.Y);
      }
    }

    protected override void Dispose(
        bool disposing) {

      if (disposing && components != null) {
        components.Dispose();
      }

      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      this.butOK = new Button();
      this.butDetailsShow = new Button();
      this.lblDetails = new TextBox();
      this.butDetailsHide = new Button();
      this.lblBasicInfo = new TextBox();
      this.icon = new PictureBox();
      ((System.ComponentModel.ISupportInitialize) (this.icon)).BeginInit();
      this.SuspendLayout();
      //
      // butOK
      //
      this.butOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.butOK.DialogResult = DialogResult.OK;
      this.butOK.Location = new System.Drawing.Point(329, 77);
      this.butOK.Name = "butOK";
      this.butOK.Size = new System.Drawing.Size(74, 25);
      this.butOK.TabIndex = 0;
      this.butOK.Text = "OK";
      this.butOK.UseVisualStyleBackColor = true;
      //
      // butDetailsShow
      //
      this.butDetailsShow.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.butDetailsShow.Location = new System.Drawing.Point(409, 77);
      this.butDetailsShow.Name = "butDetailsShow";
      this.butDetailsShow.Size = new System.Drawing.Size(74, 25);
      this.butDetailsShow.TabIndex = 1;
      this.butDetailsShow.Text = "Details >>";
      this.butDetailsShow.UseVisualStyleBackColor = true;
      this.butDetailsShow.Click += new System.EventHandler(
          this.DetailsShow_Click);
      //
      // lblDetails
      //
      this.lblDetails.Anchor = AnchorStyles.None;
      this.lblDetails.Location = new System.Drawing.Point(75, 110);
      this.lblDetails.Multiline = true;
      this.lblDetails.Name = "lblDetails";
      this.lblDetails.ReadOnly = true;
      this.lblDetails.ScrollBars = ScrollBars.Both;
      this.lblDetails.Size = new System.Drawing.Size(408, 154);
      this.lblDetails.TabIndex = 3;
      this.lblDetails.Text = "Detail Info";
      this.lblDetails.WordWrap = false;
      //
      // butDetailsHide
      //
      this.butDetailsHide.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.butDetailsHide.Location = new System.Drawing.Point(409, 77);
      this.butDetailsHide.Name = "butDetailsHide";
      this.butDetailsHide.Size = new System.Drawing.Size(74, 25);
      this.butDetailsHide.TabIndex = 4;
      this.butDetailsHide.Text = "Details <<";
      this.butDetailsHide.UseVisualStyleBackColor = true;
      this.butDetailsHide.Click += new System.EventHandler(
          this.DetailsHide_Click);
      //
      // lblBasicInfo
      //
      this.lblBasicInfo.Anchor = AnchorStyles.Top | AnchorStyles.Left
          | AnchorStyles.Right;
      this.lblBasicInfo.BorderStyle = BorderStyle.None;
      this.lblBasicInfo.Location = new System.Drawing.Point(75, 12);
      this.lblBasicInfo.Multiline = true;
      this.lblBasicInfo.Name = "lblBasicInfo";
      this.lblBasicInfo.ReadOnly = true;
      this.lblBasicInfo.ShortcutsEnabled = false;
      this.lblBasicInfo.Size = new System.Drawing.Size(407, 55);
      this.lblBasicInfo.TabIndex = 5;
      //
      // icon
      //
      this.icon.BackgroundImageLayout = ImageLayout.Center;
      this.icon.Location = new System.Drawing.Point(17, 13);
      this.icon.Name = "icon";
      this.icon.Size = new System.Drawing.Size(32, 32);
      this.icon.SizeMode = PictureBoxSizeMode.CenterImage;
      this.icon.TabIndex = 6;
      this.icon.TabStop = false;
      //
      // ErrorDialog
      //
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(495, 271);
      this.ControlBox = false;
      this.Controls.Add(this.icon);
      this.Controls.Add(this.lblBasicInfo);
      this.Controls.Add(this.butDetailsHide);
      this.Controls.Add(this.lblDetails);
      this.Controls.Add(this.butDetailsShow);
      this.Controls.Add(this.butOK);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ErrorDialog";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.SizeGripStyle = SizeGripStyle.Show;
      this.Text = "ErrorDialog";
      this.TopMost = true;
      this.Layout += new LayoutEventHandler(this.ErrorDialog_Layout);
      this.Load += new System.EventHandler(this.ErrorDialog_Load);
      ((System.ComponentModel.ISupportInitialize) (this.icon)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}

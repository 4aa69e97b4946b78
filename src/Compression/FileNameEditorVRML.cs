/*
 * An open-file editor for VRML names that filters the dialog to .wrl files and opens it in the
 * folder of the current value.
 */
using System;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.Compression
{
    /// <summary>
    /// Specialized file name editor for VRML files.
    /// </summary>
    public class FileNameEditorVRML : FileNameEditor
    {
        private string path;
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Stored before the base editor runs, so InitializeDialog can read it.
            path = (string)value;
            return base.EditValue(context, provider, value);
        }
        protected override void InitializeDialog(OpenFileDialog openFileDialog)
        {
            openFileDialog.Filter = "VRML files (*.wrl)|*.wrl|All files (*.*)|*.*";
            // 'data\walk.wrl' gives the initial directory 'data', while a name without a backslash
            // leaves the dialog's default.
            int separator = path == null ? -1 : path.LastIndexOf("\\");
            if (separator >= 0)
                openFileDialog.InitialDirectory = path.Substring(0, separator);
        }
    }
}

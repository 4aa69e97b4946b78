using Jaldefen.Fennonia.Core;
using System.IO;

namespace Jaldefen.Fennonia.Numerics
{
    /// <summary>
    /// Counts the number of files in a certain directory.
    /// </summary>
    public class FileCount : Module
    {
        string _dirName = ".";
        bool _reload = false;

        #region Public properties

        [System.ComponentModel.Editor(typeof(System.Windows.Forms.Design.FolderNameEditor),
             typeof(System.Drawing.Design.UITypeEditor))]
        public string DirName
        {
            get { return _dirName; }
            set { _dirName = value; }
        }

        public bool Reload
        {
            get { return _reload; }
            set { _reload = value; }
        }

        #endregion

        /// <summary>
        /// Create the module.
        /// </summary>
        public FileCount()
        {
            AddOutPort("FileCount", typeof(Integer));
        }
        /// <summary>
        /// -1 means no count has been taken, so the first Execute always reads the directory.
        /// </summary>
        Integer _res = (Integer)(-1);

        /// <summary>
        /// Execute the module: Count the files in the directory.
        /// </summary>
        public override void Execute()
        {
            // Reuse the last count unless Reload is set, a user setting changed, or no count
            // exists yet.
            if (!_reload && IsAllUserSettingsSame() && (int)_res >= 0)
            {
                SetOutput("FileCount", _res, true);
                return;
            }

            // Only files directly in the directory count, not subdirectories; relative names
            // resolve against the working directory.
            _res = (Integer)Directory.GetFiles(Path.GetFullPath(_dirName)).Length;
            SetOutput("FileCount", _res, false);
        }
    }
}

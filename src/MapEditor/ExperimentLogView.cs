/*
 * Shows the global experiment log as a table whose columns the user picks from a tree.
 * RefreshTreeView gathers every category and identifier found in any experiment into the tree,
 * then calls RefreshDataGridView, which builds one row per experiment for the columns held in
 * columnList. AddColumn and RemoveSelectedColumn change columnList and the grid's columns
 * together, so grid column i matches list entry i. The log's Changed event, Refresh, Clear log and
 * Restore Log rebuild the tree. The other buttons copy the grid, save it as CSV or XML, or pass it
 * to ExcelExporter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.OfficeWrapper;
using DataObject = System.Windows.Forms.DataObject;

namespace Jaldefen.Fennonia.MapEditor
{
    /// <summary>
    /// Tool window showing the values stored in the experiment log.
    /// </summary>
    public class ExperimentLogView : ToolForm
    {
        /// <summary>
        /// Set once the panel has shown the Excel tooltip, so that later mouse moves over the
        /// button do not show it again until the pointer leaves all buttons.
        /// </summary>
        private bool isTooltipVisible;

        /// <summary>
        /// Owns the tooltip created in InitializeComponent and is disposed with the form.
        /// </summary>
        private IContainer components;
        private SplitContainer horizontalSplitContainer;
        private SplitContainer verticalSplitContainer;
        private TreeView treeView;
        private ListBox listBox;
        private DataGridView dataGridView;
        private Button removeAllButton;
        private Button addAllButton;
        private Button removeButton;
        private Button addButton;
        private Button saveToXmlButton;
        private Button clearLogButton;
        private Button exportToExcelButton;
        private Button saveToCsvButton;
        private Panel buttonPanel1;
        private Panel buttonPanel2;
        private SaveFileDialog saveFileDialog;
        private Button refreshButton;
        private Button copyToClipboardButton;
        private ToolTip toolTip;
        private Button restoreLogButton;
        private OpenFileDialog openFileDialog;

        // Columns chosen for the table
        private BindingList<ColumnInfo> columnList = new BindingList<ColumnInfo>();

        #region Constructor

        public ExperimentLogView()
        {
            InitializeComponent();
            // Binding the list box to columnList lets it follow adds and removes without manual
            // updates.
            listBox.DataSource = columnList;
            // The log is global, so the form must unsubscribe in Dispose; otherwise the log keeps
            // a reference to it and keeps calling it.
            Globals.experimentLog.Changed += experimentLog_Changed;
        }

        #endregion Constructor

        #region Overrides

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Runs before the first tree fill so that the Excel button is already disabled when
            // the window first appears.
            CheckExcelReference();
            RefreshTreeView();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The window is only hidden, so it can be shown again
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Only closes started by the user are cancelled. Other reasons, such as
                // application shutdown, still close the form.
                e.Cancel = true;
                Hide();
            }

            base.OnFormClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            // Runs whether or not disposing is true, so the global log drops its handler in every
            // case.
            Globals.experimentLog.Changed -= experimentLog_Changed;
            base.Dispose(disposing);
        }

        #endregion Overrides

        #region Private methods

        /// <summary>
        /// Tries to load the Excel interop assembly by its full name. Any failure disables the
        /// export button, and the panel's MouseMove handler then explains why.
        /// </summary>
        private void CheckExcelReference()
        {
            try
            {
                string excelAssembly = "Microsoft.Office.Interop.Excel, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c";
                Assembly.Load(excelAssembly);
            }
            catch
            {
                exportToExcelButton.Enabled = false;
            }
        }

        private void RefreshTreeView()
        {
            treeView.Nodes.Clear();

            // Keyed by category name. Each list keeps identifiers in first-seen order without
            // duplicates, so an identifier logged by several experiments appears once in the tree.
            Dictionary<string, List<string>> identifiersByCategory =
                new Dictionary<string, List<string>>();

            foreach (Experiment experiment in Globals.experimentLog.Experiments)
            {
                foreach (string category in experiment.Items.Keys)
                {
                    List<string> identifiers;
                    if (!identifiersByCategory.TryGetValue(category, out identifiers))
                    {
                        identifiers = new List<string>();
                        identifiersByCategory[category] = identifiers;
                    }

                    foreach (ExperimentItem item in experiment.Items[category].Values)
                    {
                        // List.Contains is a linear search, which keeps the first-seen order and
                        // drops repeats.
                        if (!identifiers.Contains(item.Identifier))
                        {
                            identifiers.Add(item.Identifier);
                        }
                    }
                }
            }

            foreach (KeyValuePair<string, List<string>> pair in identifiersByCategory)
            {
                TreeNode categoryNode = treeView.Nodes.Add(pair.Key);
                foreach (string identifier in pair.Value)
                {
                    categoryNode.Nodes.Add(identifier);
                }
            }

            treeView.ExpandAll();
            // The tree is rebuilt, but columnList is left as it is. Columns whose identifier no
            // longer appears in the log stay visible with empty cells.
            RefreshDataGridView();
        }

        private void RefreshDataGridView()
        {
            // Only the rows are rebuilt. The columns are owned by AddColumn and
            // RemoveSelectedColumn.
            dataGridView.Rows.Clear();

            // With no columns there is nothing to show, so no rows are created even if experiments
            // exist.
            if (columnList.Count == 0)
            {
                return;
            }

            for (int i = 0; i < Globals.experimentLog.Experiments.Count; i++)
            {
                Experiment experiment = Globals.experimentLog.Experiments[i];
                // Entries stay null when an experiment lacks that category or identifier, which
                // leaves those cells empty.
                object[] values = new object[columnList.Count];

                for (int col = 0; col < columnList.Count; col++)
                {
                    ColumnInfo column = columnList[col];
                    if (experiment.Items.ContainsKey(column.Category) &&
                        experiment.Items[column.Category].ContainsKey(column.Identifier))
                    {
                        values[col] = experiment.Items[column.Category][column.Identifier].Item;
                    }
                }

                DataGridViewRow row = new DataGridViewRow();
                // Row headers count from 1 in log order. For example, the third experiment (i = 2)
                // gets header "3".
                row.HeaderCell.Value = (i + 1).ToString();
                // CreateCells fills the cells in grid column index order. That matches values only
                // because columnList and the grid's columns are kept in the same order; user
                // reordering changes only the display order.
                row.CreateCells(dataGridView, values);
                dataGridView.Rows.Add(row);
            }

            // Show the newest experiment
            if (dataGridView.RowCount > 0)
            {
                // Scrolls so that the last row, the most recent entry in log order, is visible.
                dataGridView.FirstDisplayedScrollingRowIndex = dataGridView.RowCount - 1;
            }
        }

        private void AddColumn(TreeNode node)
        {
            // Only identifier nodes (children of a category) are columns
            if (node == null || node.Parent == null)
            {
                return;
            }

            // The parent node's text is the category and the node's own text is the identifier, as
            // built by RefreshTreeView.
            ColumnInfo column = new ColumnInfo(node.Parent.Text, node.Text);
            // BindingList.Contains compares through ColumnInfo's IEquatable Equals, so the same
            // category and identifier pair is never added twice.
            if (columnList.Contains(column))
            {
                return;
            }

            columnList.Add(column);

            DataGridViewColumn gridColumn = new DataGridViewTextBoxColumn();
            // The grid column is named after ColumnInfo.ToString, the same key
            // RemoveSelectedColumn uses to remove it.
            gridColumn.Name = column.ToString();
            // Sorting is turned off so that rows keep log order and their numbered headers stay in
            // sequence.
            gridColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            dataGridView.Columns.Add(gridColumn);
        }

        private void RemoveSelectedColumn()
        {
            if (listBox.SelectedItem == null)
            {
                return;
            }

            ColumnInfo column = (ColumnInfo)listBox.SelectedItem;
            // The entry is removed from the list and the grid in the same step, which keeps their
            // indexes aligned for RefreshDataGridView.
            columnList.Remove(column);
            dataGridView.Columns.Remove(column.ToString());
            // Rows must be rebuilt because each row's cell array was sized for the old column
            // count.
            RefreshDataGridView();
        }

        #endregion Private methods

        #region Event handlers

        private void experimentLog_Changed(object sender, EventArgs e)
        {
            // The log may raise Changed on another thread. Invoke runs the rebuild on the UI
            // thread and waits for it to finish.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(RefreshTreeView));
                return;
            }

            RefreshTreeView();
        }

        private void refreshButton_Click(object sender, EventArgs e)
        {
            RefreshTreeView();
        }

        private void addButton_Click(object sender, EventArgs e)
        {
            AddColumn(treeView.SelectedNode);
            // The grid is refreshed even when AddColumn added nothing, such as for a category node
            // or a duplicate.
            RefreshDataGridView();
        }

        private void treeView_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            AddColumn(e.Node);
            RefreshDataGridView();
        }

        private void addAllButton_Click(object sender, EventArgs e)
        {
            // Only identifier nodes are passed to AddColumn, and it skips pairs already present,
            // so pressing Add All again adds no duplicates.
            foreach (TreeNode categoryNode in treeView.Nodes)
            {
                foreach (TreeNode identifierNode in categoryNode.Nodes)
                {
                    AddColumn(identifierNode);
                }
            }

            RefreshDataGridView();
        }

        private void removeButton_Click(object sender, EventArgs e)
        {
            RemoveSelectedColumn();
        }

        private void listBox_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            RemoveSelectedColumn();
        }

        private void removeAllButton_Click(object sender, EventArgs e)
        {
            // The list and the grid columns are cleared together to keep them aligned.
            columnList.Clear();
            dataGridView.Columns.Clear();
            RefreshDataGridView();
        }

        private void clearLogButton_Click(object sender, EventArgs e)
        {
            // After clearing, the tree comes back empty and the grid has no rows, but the chosen
            // columns stay.
            Globals.experimentLog.Clear();
            RefreshTreeView();
        }

        private void copyToClipboardButton_Click(object sender, EventArgs e)
        {
            // GetClipboardContent copies only selected cells, so everything is selected first and
            // the selection is cleared afterwards.
            dataGridView.SelectAll();

            DataObject content = dataGridView.GetClipboardContent();
            // GetClipboardContent returns null when nothing is selected, such as when the grid has
            // no cells.
            if (content != null)
            {
                // Passing true keeps the data on the clipboard after the application exits.
                Clipboard.SetDataObject(content, true);
            }

            dataGridView.ClearSelection();
        }

        private void saveToCsvButton_Click(object sender, EventArgs e)
        {
            // Resetting the name stops the previous export's file name from being offered again.
            saveFileDialog.FileName = null;
            saveFileDialog.Filter = "Comma Separated Values (*.csv)|*.csv";

            if (saveFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            // Fields are separated by semicolons and each row ends with a line break. Values are
            // the grid's formatted text, not the raw objects.
            using (StreamWriter writer = new StreamWriter(saveFileDialog.FileName))
            {
                // Row -1 is the header line
                for (int row = -1; row < dataGridView.RowCount; row++)
                {
                    for (int col = 0; col < dataGridView.ColumnCount; col++)
                    {
                        if (row == -1)
                        {
                            writer.Write(CsvField(dataGridView.Columns[col].HeaderText));
                        }
                        else
                        {
                            writer.Write(CsvField(dataGridView.Rows[row].Cells[col].FormattedValue));
                        }

                        // No separator follows the last field of a row; a line break ends the row
                        // instead.
                        if (col != dataGridView.ColumnCount - 1)
                        {
                            writer.Write(';');
                        }
                        else
                        {
                            writer.WriteLine();
                        }
                    }
                }
            }
        }

        /// <summary>The value as a CSV field: quoted when it holds the separator, a quote or a line break.</summary>
        private static string CsvField(object value)
        {
            // Convert.ToString turns null into an empty string, so empty cells become empty
            // fields.
            string text = Convert.ToString(value);
            // Fields are quoted only when needed. For example, a;b becomes "a;b", and a"b becomes
            // "a""b" because embedded quotes are doubled; a plain value such as 42 is written
            // unchanged.
            return text.IndexOfAny(new char[] { ';', '"', '\r', '\n' }) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
        }

        private void saveToXmlButton_Click(object sender, EventArgs e)
        {
            saveFileDialog.FileName = null;
            saveFileDialog.Filter = "Extensible Markup Language (*.xml)|*.xml";

            if (saveFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            // The output is an indented UTF-8 document: Table contains Headers with one Header per
            // column, then Rows, where each Row holds Cells with one Cell per column.
            using (XmlTextWriter writer = new XmlTextWriter(saveFileDialog.FileName, Encoding.UTF8))
            {
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument();
                writer.WriteStartElement("Table");

                // Row -1 holds the headers
                for (int row = -1; row < dataGridView.RowCount && dataGridView.RowCount > 0; row++)
                {
                    for (int col = 0; col < dataGridView.ColumnCount; col++)
                    {
                        if (row == -1)
                        {
                            if (col == 0)
                            {
                                writer.WriteStartElement("Headers");
                            }

                            writer.WriteElementString("Header", dataGridView.Columns[col].HeaderText);

                            // The element opened at column 0 is closed after the last header, so
                            // Headers and each Row are balanced only by counting columns.
                            if (col == dataGridView.ColumnCount - 1)
                            {
                                writer.WriteEndElement();
                            }
                        }
                        else
                        {
                            if (row == 0 && col == 0)
                            {
                                writer.WriteStartElement("Rows");
                            }

                            if (col == 0)
                            {
                                writer.WriteStartElement("Row");
                                writer.WriteStartElement("Cells");
                            }

                            // FormattedValue is dereferenced directly, so this relies on the grid
                            // giving a formatted value, even for null cells, such as an empty
                            // string.
                            writer.WriteElementString("Cell", dataGridView.Rows[row].Cells[col].FormattedValue.ToString());

                            if (col == dataGridView.ColumnCount - 1)
                            {
                                // These two calls close Cells and then Row. After the last row,
                                // the next call also closes Rows.
                                writer.WriteEndElement();
                                writer.WriteEndElement();

                                if (row == dataGridView.RowCount - 1)
                                {
                                    writer.WriteEndElement();
                                }
                            }
                        }
                    }
                }

                // WriteEndDocument closes any elements still open, here the Table element.
                writer.WriteEndDocument();
            }
        }

        private void exportToExcelButton_Click(object sender, EventArgs e)
        {
            ExcelExporter.Export(dataGridView);
        }

        private void buttonPanel2_MouseMove(object sender, MouseEventArgs e)
        {
            // A disabled button gets no mouse events, so the panel shows its tooltip
            Control child = buttonPanel2.GetChildAtPoint(e.Location);

            if (child != null)
            {
                // Only the Excel button gets a tooltip here. The flag keeps it from being shown
                // again on every mouse move.
                if (child == exportToExcelButton && !isTooltipVisible)
                {
                    Point position = exportToExcelButton.PointToClient(Cursor.Position);
                    toolTip.Show("Excel 2007 is not installed.", exportToExcelButton, position);
                    isTooltipVisible = true;
                }
            }
            else
            {
                // Moving over the empty panel area hides the tooltip and resets the flag, so the
                // tooltip can be shown again next time.
                toolTip.Hide(exportToExcelButton);
                isTooltipVisible = false;
            }
        }

        private void restoreLogButton_Click(object sender, EventArgs e)
        {
            // The dialog's filter, set in InitializeComponent, limits the choice to .autosave
            // files.
            openFileDialog.FileName = null;

            if (openFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            try
            {
                // Any exception from import or refresh is caught and reported only as a message
                // box, so the details are not shown.
                Globals.experimentLog.ImportXML(openFileDialog.FileName);
                // The tree is rebuilt here, whether or not the log also raises Changed during
                // import.
                RefreshTreeView();
            }
            catch (Exception)
            {
                MessageBox.Show("Restore failed.");
            }
        }

        #endregion Event handlers

        #region Designer

        private void InitializeComponent()
        {
            this.components = new Container();
            this.horizontalSplitContainer = new SplitContainer();
            this.verticalSplitContainer = new SplitContainer();
            this.treeView = new TreeView();
            this.listBox = new ListBox();
            this.buttonPanel1 = new Panel();
            this.refreshButton = new Button();
            this.addButton = new Button();
            this.clearLogButton = new Button();
            this.removeButton = new Button();
            this.removeAllButton = new Button();
            this.addAllButton = new Button();
            this.dataGridView = new DataGridView();
            this.buttonPanel2 = new Panel();
            this.restoreLogButton = new Button();
            this.copyToClipboardButton = new Button();
            this.exportToExcelButton = new Button();
            this.saveToXmlButton = new Button();
            this.saveToCsvButton = new Button();
            this.saveFileDialog = new SaveFileDialog();
            this.toolTip = new ToolTip(this.components);
            this.openFileDialog = new OpenFileDialog();
            this.horizontalSplitContainer.Panel1.SuspendLayout();
            this.horizontalSplitContainer.Panel2.SuspendLayout();
            this.horizontalSplitContainer.SuspendLayout();
            this.verticalSplitContainer.Panel1.SuspendLayout();
            this.verticalSplitContainer.Panel2.SuspendLayout();
            this.verticalSplitContainer.SuspendLayout();
            this.buttonPanel1.SuspendLayout();
            ((ISupportInitialize)this.dataGridView).BeginInit();
            this.buttonPanel2.SuspendLayout();
            this.SuspendLayout();
            //
            // horizontalSplitContainer
            //
            this.horizontalSplitContainer.BorderStyle = BorderStyle.Fixed3D;
            this.horizontalSplitContainer.Dock = DockStyle.Fill;
            this.horizontalSplitContainer.Location = new Point(0, 0);
            this.horizontalSplitContainer.Name = "horizontalSplitContainer";
            this.horizontalSplitContainer.Orientation = Orientation.Horizontal;
            this.horizontalSplitContainer.Panel1.Controls.Add(this.verticalSplitContainer);
            this.horizontalSplitContainer.Panel2.Controls.Add(this.dataGridView);
            this.horizontalSplitContainer.Panel2.Controls.Add(this.buttonPanel2);
            this.horizontalSplitContainer.Size = new Size(841, 457);
            this.horizontalSplitContainer.SplitterDistance = 223;
            this.horizontalSplitContainer.TabIndex = 0;
            //
            // verticalSplitContainer
            //
            this.verticalSplitContainer.BorderStyle = BorderStyle.Fixed3D;
            this.verticalSplitContainer.Dock = DockStyle.Fill;
            this.verticalSplitContainer.Location = new Point(0, 0);
            this.verticalSplitContainer.Name = "verticalSplitContainer";
            this.verticalSplitContainer.Panel1.Controls.Add(this.treeView);
            this.verticalSplitContainer.Panel2.Controls.Add(this.listBox);
            this.verticalSplitContainer.Panel2.Controls.Add(this.buttonPanel1);
            this.verticalSplitContainer.Size = new Size(841, 223);
            this.verticalSplitContainer.SplitterDistance = 279;
            this.verticalSplitContainer.TabIndex = 0;
            //
            // treeView
            //
            this.treeView.Dock = DockStyle.Fill;
            this.treeView.HideSelection = false;
            this.treeView.Location = new Point(0, 0);
            this.treeView.Name = "treeView";
            this.treeView.Size = new Size(275, 219);
            this.treeView.TabIndex = 0;
            this.treeView.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(this.treeView_NodeMouseDoubleClick);
            //
            // listBox
            //
            this.listBox.Dock = DockStyle.Fill;
            this.listBox.FormattingEnabled = true;
            this.listBox.IntegralHeight = false;
            this.listBox.Location = new Point(102, 0);
            this.listBox.Name = "listBox";
            this.listBox.Size = new Size(452, 219);
            this.listBox.TabIndex = 1;
            this.listBox.MouseDoubleClick += new MouseEventHandler(this.listBox_MouseDoubleClick);
            //
            // buttonPanel1
            //
            this.buttonPanel1.Controls.Add(this.refreshButton);
            this.buttonPanel1.Controls.Add(this.addButton);
            this.buttonPanel1.Controls.Add(this.clearLogButton);
            this.buttonPanel1.Controls.Add(this.removeButton);
            this.buttonPanel1.Controls.Add(this.removeAllButton);
            this.buttonPanel1.Controls.Add(this.addAllButton);
            this.buttonPanel1.Dock = DockStyle.Left;
            this.buttonPanel1.Location = new Point(0, 0);
            this.buttonPanel1.Name = "buttonPanel1";
            this.buttonPanel1.Size = new Size(102, 219);
            this.buttonPanel1.TabIndex = 0;
            //
            // refreshButton
            //
            this.refreshButton.Location = new Point(3, 184);
            this.refreshButton.Name = "refreshButton";
            this.refreshButton.Size = new Size(96, 23);
            this.refreshButton.TabIndex = 5;
            this.refreshButton.Text = "Refresh";
            this.refreshButton.UseVisualStyleBackColor = true;
            this.refreshButton.Click += new EventHandler(this.refreshButton_Click);
            //
            // addButton
            //
            this.addButton.Location = new Point(3, 10);
            this.addButton.Name = "addButton";
            this.addButton.Size = new Size(96, 23);
            this.addButton.TabIndex = 0;
            this.addButton.Text = "> Add";
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new EventHandler(this.addButton_Click);
            //
            // clearLogButton
            //
            this.clearLogButton.Location = new Point(3, 155);
            this.clearLogButton.Name = "clearLogButton";
            this.clearLogButton.Size = new Size(96, 23);
            this.clearLogButton.TabIndex = 4;
            this.clearLogButton.Text = "Clear log";
            this.clearLogButton.UseVisualStyleBackColor = true;
            this.clearLogButton.Click += new EventHandler(this.clearLogButton_Click);
            //
            // removeButton
            //
            this.removeButton.Location = new Point(3, 68);
            this.removeButton.Name = "removeButton";
            this.removeButton.Size = new Size(96, 23);
            this.removeButton.TabIndex = 2;
            this.removeButton.Text = "< Remove";
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Click += new EventHandler(this.removeButton_Click);
            //
            // removeAllButton
            //
            this.removeAllButton.Location = new Point(3, 97);
            this.removeAllButton.Name = "removeAllButton";
            this.removeAllButton.Size = new Size(96, 23);
            this.removeAllButton.TabIndex = 3;
            this.removeAllButton.Text = "<< Remove All";
            this.removeAllButton.UseVisualStyleBackColor = true;
            this.removeAllButton.Click += new EventHandler(this.removeAllButton_Click);
            //
            // addAllButton
            //
            this.addAllButton.Location = new Point(3, 39);
            this.addAllButton.Name = "addAllButton";
            this.addAllButton.Size = new Size(96, 23);
            this.addAllButton.TabIndex = 1;
            this.addAllButton.Text = ">> Add All";
            this.addAllButton.UseVisualStyleBackColor = true;
            this.addAllButton.Click += new EventHandler(this.addAllButton_Click);
            //
            // dataGridView
            //
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AllowUserToOrderColumns = true;
            this.dataGridView.AllowUserToResizeRows = false;
            this.dataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
            this.dataGridView.Dock = DockStyle.Fill;
            this.dataGridView.EditMode = DataGridViewEditMode.EditProgrammatically;
            this.dataGridView.Location = new Point(0, 29);
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.ReadOnly = true;
            this.dataGridView.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.AutoSizeToDisplayedHeaders;
            this.dataGridView.SelectionMode = DataGridViewSelectionMode.ColumnHeaderSelect;
            this.dataGridView.Size = new Size(837, 197);
            this.dataGridView.TabIndex = 1;
            //
            // buttonPanel2
            //
            this.buttonPanel2.Controls.Add(this.restoreLogButton);
            this.buttonPanel2.Controls.Add(this.copyToClipboardButton);
            this.buttonPanel2.Controls.Add(this.exportToExcelButton);
            this.buttonPanel2.Controls.Add(this.saveToXmlButton);
            this.buttonPanel2.Controls.Add(this.saveToCsvButton);
            this.buttonPanel2.Dock = DockStyle.Top;
            this.buttonPanel2.Location = new Point(0, 0);
            this.buttonPanel2.Name = "buttonPanel2";
            this.buttonPanel2.Size = new Size(837, 29);
            this.buttonPanel2.TabIndex = 0;
            this.buttonPanel2.MouseMove += new MouseEventHandler(this.buttonPanel2_MouseMove);
            //
            // restoreLogButton
            //
            this.restoreLogButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.restoreLogButton.Location = new Point(752, 3);
            this.restoreLogButton.Name = "restoreLogButton";
            this.restoreLogButton.Size = new Size(75, 23);
            this.restoreLogButton.TabIndex = 4;
            this.restoreLogButton.Text = "Restore Log";
            this.restoreLogButton.UseVisualStyleBackColor = true;
            this.restoreLogButton.Click += new EventHandler(this.restoreLogButton_Click);
            //
            // copyToClipboardButton
            //
            this.copyToClipboardButton.Location = new Point(10, 3);
            this.copyToClipboardButton.Name = "copyToClipboardButton";
            this.copyToClipboardButton.Size = new Size(105, 23);
            this.copyToClipboardButton.TabIndex = 3;
            this.copyToClipboardButton.Text = "Copy to Clipboard";
            this.copyToClipboardButton.UseVisualStyleBackColor = true;
            this.copyToClipboardButton.Click += new EventHandler(this.copyToClipboardButton_Click);
            //
            // exportToExcelButton
            //
            this.exportToExcelButton.Location = new Point(290, 3);
            this.exportToExcelButton.Name = "exportToExcelButton";
            this.exportToExcelButton.Size = new Size(88, 23);
            this.exportToExcelButton.TabIndex = 2;
            this.exportToExcelButton.Text = "Export to Excel";
            this.exportToExcelButton.UseVisualStyleBackColor = true;
            this.exportToExcelButton.Click += new EventHandler(this.exportToExcelButton_Click);
            //
            // saveToXmlButton
            //
            this.saveToXmlButton.Location = new Point(205, 3);
            this.saveToXmlButton.Name = "saveToXmlButton";
            this.saveToXmlButton.Size = new Size(79, 23);
            this.saveToXmlButton.TabIndex = 1;
            this.saveToXmlButton.Text = "Save to XML";
            this.saveToXmlButton.UseVisualStyleBackColor = true;
            this.saveToXmlButton.Click += new EventHandler(this.saveToXmlButton_Click);
            //
            // saveToCsvButton
            //
            this.saveToCsvButton.Location = new Point(121, 3);
            this.saveToCsvButton.Name = "saveToCsvButton";
            this.saveToCsvButton.Size = new Size(78, 23);
            this.saveToCsvButton.TabIndex = 0;
            this.saveToCsvButton.Text = "Save to CSV";
            this.saveToCsvButton.UseVisualStyleBackColor = true;
            this.saveToCsvButton.Click += new EventHandler(this.saveToCsvButton_Click);
            //
            // openFileDialog
            //
            this.openFileDialog.Filter = "Autosave Files (*.autosave)|*.autosave";
            //
            // ExperimentLogView
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(841, 457);
            this.Controls.Add(this.horizontalSplitContainer);
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.Name = "ExperimentLogView";
            this.ShowInTaskbar = false;
            this.Text = "ExperimentLog View";
            this.horizontalSplitContainer.Panel1.ResumeLayout(false);
            this.horizontalSplitContainer.Panel2.ResumeLayout(false);
            this.horizontalSplitContainer.ResumeLayout(false);
            this.verticalSplitContainer.Panel1.ResumeLayout(false);
            this.verticalSplitContainer.Panel2.ResumeLayout(false);
            this.verticalSplitContainer.ResumeLayout(false);
            this.buttonPanel1.ResumeLayout(false);
            ((ISupportInitialize)this.dataGridView).EndInit();
            this.buttonPanel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion Designer

        #region Nested types

        /// <summary>
        /// Category and identifier of one table column.
        /// </summary>
        private class ColumnInfo : IEquatable<ColumnInfo>
        {
            /// <summary>
            /// Holds the tree's category name, the parent node's text.
            /// </summary>
            public string Category { get; private set; }

            /// <summary>
            /// Holds the tree's identifier name, the child node's text.
            /// </summary>
            public string Identifier { get; private set; }

            public ColumnInfo(string category, string identifier)
            {
                Category = category;
                Identifier = identifier;
            }

            /// <summary>
            /// The resulting text, such as "Stats : Speed", is shown in the list box and also
            /// serves as the grid column's Name, so it must stay unique per pair.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0} : {1}", Category, Identifier);
            }

            public bool Equals(ColumnInfo other)
            {
                // Two instances are equal when both strings match, which is what
                // columnList.Contains relies on. A null argument would throw.
                return Category == other.Category && Identifier == other.Identifier;
            }
        }

        #endregion Nested types
    }
}

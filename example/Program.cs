/*
 * Loads the two XML files named by the first two arguments through DiffDocBase, then builds a
 * window with the source and compare trees side by side over a read-only grid that spans both
 * columns. The trees are handed to DiffTree before BuildTreeDocs runs. Selecting a tagged node in
 * either tree then refills the grid through DiffGrid.
 */
using System;
using System.Windows.Forms;
using NorroNex.XmlDiffPatch.View;

namespace Example
{
    /// <summary>
    /// Shows the diff of two XML files: the source and compare trees side by side, and under them
    /// a grid with the name and attributes of the node chosen in either tree.
    /// Usage: Example.exe source.xml changed.xml
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // With fewer than two arguments, indexing args throws IndexOutOfRangeException before
            // any window opens.
            DiffDocBase.FilePath1 = args[0];
            DiffDocBase.FilePath2 = args[1];
            DiffDocBase.LoadFiles();

            Form form = new Form { Text = "XML diff: " + args[0] + " / " + args[1], Width = 900, Height = 640 };
            TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 2 };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 60));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 40));
            // HideSelection set to false keeps each tree's selection visible after focus moves to
            // the other tree.
            TreeView source = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
            TreeView compare = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
            DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true };
            foreach (string column in new[] { "Prefix", "Name", "Value", "Prefix", "Name", "Value" })
                grid.Columns.Add(column, column);
            layout.Controls.Add(source, 0, 0);
            layout.Controls.Add(compare, 1, 0);
            layout.Controls.Add(grid, 0, 1);
            layout.SetColumnSpan(grid, 2);
            form.Controls.Add(layout);

            DiffTree.SourceTree = source;
            DiffTree.CompareTree = compare;
            DiffTree.BuildTreeDocs(null);

            TreeViewEventHandler showNode = (sender, e) =>
            {
                if (e.Node.Tag != null)
                    DiffGrid.BuildGridRows(e.Node.Tag, grid);
            };
            // Both trees share one handler, so the grid shows the node from whichever tree was
            // selected last.
            source.AfterSelect += showNode;
            compare.AfterSelect += showNode;
            Application.Run(form);
        }
    }
}

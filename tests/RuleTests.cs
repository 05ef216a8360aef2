/*
 * xUnit tests that load a pair of XML texts through the Diff helper, then check that the trees,
 * the summary list, the grid rows and the RTF files written next to DiffDocBase.FilePath1 and
 * FilePath2 all show the same names and values. The tests share static DiffDocBase state, the
 * prefix option and lastAttribute, so each test resets what it changes.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using NorroNex.XmlDiffPatch.View;
using Xunit;

namespace DiffView.Tests
{
    public class RuleTests
    {
        [Fact]
        public void ChangedDeclarationShowsBothSidesInEveryView()
        {
            Diff.Load("<?xml version=\"1.0\"?><r a=\"1\"/>", "<?xml version=\"1.0\" standalone=\"yes\"?><r a=\"1\"/>");
            TreeView[] trees = Diff.Trees();
            Assert.Equal("<?xml version=\"1.0\"?>", trees[0].Nodes[0].Text);
            Assert.Equal("<?xml version=\"1.0\" standalone=\"yes\"?>", trees[1].Nodes[0].Text);
            // Only the right-hand node is checked for the light green change colour.
            Assert.Equal(Color.FromName("lightgreen"), trees[1].Nodes[0].BackColor);

            Diff.Summary();
            Assert.Equal(new[] { "<?xml version=\"1.0\" standalone=\"yes\"?>" }, Diff.Texts(DiffSummary.SummaryChangeList.Nodes));

            // The RTF files are read from the file paths plus ".rtf" after ProcessRTFDiff writes
            // them.
            string path1 = DiffDocBase.FilePath1 + ".rtf", path2 = DiffDocBase.FilePath2 + ".rtf";
            DiffRTF.ProcessRTFDiff(OutputType.RTFOnly);
            Assert.Contains(@"{\cf7 version=""1.0""}", File.ReadAllText(path1));
            Assert.Contains(@"{\cf7 version=""1.0"" standalone=""yes""}", File.ReadAllText(path2));
        }

        [Fact]
        public void PrefixedAndPlainNamesShowInEveryView()
        {
            Diff.Load("<r xmlns:p=\"urn:p\"><p:e id=\"1\" p:a=\"1\"/></r>", "<r xmlns:p=\"urn:p\"><p:e id=\"1\" p:a=\"2\"/></r>");
            string path1 = DiffDocBase.FilePath1 + ".rtf";
            DiffRTF.ProcessRTFDiff(OutputType.RTFOnly);
            // The left value 1 differs from the right value 2, so it sits in a \cf7 group.
            Assert.Contains(@" p:a}=""{\cf7 1}""", File.ReadAllText(path1));

            // With prefixes not ignored, too, plain names keep their place beside prefixed ones.
            Prefixes.Ignore = false;
            try
            {
                // The node at index 1 under r is p:e.
                TreeNode e = Diff.Trees()[0].Nodes[0].Nodes[1];
                Assert.Equal("p:e", e.Text);
                Assert.Equal("id=\"1\"", e.Nodes[0].Text);

                // Cells 1–2 and 4–5 hold the left and right name and value, so six columns are
                // needed.
                DataGridView grid = new DataGridView { ColumnCount = 6 };
                DiffGrid.BuildGridRows(e.Tag, grid);
                Assert.Equal(new object[] { "id", "1", "id", "1" }, new[] { 1, 2, 4, 5 }.Select(i => grid.Rows[1].Cells[i].Value));

                path1 = DiffDocBase.FilePath1 + ".rtf";
                DiffRTF.ProcessRTFDiff(OutputType.RTFOnly);
                Assert.Contains("<p:e id=\"1\" ", File.ReadAllText(path1));
            }
            finally
            {
                Prefixes.Ignore = true;
            }
        }

        /// <summary>Sets the prefix option as a program would, through a class of its own.</summary>
        class Prefixes : DiffDocBase
        {
            /// <summary>
            /// There is no getter because the tests only write the protected field.
            /// </summary>
            public static bool Ignore { set { _ignorePrefixes = value; } }
        }

        [Fact]
        public void SearchAttributesMatchesWholeWordValueAndCase()
        {
            Diff.Load("<?xml version=\"1.0\"?><r><e id=\"1\" name=\"Alpha\" alias=\"alpha\"/></r>", "<?xml version=\"1.0\"?><r><e id=\"1\" name=\"Alpha\" alias=\"alpha\"/></r>");
            object e = Diff.Query("1");
            // lastAttribute is static and the search resumes after it, so it must start as null.
            DiffDocBase.lastAttribute = null;
            Assert.True(DiffDocBase.SearchAttributes(e, "name", "alpha", true, true, false));
            // The same call fails once the match is used up and clears lastAttribute.
            Assert.False(DiffDocBase.SearchAttributes(e, "name", "alpha", true, true, false));
            Assert.Null(DiffDocBase.lastAttribute);
            Assert.False(DiffDocBase.SearchAttributes(e, "Name", "", false, true, true));
            Assert.False(DiffDocBase.SearchAttributes(e, "name", "beta", true, true, false));
            // No attribute is named exactly "a", yet this call still finds a match.
            Assert.True(DiffDocBase.SearchAttributes(e, "a", "alpha", true, false, true));
            // Cleared so that later searches start fresh.
            DiffDocBase.lastAttribute = null;
        }
    }
}

using System.IO;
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
            Assert.Equal(Color.FromName("lightgreen"), trees[1].Nodes[0].BackColor);

            Diff.Summary();
            Assert.Equal(new[] { "<?xml version=\"1.0\" standalone=\"yes\"?>" }, Diff.Texts(DiffSummary.SummaryChangeList.Nodes));

            string path1 = DiffDocBase.FilePath1 + ".rtf", path2 = DiffDocBase.FilePath2 + ".rtf";
            DiffRTF.ProcessRTFDiff(OutputType.RTFOnly);
            Assert.Contains(@"{\cf7 version=""1.0""}", File.ReadAllText(path1));
            Assert.Contains(@"{\cf7 version=""1.0"" standalone=""yes""}", File.ReadAllText(path2));
        }

        [Fact]
        public void SearchAttributesMatchesWholeWordValueAndCase()
        {
            Diff.Load("<?xml version=\"1.0\"?><r><e id=\"1\" name=\"Alpha\" alias=\"alpha\"/></r>", "<?xml version=\"1.0\"?><r><e id=\"1\" name=\"Alpha\" alias=\"alpha\"/></r>");
            object e = Diff.Query("1");
            DiffDocBase.lastAttribute = null;
            Assert.True(DiffDocBase.SearchAttributes(e, "name", "alpha", true, true, false));
            Assert.False(DiffDocBase.SearchAttributes(e, "name", "alpha", true, true, false));
            Assert.Null(DiffDocBase.lastAttribute);
            Assert.False(DiffDocBase.SearchAttributes(e, "Name", "", false, true, true));
            Assert.False(DiffDocBase.SearchAttributes(e, "name", "beta", true, true, false));
            Assert.True(DiffDocBase.SearchAttributes(e, "a", "alpha", true, false, true));
            DiffDocBase.lastAttribute = null;
        }
    }
}

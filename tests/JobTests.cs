/*
 * Exercises the diff viewer end to end: each test writes a source and a changed XML file to a
 * fresh temp folder, has DiffDocBase load them, and then checks the trees, grid, summary lists,
 * RTF files, path queries, searches, patching and saving built from that comparison. The viewer
 * keeps its state in static members (file paths, tree views, selection list, summary lists and
 * counters, last found attribute), so every test calls Diff.Load first, assigns the controls it
 * reads before building, and clears what it set; the assembly attribute runs tests one at a time
 * for the same reason. Tree node Tags hold the library's view objects, which tests pass back into
 * other calls.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Microsoft.XmlDiffPatch;
using NorroNex.XmlDiffPatch.View;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DiffView.Tests
{
    /// <summary>Writes two XML files, points the library at them and loads them.</summary>
    static class Diff
    {
        // Under lib, by position: 1 book b1 (lang and price text changed), 2 shelf renamed rack
        // (its label moved into book b2), 3 cd (loses old, gains new), 4 old removed,
        // 5 book b2, 6 dvd added.
        public const string Source = @"<?xml version=""1.0"" encoding=""utf-8""?>
<lib>
  <book id=""b1"" lang=""en""><title>Basics</title><price>10</price></book>
  <shelf name=""A""><label>Fiction</label><pos>3</pos></shelf>
  <cd id=""c1"" old=""x""/>
  <old n=""1"">gone</old>
  <book id=""b2""><title>Trees</title></book>
</lib>";
        public const string Changed = @"<?xml version=""1.0"" encoding=""utf-8""?>
<lib>
  <book id=""b1"" lang=""de""><title>Basics</title><price>12</price></book>
  <rack name=""A""><pos>3</pos></rack>
  <cd id=""c1"" new=""y""/>
  <book id=""b2""><title>Trees</title><label>Fiction</label></book>
  <dvd id=""d1""/>
</lib>";

        /// <summary>
        /// Each call uses a new GUID-named folder under the temp path, so files from another test
        /// or run are never reused; the defaults are the two documents above, and tests pass a
        /// smaller pair for narrow cases.
        /// </summary>
        public static void Load(string source = Source, string changed = Changed)
        {
            string dir = Path.Combine(Path.GetTempPath(), "diffview-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            DiffDocBase.FilePath1 = Path.Combine(dir, "source.xml");
            DiffDocBase.FilePath2 = Path.Combine(dir, "changed.xml");
            File.WriteAllText(DiffDocBase.FilePath1, source);
            File.WriteAllText(DiffDocBase.FilePath2, changed);
            DiffDocBase.LoadFiles();
        }

        /// <summary>
        /// BuildTreeDocs fills whichever trees DiffTree holds at the time, so both are assigned
        /// first; with no start node both documents are built from the top.
        /// </summary>
        public static TreeView[] Trees(object startNode = null)
        {
            TreeView[] trees = { new TreeView(), new TreeView() };
            DiffTree.SourceTree = trees[0];
            DiffTree.CompareTree = trees[1];
            DiffTree.BuildTreeDocs(startNode);
            return trees;
        }

        public static object Query(string path)
        {
            return ProcessXPath.XPathString(path).Nodes[0].Tag;
        }

        /// <summary>
        /// Every list the summary fills is replaced by an empty TreeView and the static counters
        /// are set to zero before StartSummary, so entries and counts come from this comparison
        /// alone.
        /// </summary>
        public static void Summary()
        {
            DiffSummary.SummaryAddList = new TreeView();
            DiffSummary.SummaryRemoveList = new TreeView();
            DiffSummary.SummaryChangeList = new TreeView();
            DiffSummary.SummaryMoveFromList = new TreeView();
            DiffSummary.SummaryMoveToList = new TreeView();
            DiffSummary.SummaryTree = new TreeView();
            DiffSummary.addcount = DiffSummary.removecount = DiffSummary.changecount = DiffSummary.movefromcount = DiffSummary.movetocount = 0;
            DiffSummary.StartSummary();
        }

        public static string[] Texts(TreeNodeCollection nodes)
        {
            return nodes.Cast<TreeNode>().Select(node => node.Text).ToArray();
        }
    }

    public class JobTests
    {
        [Fact]
        public void LoadComparesTheTwoFiles()
        {
            // book b1 pairs with book b1, and its lang attribute exists on both sides with en and
            // de, so it is a Change whose changed-side value is de.
            Diff.Load();
            object lang = Diff.Query("1/@lang");
            Assert.Equal("Change", DiffGrid.GetOperating(lang));
            Assert.Equal("de", DiffGrid.GetChangInfoValue(lang));

            // The mismatched end tag cannot be parsed, and the XmlException reaches the caller of
            // Load.
            Assert.Throws<XmlException>(() => Diff.Load(Diff.Source, "<lib><book></lib>"));
        }

        [Fact]
        public void TreesShowBothFilesInTheSameShape()
        {
            Diff.Load();
            DiffTree.SelectedNodes = null;
            TreeView[] trees = Diff.Trees();
            Assert.Equal(new[] { "<?xml version=\"1.0\" encoding=\"utf-8\"?>", "lib" }, Diff.Texts(trees[0].Nodes));
            TreeNode source = trees[0].Nodes[1], compare = trees[1].Nodes[1];
            Assert.Equal(trees[0].Nodes.Count, trees[1].Nodes.Count);
            // lib's children pair book b1, cd and book b2 by name, which leaves shelf against rack
            // and old against nothing between them, and dvd after; shelf and rack share name="A",
            // so they form one renamed row, giving six rows per side.
            Assert.Equal(6, source.Nodes.Count);
            Assert.Equal(6, compare.Nodes.Count);
            Assert.Equal(new[] { "shelf", "rack" }, new[] { source.Nodes[1].Text, compare.Nodes[1].Text });
            // A node of one side only still takes a row in the other tree, with empty text, so
            // both trees keep one shape; the removed row is red in the source tree, the added one
            // orange in the changed tree.
            Assert.Equal(new[] { "old", "" }, new[] { source.Nodes[3].Text, compare.Nodes[3].Text });
            Assert.Equal(Color.FromName("red"), source.Nodes[3].BackColor);
            Assert.Equal(new[] { "", "dvd" }, new[] { source.Nodes[5].Text, compare.Nodes[5].Text });
            Assert.Equal(Color.FromName("orange"), compare.Nodes[5].BackColor);
            // cd's leaves are its source attributes, then an empty leaf for new, which only the
            // changed file has.
            Assert.Equal(new[] { "id=\"c1\"", "old=\"x\"", "" }, Diff.Texts(source.Nodes[2].Nodes));

            // Only the listed node keeps its attribute leaves.
            DiffTree.SelectedNodes = new ArrayList { source.Nodes[2].Tag };
            trees = Diff.Trees();
            DiffTree.SelectedNodes = null;
            Assert.Equal(3, trees[1].Nodes[1].Nodes[2].Nodes.Count);
            Assert.Equal(new[] { "title", "price" }, Diff.Texts(trees[1].Nodes[1].Nodes[0].Nodes));

            // A changed comment has no name, so its leaf reads the same in both trees.
            Diff.Load("<r><!--a--></r>", "<r><!--b--></r>");
            trees = Diff.Trees();
            // Both comments have the same node type and name but different text, so they pair as
            // one changed node, marked lightgreen like any Change.
            TreeNode comment = trees[1].Nodes[0].Nodes[0];
            Assert.Equal(trees[0].Nodes[0].Nodes[0].Text, comment.Text);
            Assert.Equal(Color.FromName("lightgreen"), comment.BackColor);
        }

        [Fact]
        public void DrillDownRedrawsTheSubtreeUnderItsPath()
        {
            // Only e's x attribute differs, so every element of the chain pairs and the change
            // list's first entry is e.
            Diff.Load("<a><b><c><d><e x=\"1\"/></d></c></b></a>", "<a><b><c><d><e x=\"2\"/></d></c></b></a>");
            Diff.Summary();
            object e = DiffSummary.SummaryChangeList.Nodes[0].Tag;
            string path = DiffSummary.NodePath(e);
            Assert.Equal("a/b/c/d/e", path);

            // With Depth 2, NodePath builds only a and b, and b has no children.
            DiffTree.Depth = 2;
            TreeView source = new TreeView(), compare = new TreeView();
            DiffTree.SourceTree = source;
            DiffTree.CompareTree = compare;
            source.Nodes.Add(DiffTree.NodePath(path));
            compare.Nodes.Add(DiffTree.NodePath(path));
            Assert.Equal("a", source.Nodes[0].Text);
            Assert.Equal("b", source.Nodes[0].Nodes.Cast<TreeNode>().Single().Text);
            Assert.Empty(source.Nodes[0].Nodes[0].Nodes);

            // An earlier node beside the chain stays; the chain's end is replaced.
            source.Nodes[0].Nodes.Insert(0, new TreeNode("z"));
            compare.Nodes[0].Nodes.Insert(0, new TreeNode("z"));
            // The rebuilt b reaches down to e, so after z it sits at index 1.
            DiffTree.BuildTreeDocs(e);
            Assert.Equal(new[] { "z", "b" }, Diff.Texts(source.Nodes[0].Nodes));
            TreeNode b = source.Nodes[0].Nodes[1];
            // From b: c, d, e, then e's one attribute leaf, each tree showing its own side's
            // value.
            Assert.Equal("x=\"1\"", b.Nodes[0].Nodes[0].Nodes[0].Nodes[0].Text);
            Assert.Equal("x=\"2\"", compare.Nodes[0].Nodes[1].Nodes[0].Nodes[0].Nodes[0].Nodes[0].Text);
        }

        [Fact]
        public void SearchByOpIdFindsTheMovedPartner()
        {
            Diff.Load();
            Diff.Summary();
            // The removed label under shelf and the added label under book b2 have the same XML,
            // so they form the first and only move pair, with operation id 1.
            object from = DiffSummary.SummaryMoveFromList.Nodes[0].Tag;
            Assert.Equal("lib/shelf/label", DiffSummary.NodePath(from));
            object[] found = DiffTree.SearchByOpId(from).Cast<object>().ToArray();
            Assert.DoesNotContain(found, node => Prop(node, "DiffViewNode") == Prop(from, "DiffViewNode"));
            // The moved subtrees' text nodes share the id too, so the partner is picked by its
            // path rather than taken as the only result.
            object partner = found.Single(node => DiffSummary.NodePath(node) == "lib/book/label");
            Assert.Equal(XmlDiffViewOperation.MoveTo, Prop(partner, "_op"));
            Assert.NotEqual(0, Prop(from, "_opid"));
            Assert.Equal(Prop(from, "_opid"), Prop(partner, "_opid"));
        }

        [Fact]
        public void SetSelectNodeSelectsTheLeafInBothTrees()
        {
            Diff.Load();
            DiffTree.SelectedNodes = null;
            TreeView[] trees = Diff.Trees();
            // book b2 is row 4 in both trees; selecting its Tag selects that row in each.
            TreeNode book = trees[0].Nodes[1].Nodes[4];
            DiffTree.SetSelectNode(book.Tag, true);
            Assert.Same(book, trees[0].SelectedNode);
            Assert.Same(trees[1].Nodes[1].Nodes[4], trees[1].SelectedNode);

            // With no selection list, the node passed is the one selected.
            TreeNode cd = trees[0].Nodes[1].Nodes[2];
            DiffTree.SetSelectNode(cd.Tag, false);
            Assert.Same(cd, trees[0].SelectedNode);
            Assert.Same(trees[1].Nodes[1].Nodes[2], trees[1].SelectedNode);
        }

        [Fact]
        public void GridShowsNameAndAttributesOfBothSides()
        {
            Diff.Load();
            TreeView[] trees = Diff.Trees();
            DataGridView grid = new DataGridView { ColumnCount = 6 };
            DiffGrid.BuildGridRows(trees[0].Nodes[1].Nodes[0].Tag, grid);
            // Cells 1 and 2 hold the source side's name and value, cells 4 and 5 the changed
            // side's.
            Assert.Equal(new object[] { "book", "book" }, new[] { grid.Rows[0].Cells[1].Value, grid.Rows[0].Cells[4].Value });
            Assert.Equal(new object[] { "id", "b1", "id", "b1" }, new[] { 1, 2, 4, 5 }.Select(i => grid.Rows[1].Cells[i].Value));
            DataGridViewRow lang = grid.Rows[2];
            Assert.Equal(new object[] { "lang", "=\"en\"", "lang", "=\"de\"" }, new[] { 1, 2, 4, 5 }.Select(i => lang.Cells[i].Value));
            // Both value cells of lang turn lightgreen because the attribute is a Change.
            Assert.Equal(Color.FromName("lightgreen"), lang.Cells[2].Style.BackColor);
            Assert.Equal(Color.FromName("lightgreen"), lang.Cells[5].Style.BackColor);

            // Pane 1 reuses pane 0's rows also in a grid without the new-row placeholder.
            grid = new DataGridView { ColumnCount = 6, AllowUserToAddRows = false };
            DiffGrid.BuildGridRows(trees[0].Nodes[1].Nodes[0].Tag, grid);
            // book, id and lang make three rows, so the changed side wrote into them instead of
            // adding its own.
            Assert.Equal(3, grid.Rows.Count);
            Assert.Equal(new object[] { "lang", "=\"en\"", "lang", "=\"de\"" }, new[] { 1, 2, 4, 5 }.Select(i => grid.Rows[2].Cells[i].Value));
        }

        [Fact]
        public void OperatingAndChangedValueOfANode()
        {
            Diff.Load();
            // From lib: book b1, its second child price, then price's text, which reads 10 in the
            // source and 12 in the changed file.
            object price = Diff.Query("1/2/1");
            Assert.Equal("Change", DiffRTF.GetOperating(price));
            Assert.Equal("12", DiffRTF.GetChangInfoValue(price));
            // id is b1 on both sides, so it is a Match with no changed value.
            object id = Diff.Query("1/@id");
            Assert.Equal("Match", DiffRTF.GetOperating(id));
            Assert.Equal("No change", DiffRTF.GetChangInfoValue(id));
        }

        [Fact]
        public void SummaryListsAndCountsEachChange()
        {
            Diff.Load();
            Diff.Summary();
            // cd is in both lists for its added and removed attribute; the price text's path ends
            // in a slash.
            Assert.Equal(new[] { "lib/cd", "lib/dvd" }, Diff.Texts(DiffSummary.SummaryAddList.Nodes));
            Assert.Equal(new[] { "lib/cd", "lib/old" }, Diff.Texts(DiffSummary.SummaryRemoveList.Nodes));
            Assert.Equal(new[] { "lib/book", "lib/book/price/", "lib/shelf" }, Diff.Texts(DiffSummary.SummaryChangeList.Nodes));
            Assert.Equal(new[] { "lib/shelf/label" }, Diff.Texts(DiffSummary.SummaryMoveFromList.Nodes));
            // cd loses one attribute and gains another: one remove and one add; dvd and old count
            // once with their one attribute each.
            Assert.Equal(new double[] { 3, 3, 3, 1 }, new[] { DiffSummary.addcount, DiffSummary.removecount, DiffSummary.changecount, DiffSummary.movefromcount });
            Assert.Equal(7, DiffSummary.SummaryTree.Nodes.Count);
        }

        [Fact]
        public void SummaryEntryDetails()
        {
            Diff.Load();
            Diff.Summary();
            object book = DiffSummary.SummaryChangeList.Nodes[0].Tag, price = DiffSummary.SummaryChangeList.Nodes[1].Tag;
            object old = DiffSummary.SummaryRemoveList.Nodes[1].Tag;
            Assert.Equal("lib/old", DiffSummary.NodePath(old));
            // The bool picks the side: false reads the source attributes, true the changed ones,
            // joined as one predicate.
            Assert.Equal("[@id='b1' and @lang='en']", DiffSummary.ParseAllAttributes(book, false));
            Assert.Equal("[@id='b1' and @lang='de']", DiffSummary.ParseAllAttributes(book, true));
            Assert.Equal("gone", DiffSummary.getXmlNodeValue(old, false));
            Assert.Equal(new[] { "10", "12" }, new[] { DiffSummary.getXmlTextNodeValue(price, false), DiffSummary.getXmlTextNodeValue(price, true) });
            Assert.Equal(new[] { XmlNodeType.Element, XmlNodeType.Text }, new[] { DiffSummary.getXmlNodeType(old), DiffSummary.getXmlNodeType(price) });
        }

        [Fact]
        public void RtfFilesAreLineAligned()
        {
            Diff.Load();
            string path1 = DiffDocBase.FilePath1 + ".rtf", path2 = DiffDocBase.FilePath2 + ".rtf";
            // Each file's RTF is written next to it with .rtf appended; equal counts of \par
            // breaks give each line a partner line.
            DiffRTF.ProcessRTFDiff(OutputType.RTFOnly);
            string rtf1 = File.ReadAllText(path1), rtf2 = File.ReadAllText(path2);
            Assert.Equal(14, Regex.Matches(rtf1, @"\\par\b").Count);
            Assert.Equal(14, Regex.Matches(rtf2, @"\\par\b").Count);
            Assert.Contains("<book id=\"b1\" lang", rtf1);
            // Changed values and the renamed element's name sit in the colour group \cf7 on each
            // side.
            Assert.Contains(@"{\cf7 en}", rtf1);
            Assert.Contains(@"{\cf7 de}", rtf2);
            Assert.Contains(@"{\cf7 shelf }", rtf1);
            Assert.Contains(@"{\cf7 rack }", rtf2);
        }

        [Fact]
        public void PathQuerySelectsNodes()
        {
            Diff.Load();
            Assert.Equal(new[] { "book" }, Diff.Texts(ProcessXPath.XPathString("1").Nodes));
            Assert.Equal(new[] { "lang = en" }, Diff.Texts(ProcessXPath.XPathString("1/@lang").Nodes));
            // One step can take several positions; "/1|5/1/1" takes both books, then each one's
            // title and its text.
            Assert.Equal(new[] { "book", "dvd" }, Diff.Texts(ProcessXPath.XPathString("5|6").Nodes));
            Assert.Equal(new[] { "Basics", "Trees" }, Diff.Texts(ProcessXPath.XPathString("/1|5/1/1").Nodes));
            // lib has six rows, so position 7 selects nothing and the Results node comes back
            // empty.
            TreeNode none = ProcessXPath.XPathString("7");
            Assert.Equal("Results", none.Text);
            Assert.Empty(none.Nodes);

            Diff.Load("<r><e/></r>", "<r><e/><f/></r>");
            // * takes every child, including f, which only the changed file has.
            Assert.Equal(new[] { "e", "f" }, Diff.Texts(ProcessXPath.XPathString("*").Nodes));
        }

        [Fact]
        public void SearchAttributesStepsThroughMatches()
        {
            Diff.Load();
            object cd = Diff.Query("3");
            DiffDocBase.lastAttribute = null;
            // cd's attributes run id, old, then new; "d" occurs only in id and old, so calls step
            // to id, then old, then fail once with lastAttribute cleared, then start again at id.
            foreach (string expected in new[] { "id", "old", null, "id" })
            {
                Assert.Equal(expected != null, DiffDocBase.SearchAttributes(cd, "d", "", false, false, true));
                Assert.Equal(expected, DiffDocBase.lastAttribute == null ? null : ((XmlDiffViewAttribute)DiffDocBase.lastAttribute)._localName);
            }
            // lastAttribute is static, so it is cleared for later tests.
            DiffDocBase.lastAttribute = null;
        }

        [Fact]
        public void ViewIdShowsTheOperationId()
        {
            Diff.Load();
            string shown = null;
            // ViewID does not return until its box is closed, so the timer, started first, fires
            // inside the box's message loop, reads what it shows and closes it.
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().LastOrDefault();
                if (box == null)
                    return;
                timer.Stop();
                // The box draws its message itself; read it from the form's string fields.
                shown = string.Join("|", box.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                    .Where(field => field.FieldType == typeof(string)).Select(field => field.GetValue(box)));
                box.Close();
            };
            timer.Start();
            // 2/1 is the label under shelf, a MoveFrom node with operation id 1.
            DiffDocBase.ViewID(Diff.Query("2/1"));
            timer.Dispose();
            // Padding with | makes the check match a field that is exactly 1.
            Assert.Contains("|1|", "|" + shown + "|");
        }

        [Fact]
        public void PatchDropsARemovedNodeFromTheSource()
        {
            Diff.Load();
            TreeView[] trees = Diff.Trees();
            XmlDocument source = new XmlDocument(), compare = new XmlDocument();
            source.LoadXml(Diff.Source);
            compare.LoadXml(Diff.Changed);
            XmlNode old = source.SelectSingleNode("/lib/old"), dvd = compare.SelectSingleNode("/lib/dvd");
            object removed = trees[0].Nodes[1].Nodes[3].Tag, added = trees[1].Nodes[1].Nodes[5].Tag;
            object shelf = trees[0].Nodes[1].Nodes[1].Tag;

            // Patching with shelf, a renamed node, leaves old in place; the removed node's patch
            // takes it out and detaches the XmlNode held in old, while compare keeps dvd.
            XMLDiffPatchNode.PatchNode(source, compare, shelf, shelf, ref old, ref dvd);
            Assert.NotNull(source.SelectSingleNode("/lib/old"));
            XMLDiffPatchNode.PatchNode(source, compare, removed, added, ref old, ref dvd);
            Assert.Null(source.SelectSingleNode("/lib/old"));
            Assert.Null(old.ParentNode);
            Assert.NotNull(compare.SelectSingleNode("/lib/dvd"));
        }

        [Fact]
        public void SaveWritesTheWholeDocument()
        {
            Diff.Load();
            string path = DiffDocBase.FilePath1 + ".diff.xml";
            DiffDocBase.SaveXmlDiffViewDocument(path);
            XmlDocument saved = new XmlDocument();
            saved.Load(path);
            Assert.Equal("lib", saved.DocumentElement.Name);
            // The saved file is the whole merged view: old is still there, dvd is included and
            // shelf keeps its source name.
            Assert.Equal(new[] { "book", "shelf", "cd", "old", "book", "dvd" }, saved.DocumentElement.ChildNodes.Cast<XmlNode>().Select(n => n.Name));
        }

        /// <summary>
        /// Tags are the library's wrapper objects, so their members are read by reflection on
        /// public properties of those names.
        /// </summary>
        private static object Prop(object node, string name)
        {
            return node.GetType().GetProperty(name).GetValue(node);
        }
    }
}

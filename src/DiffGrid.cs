/*
 * Fills a two-pane DataGridView for one diff node: the node's name goes on the first row and each
 * attribute on a row of its own below it. Pane 0 shows the original side in cells 0 to 2 and pane
 * 1 the changed side in cells 3 to 5, as set by Columns. XmlDiffView.HtmlWriteToPane decides, per
 * operation and pane, whether anything is written, and Change nodes and attributes take the
 * helpers that compare them with _changeInfo. Colours come from DiffDocBase.BgColor and depend on
 * the shared _ignorePrefixes flag.
 */
using System.Drawing;
using System.Windows.Forms;
using Microsoft.XmlDiffPatch;
using ExportEvents;

namespace NorroNex.XmlDiffPatch.View
{
    public class DiffGrid : DiffDocBase
    {

        /// <summary>
        /// passNode must be a CommonDiffNode; the grid needs at least six columns, because pane 1
        /// writes to cell index 5.
        /// </summary>
        public static void BuildGridRows(object passNode, DataGridView theGrid)
        {
            CommonDiffNode newNode = (CommonDiffNode)passNode;
            XmlDiffViewOperation opForColor = newNode._op;

            // Every call clears the grid, so it only ever shows the node last passed in.
            theGrid.Rows.Clear();

            DataGridViewRow aRow = theGrid.Rows[theGrid.Rows.Add()];
            for (int i = 0; i < 2; i++) // We have to work in to columns for each row because of diffing.
            {

                // A pane where this operation is not shown gets neither the name nor the
                // attributes.
                if (XmlDiffView.HtmlWriteToPane[(int)newNode._op, i])
                {
                    switch (newNode._op)
                    {
                        case XmlDiffViewOperation.Change:
                            {
                                opForColor = XmlDiffViewOperation.Match; //We are only going to print old value -->[new value] then return to match
                                if (i == 0)
                                    DrawNodeChange(aRow.Cells, newNode, false, i);
                                else
                                    DrawNodeChange(aRow.Cells, newNode, true, i);
                                break;
                            }
                        default:
                            {
                                DrawNodeName(newNode, aRow.Cells, opForColor, i);
                                break;
                            }
                    } // switch

                    // Runs once per pane; pane 0 adds the attribute rows and pane 1 fills the same
                    // rows, so each attribute's original and changed sides line up.
                    DrawNodeAttributes(i, newNode._attributes, theGrid);
                }
                else
                {  // this part is to increment the row.
                    // This row added for a hidden pane sits right under the name row, and
                    // DrawNodeAttributes will reuse it for the first attribute.
                    theGrid.Rows.Add();
                }
            }//second for loop for writing out panes
        }//function

        #region Drawing Commands

        /// <summary>
        /// Row i gives pane i's prefix, local name and value cell indexes, e.g. Columns[1, 2] = 5
        /// is the changed value.
        /// </summary>
        private static int[,] Columns = { { 0, 1, 2 }, { 3, 4, 5 } };
        /// <summary>
        /// Panel 0 shows the declaration's own value and panel 1 its _changeInfo value; both are
        /// coloured by the declaration's operation and both are written to cells 1 and 2.
        /// </summary>
        private static void BuildDeclarationTag(DataGridViewCell[] cells, XmlDiffViewNode aNode, int panelNo)
        {
            XmlDiffViewXmlDeclaration newDecl = (XmlDiffViewXmlDeclaration)aNode;
            int colorIndex = (int)newDecl._op;
            if (panelNo == 0)
            {
                cells[1].Value = "xml";
                cells[2].Style.BackColor = Color.FromName(BgColor[colorIndex]);
                cells[2].Value = newDecl._value;
            }
            if (panelNo == 1)
            {
                cells[1].Value = "xml";
                cells[2].Style.BackColor = Color.FromName(BgColor[colorIndex]);
                cells[2].Value = newDecl._changeInfo._value;
            }
        }
        public static string GetOperating(object Obj)
        {
            XmlDiffViewNode theNode = (XmlDiffViewNode)Obj;
            return theNode._op.ToString();
        }
        /// <summary>
        /// Gives the changed value, or the text "No change" when the node has no _changeInfo.
        /// </summary>
        public static string GetChangInfoValue(object Obj)
        {
            XmlDiffViewNode theNode = (XmlDiffViewNode)Obj;
            if (theNode._changeInfo != null)
                return theNode._changeInfo._value;
            else
                return "No change";
        }

        /// <summary>
        /// True only for a MoveFrom or MoveTo node that is the top of its move, meaning it has no
        /// parent or its parent's operation differs; a moved child of a moved parent gives false.
        /// </summary>
        private static bool OutputNavigation(XmlDiffViewElement newNode)
        {
            if (newNode._parent == null || newNode._parent._op != newNode._op)
            {
                switch (newNode._op)
                {
                    case XmlDiffViewOperation.MoveFrom:
                        {
                            return true;
                        }
                    case XmlDiffViewOperation.MoveTo:
                        {
                            return true;
                        }
                    default:
                        {
                            return false;
                        }
                } //swith

            }
            return false;
        }


        /// <summary>
        /// toggle false draws the original side from the node and true the changed side from
        /// _changeInfo; only the changed parts get a background colour.
        /// </summary>
        private static void DrawNodeChange(DataGridViewCellCollection cells,
            CommonDiffNode newNode, bool toggle, int i)
        {


            XmlDiffViewOperation newColor = XmlDiffViewOperation.Ignore;
            string thePrefix = newNode._prefix;
            string theLocalName = newNode._localName;
            if (toggle)
            {
                thePrefix = newNode._changeInfo._prefix;
                // A text node has no name, so the row shows its parent's local name; that parent
                // must be an XmlDiffViewElement or the cast throws.
                if (newNode._nodeType == System.Xml.XmlNodeType.Text)// This is for dealing with diffgrams. Since no names are associated with text nodes  
                    theLocalName = ((XmlDiffViewElement)newNode._parent)._localName;
                else
                    theLocalName = newNode._changeInfo._localName;
            }
            else
            {
                if (newNode._nodeType == System.Xml.XmlNodeType.Text)// this is for dealing with diffgrams.
                    theLocalName = ((XmlDiffViewElement)newNode._parent)._localName; //get the value stored for the first time around.
            }




            // With prefixes ignored, a changed prefix keeps its normal colour and is not marked as
            // a change. Each pane shows its own prefix, where it has one.
            if (!string.IsNullOrEmpty(thePrefix))
            {
                // With prefixes ignored the result is Ignore, and the default case then sets no
                // colour; otherwise it is Match or Change depending on whether the original and
                // changed prefixes are equal. No value is written in this branch.
                newColor = _ignorePrefixes ? XmlDiffViewOperation.Ignore : (newNode._prefix == newNode._changeInfo._prefix ? XmlDiffViewOperation.Match : XmlDiffViewOperation.Change);
                switch (newColor)
                {
                    case XmlDiffViewOperation.Change:
                        {
                            cells[Columns[i, 0]].Style.BackColor = Color.FromName(BgColor[(int)newColor]);
                            cells[Columns[i, 0]].Value = (thePrefix + ":");
                            cells[Columns[i, 1]].Value = theLocalName;
                            break;
                        }
                    default:
                        {
                            cells[Columns[i, 0]].Value = (thePrefix + ":");
                            cells[Columns[i, 1]].Value = theLocalName;
                            break;
                        }
                }
            }
            else
            {
                // Both the original and the changed pane compare the node's own local name with
                // _changeInfo's, so a renamed element is marked in both panes.
                newColor = newNode._localName == newNode._changeInfo._localName ? XmlDiffViewOperation.Match : XmlDiffViewOperation.Change;
                // Only a Change result colours the cell, so an unchanged name keeps the grid's
                // default background.
                if (newColor == XmlDiffViewOperation.Change)
                    cells[Columns[i, 1]].Style.BackColor = Color.FromName(BgColor[(int)newColor]);

                cells[Columns[i, 1]].Value = theLocalName;

                // Text nodes also show their value: pane 0 shows the original text and pane 1 the
                // _changeInfo text, both uncoloured.
                if (newNode._nodeType == System.Xml.XmlNodeType.Text)
                {
                    if (toggle)
                        cells[Columns[i, 2]].Value = newNode._changeInfo._value;
                    else
                        cells[Columns[i, 2]].Value = newNode._value;
                }
            }

        }

        /// <summary>
        /// Every name cell that is written gets the opForColor colour.
        /// </summary>
        private static void DrawNodeName(CommonDiffNode newNode,
            DataGridViewCellCollection cells, XmlDiffViewOperation opForColor, int i)
        {
            int colorIndex = (int)opForColor;
            // A non-empty prefix is split into its own cell only when prefixes are not ignored;
            // otherwise the whole _name goes in the local name column, as it does for an
            // unprefixed node.
            if (newNode._prefix != string.Empty)
            {
                if (!_ignorePrefixes)
                {
                    cells[Columns[i, 0]].Style.BackColor = Color.FromName(BgColor[colorIndex]);
                    cells[Columns[i, 0]].Value = newNode._prefix + ":";
                    cells[Columns[i, 1]].Style.BackColor = Color.FromName(BgColor[colorIndex]);
                    cells[Columns[i, 1]].Value = newNode._localName;
                }
                else
                {
                    cells[Columns[i, 1]].Style.BackColor = Color.FromName(BgColor[colorIndex]);
                    cells[Columns[i, 1]].Value = newNode._name;
                }
            }
            else
            {
                cells[Columns[i, 1]].Style.BackColor = Color.FromName(BgColor[colorIndex]);
                cells[Columns[i, 1]].Value = newNode._name;
            }
        }

        /// <summary>
        /// The caller passes pane-specific localName, prefix and value, but the colours always
        /// compare attr with attr._changeInfo, so both panes get the same colours.
        /// </summary>
        private static void DrawNodeAttributeChange(DataGridViewCellCollection cells,
            XmlDiffViewAttribute attr, string localName, string prefix, string value,
            int i)
        {
            XmlDiffViewOperation newColor = XmlDiffViewOperation.Ignore;
            if (prefix != string.Empty)
            {
                // The prefix cell is coloured even when prefixes are ignored, using the Ignore
                // entry of BgColor.
                newColor = _ignorePrefixes ? XmlDiffViewOperation.Ignore : (attr._prefix == attr._changeInfo._prefix ? XmlDiffViewOperation.Match : XmlDiffViewOperation.Change);
                cells[Columns[i, 0]].Style.BackColor = Color.FromName(BgColor[(int)newColor]);
                cells[Columns[i, 0]].Value = prefix + ":";
            }
            newColor = attr._localName == attr._changeInfo._localName ? XmlDiffViewOperation.Match : XmlDiffViewOperation.Change;
            cells[Columns[i, 1]].Style.BackColor = Color.FromName(BgColor[(int)newColor]);
            cells[Columns[i, 1]].Value = localName;
            if (attr._value != attr._changeInfo._value)
            {
                // Value colour is fixed at the Change entry whatever the operation.
                cells[Columns[i, 2]].Style.BackColor = Color.FromName(BgColor[(int)XmlDiffViewOperation.Change]);
                cells[Columns[i, 2]].Value = "=\"" + value + "\"";
            }
            else
                cells[Columns[i, 2]].Value = "=\"" + value + "\"";
        }

        /// <summary>
        /// The value of a namespace declaration is quoted, while other attributes show their bare
        /// value.
        /// </summary>
        private static void DrawNodeAttribute(DataGridViewCellCollection cells, XmlDiffViewAttribute attr,
            XmlDiffViewOperation opForColor, int i)
        {
            int colorIndex = (int)opForColor;
            if (!_ignorePrefixes)
            {
                // A namespace declaration (prefix xmlns, or a bare xmlns) shows its full _name
                // with no prefix cell, and only its value cell is coloured.
                if (attr._prefix == "xmlns" || (attr._localName == "xmlns" && attr._prefix == string.Empty))
                {
                    cells[Columns[i, 1]].Value = attr._name;
                    cells[Columns[i, 2]].Style.BackColor = Color.FromName(BgColor[colorIndex]);
                    cells[Columns[i, 2]].Value = "=\"" + attr._value + "\"";
                }
                else
                {
                    // The prefix cell has text but no colour.
                    if (attr._prefix != string.Empty)
                        cells[Columns[i, 0]].Value = attr._prefix + ":";
                    cells[Columns[i, 1]].Style.BackColor = Color.FromName(BgColor[colorIndex]);
                    cells[Columns[i, 1]].Value = attr._localName;
                    cells[Columns[i, 2]].Style.BackColor = Color.FromName(BgColor[colorIndex]);
                    cells[Columns[i, 2]].Value = attr._value;
                }
            }
            else
            {
                cells[Columns[i, 1]].Style.BackColor = Color.FromName(BgColor[colorIndex]);
                cells[Columns[i, 1]].Value = attr._localName;
                cells[Columns[i, 2]].Style.BackColor = Color.FromName(BgColor[colorIndex]);
                cells[Columns[i, 2]].Value = attr._value;
            }

        }

        /// <summary>
        /// Walks the attribute sibling list for one pane; pane 0 adds rows as needed and pane 1
        /// writes into those same rows.
        /// </summary>
        private static void DrawNodeAttributes(int paneNo, XmlDiffViewAttribute _attributes, DataGridView theGrid)
        {

            if (_attributes != null)
            {
                XmlDiffViewAttribute theAttribute = _attributes;
                DataGridViewRow aRow = null;
                // cursor is one ahead of the row index: the first attribute gives cursor 2 and row
                // 1; a new row is added only where that row is not there yet or is the grid's
                // new-row placeholder.
                int cursor = 1;
                while (theAttribute != null)
                {
                    cursor = cursor + 1;
                    if (cursor > theGrid.Rows.Count || theGrid.Rows[cursor - 1].IsNewRow)
                        aRow = theGrid.Rows[theGrid.Rows.Add()];

                    else
                        aRow = theGrid.Rows[cursor - 1]; //We need to cut back by 1 becuase we added 1 to the cursor already.

                    // A Change attribute gets its own colouring; any other shown attribute is
                    // coloured by its operation.
                    if (XmlDiffView.HtmlWriteToPane[(int)theAttribute._op, paneNo])
                    {
                        if (theAttribute._op == XmlDiffViewOperation.Change)
                        {
                            if (paneNo == 0)
                                DrawNodeAttributeChange(aRow.Cells, theAttribute, theAttribute._localName, theAttribute._prefix, theAttribute._value, paneNo);
                            else
                                DrawNodeAttributeChange(aRow.Cells, theAttribute, theAttribute._changeInfo._localName, theAttribute._changeInfo._prefix, theAttribute._changeInfo._value, paneNo);
                        }
                        else
                            DrawNodeAttribute(aRow.Cells, theAttribute, theAttribute._op, paneNo);
                    }
                    else
                    {
                        // When pane 0 hides an attribute, its row stays blank and an extra row is
                        // added. For example, with only the name row, the first hidden attribute
                        // adds rows 1 and 2, and the next attribute then reuses row 2.
                        if (paneNo == 0)
                        {
                            theGrid.Rows.Add();
                        }
                    }
                    // The sibling is cast back to XmlDiffViewAttribute, so the attribute list must
                    // hold only attributes.
                    theAttribute = (XmlDiffViewAttribute)theAttribute._nextSibbling;

                }
            }
        }


        #endregion


    }
}

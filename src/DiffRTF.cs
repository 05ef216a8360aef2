/*
 * Turns the diff view tree held by DiffDocBase into two RTF documents, one per compared side, and
 * saves them as .rtf files next to FilePath1 and FilePath2. ProcessRTFDiff creates both documents
 * in the static fields rtf1 and rtf2, giving them matching font and colour tables.
 * BuildRTFDocsOnly then walks the tree, and RTFInterateNodes sends elements to BuildRTFDocs and
 * the XML declaration to BuildDeclarationTag. Each element line collects plain text in a running
 * run and puts coloured pieces in runs of their own. The Draw helpers return true when the caller
 * must open a new plain run, and the shorter line of each pair is padded with '#' characters.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Microsoft.XmlDiffPatch;
using ESCommon.Rtf;

namespace NorroNex.XmlDiffPatch.View
{
    public class DiffRTF : DiffDocBase
    {
        /// <summary>
        /// Every ProcessRTFDiff call creates both documents anew, and every builder method below
        /// appends to them. They must exist before BuildRTFDocsOnly runs.
        /// </summary>
        static RtfDocument rtf1;
        static RtfDocument rtf2;
        public static void ProcessRTFDiff(OutputType myType)
        {
            // Fresh documents on each call, so paragraphs from an earlier run are not carried
            // over.
            rtf1 = new RtfDocument();
            rtf2 = new RtfDocument();
            rtf1.FontTable.Add(new RtfFont("Constantia"));
            rtf1.FontTable.Add(new RtfFont("Calibri"));
            rtf1.DefaultFont = 2;
            // The colour numbers passed to RtfFormattedText below select entries of this table:
            // one plus the operation's numeric value, 7 for changed values and 8 for the '#'
            // padding.
            rtf1.ColorTable.AddRange(new RtfColor[]{
		        new RtfColor(System.Drawing.Color.Black),
		        new RtfColor(System.Drawing.Color.Black),
		        new RtfColor(System.Drawing.Color.Orange), 
                new RtfColor(System.Drawing.Color.Gold), 
                new RtfColor(System.Drawing.Color.Red), 
                new RtfColor(System.Drawing.Color.Blue), 
                new RtfColor(System.Drawing.Color.Green),
                new RtfColor(System.Drawing.Color.White)
	        });

            rtf2.FontTable.Add(new RtfFont("Constantia"));
            rtf2.FontTable.Add(new RtfFont("Calibri"));
            rtf2.DefaultFont = 2;

            // This has the same entries as rtf1's table. The builders pass one colour number for
            // both panes, so the two lists must stay in step or the same piece would get different
            // colours in the two files.
            rtf2.ColorTable.AddRange(new RtfColor[]{
		        new RtfColor(System.Drawing.Color.Black),
		        new RtfColor(System.Drawing.Color.Black),
		        new RtfColor(System.Drawing.Color.Orange), 
                new RtfColor(System.Drawing.Color.Gold), 
                new RtfColor(System.Drawing.Color.Red), 
                new RtfColor(System.Drawing.Color.Blue), 
                new RtfColor(System.Drawing.Color.Green),
                new RtfColor(System.Drawing.Color.White)
	        });
            
            BuildRTFDocsOnly();
            RtfWriter writer = new RtfWriter();
            // The path fields are changed in place. Afterwards they name the written files, and a
            // further call appends the extension once more.
            FilePath1 = FilePath1 + ".rtf";
            FilePath2 = FilePath2 + ".rtf";
            // StreamWriter creates or overwrites each file. Both writers are open together and are
            // disposed when the using block ends, even if a write throws.
            using (TextWriter twriter1 = new StreamWriter(FilePath1))
            using (TextWriter twriter2 = new StreamWriter(FilePath2))
            {
                // rtf1 is written to FilePath1 and rtf2 to FilePath2, so the first file holds pane
                // 0 and the second pane 1.
                writer.Write(twriter1, rtf1);
                writer.Write(twriter2, rtf2);
                twriter1.Close();
                twriter2.Close();
            }
        } // RTFDiifDisplay

        public static void BuildRTFDocsOnly()
        {
            // Only top-level nodes are iterated here; RTFInterateNodes recurses into each one's
            // children, which keeps document order.
            for (XmlDiffViewNode vNode = CurrentDocument.FirstChildNode; vNode != null; vNode = vNode._nextSibbling)
            {
                RTFInterateNodes(vNode);
            }
        } // BuildDocs

        /// <summary>
        /// Walks the view tree depth first, and each element emits one paragraph per pane before
        /// its children do. Only elements and the XML declaration emit a line; other nodes add
        /// none to either document, so both stay line-aligned.
        /// </summary>
        private static void RTFInterateNodes(XmlDiffViewNode aNode)
        {
            if (aNode._nodeType == XmlNodeType.Element)
            {
                BuildRTFDocs((XmlDiffViewElement)aNode);
            }
            else if (aNode._nodeType == XmlNodeType.XmlDeclaration)
                BuildDeclarationTag(aNode);

                // This loop sits outside the if/else, so children are visited for every node type,
                // not only for elements and the declaration.
                for (XmlDiffViewNode cNode = aNode.FirstChildNode; cNode != null; cNode = cNode._nextSibbling)
                {
                    RTFInterateNodes(cNode);
                }
            

        }

        private static void BuildRTFDocs(XmlDiffViewElement newNode)
        {
            XmlDiffViewOperation opForColor = newNode._op;
            RtfParagraph[] paragraph = new RtfParagraph[2];

            // counter is the pane, where 0 writes the first document and 1 the second.
            for (int counter = 0; counter < 2; counter++ )
            {
                // Each pane's line starts with an empty plain run (no formatting, colour 1)
                // already placed in the paragraph, and plain text is appended to that run in
                // place. Text appended straight to p1 lands after it, so a new plain run must be
                // appended and used after every coloured run. Otherwise later plain text renders
                // before the coloured piece: '<a', then a coloured 'x', then '>' added to the old
                // run shows '<a>x'.
                RtfParagraph p1 = new RtfParagraph();
                RtfFormattedText rfmtText = new RtfFormattedText((RtfCharacterFormatting)0, 1);
                p1.AppendText(rfmtText);
                // HtmlWriteToPane, indexed by operation and pane, decides whether this element
                // appears in this pane at all. When it does not, the line keeps only its empty run
                // and is filled with '#' below.
                if (XmlDiffView.HtmlWriteToPane[(int)newNode._op, counter])
                {
                    switch (newNode._op)
                    {
                        case XmlDiffViewOperation.Change:
                            opForColor = XmlDiffViewOperation.Match;
                            rfmtText.AppendText("<");
                            // Pane 0 shows the element's own name and pane 1 the name from
                            // _changeInfo. Both sides compare the same pair of names, so the same
                            // parts are coloured on each side.
                            if (counter == 0)
                            {
                                if (DrawRTFNameChange(ref rfmtText, p1, newNode, false))
                                {
                                    rfmtText = new RtfFormattedText((RtfCharacterFormatting)0, 1);
                                    p1.AppendText(rfmtText);
                                }
                            }
                                else
                                {
                                    if (DrawRTFNameChange(ref rfmtText, p1, newNode, true))
                                    {
                                        rfmtText = new RtfFormattedText((RtfCharacterFormatting)0, 1);
                                        p1.AppendText(rfmtText);
                                    }
                                }
                            break;
                        default:
                            // Here the opening '<' is passed to DrawRTFName, which puts it in the
                            // coloured run together with the name when the operation is coloured.
                            if (DrawRTFName(newNode, ref rfmtText, p1, opForColor, "<", string.Empty))
                            {
                                rfmtText = new RtfFormattedText((RtfCharacterFormatting)0, 1);
                                p1.AppendText(rfmtText);
                            }
                            break;
                    } // switch

                    DrawRTFAttributes(p1, ref rfmtText, counter, newNode._attributes);

                    // An element whose child list is non-null ends its line with '>', and one
                    // without a list ends with '/>'; no closing-tag line is written.
                    if (newNode._childNodes != null)
                        rfmtText.AppendText(">"); 
                    else
                        rfmtText.AppendText("/>");

                    
                   
                }
                paragraph[counter] = p1;
            } // for loop

            // Padding makes both lines the same length in characters. For example, if pane 0 shows
            // '<a/>' (4 characters) and pane 1 shows nothing because the element is not written
            // there, pane 1 gets '####' in colour 8.
            int length1 = ReadContents(paragraph[0].Contents);
            int length2 = ReadContents(paragraph[1].Contents);
            if (length1 > length2)
            {
                paragraph[1].AppendText(new RtfFormattedText(new String('#', (length1 - length2)), 8));
            }
            else if (length2 > length1)
            {
                paragraph[0].AppendText(new RtfFormattedText(new String('#', (length2 - length1)), 8));
            }
            rtf1.Contents.Add(paragraph[0]);
            rtf2.Contents.Add(paragraph[1]);
        } // Build Document

        /// <summary>
        /// Counts the characters of visible text in a paragraph. Items are matched by their exact
        /// runtime type name, so only RtfText and RtfFormattedText count. Any other item, including
        /// a subclass with another name, adds zero.
        /// </summary>
        private static int ReadContents(RtfParagraphContentsCollection Contents)
        {
            int length = 0;
            for (int counter = 0; counter < Contents.Count; counter++)
            {
                string typeName = Contents[counter].GetType().Name;
                switch (typeName)
                {
                    case "RtfText":
                        length += ((RtfText)Contents[counter]).Text.Length;
                        break;
                    case "RtfFormattedText":
                        length += ((RtfFormattedText)Contents[counter]).Text.Length;
                        break;
                }

            }
            return length;
        }

        private static void BuildDeclarationTag(XmlDiffViewNode aNode)
        {
            XmlDiffViewXmlDeclaration declNode = (XmlDiffViewXmlDeclaration)aNode;
            int colorIndex = 0;
            // For a changed declaration, pane 0 gets the node's own text and pane 1 the
            // _changeInfo text, both in colour 7. Each branch adds exactly one paragraph to each
            // document and no padding.
            if (declNode._op == XmlDiffViewOperation.Change)
            {
                RtfParagraph p1 = new RtfParagraph();
                p1.AppendText("<?xml ");
                colorIndex = 7;
                p1.AppendText(new RtfFormattedText(declNode._value, FontBold(declNode._op), colorIndex));
                p1.AppendText(new RtfFormattedText("?>"));
                rtf1.Contents.Add(p1);


                p1 = new RtfParagraph();
                p1.AppendText("<?xml ");
                p1.AppendText(new RtfFormattedText(declNode._changeInfo._value, FontBold(declNode._op), colorIndex));
                p1.AppendText(new RtfFormattedText("?>"));
                rtf2.Contents.Add(p1);
            }
            else
            {
                RtfParagraph p1 = new RtfParagraph();
                p1.AppendText("<?xml ");



                p1.AppendText(new RtfFormattedText(declNode._value, FontBold(declNode._op)));
                p1.AppendText(new RtfFormattedText("?>"));
                rtf1.Contents.Add(p1);
                // The same paragraph object is added to both documents, so an unchanged
                // declaration reads identically in the two files.
                rtf2.Contents.Add(p1);

            }

        }

        /// <summary>
        /// Returns the enum name of the node's operation. The cast throws InvalidCastException for
        /// a non-null object that is not an XmlDiffViewNode.
        /// </summary>
        public static string GetOperating(object Obj)
        {
            XmlDiffViewNode newNode = (XmlDiffViewNode)Obj;
            return newNode._op.ToString();
        }
        /// <summary>
        /// Returns the changed value, or the literal 'No change' when the node has no change info;
        /// the cast rule matches GetOperating.
        /// </summary>
        public static string GetChangInfoValue(object Obj)
        {
            XmlDiffViewNode newNode = (XmlDiffViewNode)Obj;
            return newNode._changeInfo != null ? newNode._changeInfo._value : "No change"; 
        }

        /// <summary>
        /// True only at the top of a moved subtree: the node is MoveFrom or MoveTo and has either
        /// no parent or a parent with a different operation. For example, a MoveTo element under a
        /// Match parent gives true, and its MoveTo children give false.
        /// </summary>
        private static bool OutputNavigation(ESCommon.Rtf.RtfFormattedParagraph p1, XmlDiffViewElement newNode)
        {
            if ((newNode._parent == null || newNode._parent._op != newNode._op) && 
                (newNode._op == XmlDiffViewOperation.MoveFrom || newNode._op == XmlDiffViewOperation.MoveTo))
                return true;
            else return false;
            
        }

        /// <summary>
        /// Returns no formatting flags for any operation, so every run drawn through it is unstyled
        /// and runs differ only by colour.
        /// </summary>
        private static RtfCharacterFormatting FontBold(XmlDiffViewOperation opForColor)
        {
            return 0;
        }

        /// <summary>
        /// With toggle false it draws the element's own prefix and name (pane 0); with toggle true
        /// it draws those from _changeInfo (pane 1). Plain output goes into rfmtText. It returns
        /// true when it appended a coloured run to p1, which tells the caller to start a new plain
        /// run.
        /// </summary>
        private static bool DrawRTFNameChange(ref RtfFormattedText rfmtText, RtfParagraph p1, XmlDiffViewElement newNode, bool toggle)
        {
            string theprefix = newNode._prefix;
            string thelocalName = newNode._localName;
            bool testval = false;
            XmlDiffViewOperation op = XmlDiffViewOperation.Ignore;
            int clrVal = 0;
            if (toggle)
            {
                theprefix = newNode._changeInfo._prefix;
                thelocalName = newNode._changeInfo._localName;
            }
            if (theprefix != string.Empty)
            {
                // With _ignorePrefixes set, the prefix is always written plain. Otherwise the
                // node's own prefix is compared with the one in _changeInfo. Pane 0 shows the
                // node's own prefix and pane 1 the changed one, each only where that pane has one.
                op = DiffDocBase._ignorePrefixes ? XmlDiffViewOperation.Ignore : (newNode._prefix == newNode._changeInfo._prefix) ? XmlDiffViewOperation.Match : XmlDiffViewOperation.Change;
                RtfFormattedText fmt;
                switch (op)
                {
                    case XmlDiffViewOperation.Change:
                        // The colour is the operation's numeric value plus one, the same rule
                        // DrawRTFName and the attribute helpers use.
                        clrVal = 1 + (int)op;
                        fmt = new RtfFormattedText(theprefix + ":", FontBold(op), clrVal);                        
                        p1.AppendText(fmt);
                        // The local name and trailing space join the coloured prefix run, so the
                        // whole name is coloured. When the prefixes are equal the name is written
                        // plain, even if the local names differ.
                        fmt.AppendText(thelocalName + " ");
                        testval = true;
                        break;
                    default:
                        rfmtText.AppendText(theprefix + ":" + thelocalName + " ");
                        break;
                }
            }
            else
            {
                // Without a prefix, only the local names are compared, in both panes the node's own
                // against the one in _changeInfo.
                op = (newNode._localName == newNode._changeInfo._localName) ? XmlDiffViewOperation.Match : XmlDiffViewOperation.Change;
                switch (op)
                {
                    case XmlDiffViewOperation.Change:
                        clrVal = 1 + (int)op;
                        p1.AppendText(new RtfFormattedText(thelocalName + " ", FontBold(op), clrVal));
                        testval = true;
                        break;
                    default:
                        rfmtText.AppendText(thelocalName + " ");
                        break;
                }
            }
            return testval;
        }



        /// <summary>
        /// Draws an element name for any operation other than Change. Match and Ignore go into the
        /// plain run; other operations get a coloured run and a true return. With a prefix and
        /// _ignorePrefixes set, tagStart and the prefix stay plain and the local name alone is
        /// coloured, even for Match.
        /// </summary>
        private static bool DrawRTFName(XmlDiffViewElement newNode, ref RtfFormattedText rfmtText, RtfParagraph p1, XmlDiffViewOperation opForColor, string tagStart, string tagEnd)
        {
            int colorIndex = 1 + (int)opForColor;
            bool testval = false;
            if (newNode._prefix != string.Empty && DiffDocBase._ignorePrefixes)
            {
                rfmtText.AppendText(tagStart + newNode._prefix + ":");
                p1.AppendText(new RtfFormattedText(newNode._localName + tagEnd, FontBold(opForColor), colorIndex));
                testval = true;
            }
            else
            {
                switch (opForColor)
                {
                    case XmlDiffViewOperation.Match:
                    case XmlDiffViewOperation.Ignore:
                        rfmtText.AppendText(tagStart + newNode._name + tagEnd);
                        break;
                    default:
                        p1.AppendText(new RtfFormattedText(tagStart + newNode._name + tagEnd, FontBold(opForColor), 1 + (int)opForColor));
                        testval = true;
                        break;
                }
            }
            return testval;
        }



        /// <summary>
        /// localName, prefix and value are the ones shown in this pane, but every comparison tests
        /// attr against attr._changeInfo, so both panes colour the same parts. Each coloured piece
        /// is followed at once by a fresh plain run. The return value is true only when the values
        /// differ.
        /// </summary>
        private static bool DrawRTFAttributeChange(RtfParagraph p1, ref RtfFormattedText rfmtText,
            XmlDiffViewAttribute attr, string localName, string prefix, string value)
        {
            bool testval = false;
            XmlDiffViewOperation attrop = XmlDiffViewOperation.Ignore;
            int colorIndex = 0;
            if (prefix != string.Empty)
            {
                attrop = DiffDocBase._ignorePrefixes ? XmlDiffViewOperation.Ignore : (attr._prefix == attr._changeInfo._prefix) ? XmlDiffViewOperation.Match : XmlDiffViewOperation.Change;
                switch (attrop)
                {
                    case XmlDiffViewOperation.Change:
                        colorIndex = 1 + (int)attrop;
                        p1.AppendText(new RtfFormattedText(prefix + ":", FontBold(attrop), colorIndex));
                        rfmtText = new RtfFormattedText((RtfCharacterFormatting)0, 1);
                        p1.AppendText(rfmtText);
                        break;
                    default:
                        // Only this plain branch puts a space before the prefix; the coloured
                        // prefix run has none.
                        rfmtText.AppendText(" " + prefix + ":");
                        break;
                }
            }

            // Local names are compared even after a prefix was drawn. A match goes into the plain
            // run, and a difference gets its own coloured run.
            attrop = (attr._localName == attr._changeInfo._localName) ? XmlDiffViewOperation.Match : XmlDiffViewOperation.Change;
            colorIndex = (int)attrop + 1;
            switch (attrop)
            {
                case XmlDiffViewOperation.Change:
                    p1.AppendText(new RtfFormattedText(localName, FontBold(attrop), colorIndex));
                    rfmtText = new RtfFormattedText((RtfCharacterFormatting)0, 1);
                    p1.AppendText(rfmtText);
                    break;
                case XmlDiffViewOperation.Match:
                    rfmtText.AppendText(localName);
                    break;
            }

            // A differing value is drawn as the =" and " literals around a value run in colour 7.
            // For example, values 1 and 2 show ="1" in pane 0 and ="2" in pane 1, with only the
            // digit coloured.
            if (attr._value != attr._changeInfo._value)
            {
                colorIndex = 7;
                p1.AppendText("=\"");
                p1.AppendText(new RtfFormattedText(value, FontBold(XmlDiffViewOperation.Change), colorIndex));
                p1.AppendText("\"");
                rfmtText = new RtfFormattedText((RtfCharacterFormatting)0, 1);
                p1.AppendText(rfmtText);
                testval = true;
            }
            else
                rfmtText.AppendText("=\"" + value + "\"");

            return testval;
        }


        /// <summary>
        /// Draws one attribute whose operation is not Change, coloured by one plus the operation's
        /// value. Match and Ignore stay in the plain run; anything else gets a coloured run and a
        /// true return.
        /// </summary>
        private static bool DrawRTFAttribute(RtfParagraph p1, ref RtfFormattedText rfmtText,
            XmlDiffViewAttribute attr, XmlDiffViewOperation opForColor)
        {
            int colorIndex;

            colorIndex = (int)opForColor + 1;
            bool testval = false;
            if (!DiffDocBase._ignorePrefixes)
            {

                // This covers namespace declarations, both prefixed (xmlns:p) and default (xmlns).
                // The name is written plain and only the value is coloured. Any other attribute
                // writes its prefix, if it has one, plain and the rest in the operation colour.
                if (attr._prefix == "xmlns" || (attr._localName == "xmlns" && attr._prefix == String.Empty))
                {
                    rfmtText.AppendText(attr._name);

                    switch (opForColor)
                    {
                        case XmlDiffViewOperation.Match:
                        case XmlDiffViewOperation.Ignore:
                            rfmtText.AppendText("=\"" + attr._value + "\"");
                            break;
                        default:
                            p1.AppendText(new RtfFormattedText("=\"" + attr._value + "\"", FontBold(opForColor), colorIndex));
                            testval = true;
                            break;
                    }


                }
                else
                {
                    if (attr._prefix != String.Empty)
                        rfmtText.AppendText(attr._prefix + ":");
                    switch (opForColor)
                    {
                        case XmlDiffViewOperation.Match:
                        case XmlDiffViewOperation.Ignore:
                            rfmtText.AppendText(attr._localName + "=\"" + attr._value + "\"");
                            break;
                        default:
                            p1.AppendText(new RtfFormattedText(attr._localName + "=\"" + attr._value + "\"",
                                FontBold(opForColor), colorIndex));
                            testval = true;
                            break;
                    }
                }
            }
            else
            {
                // With prefixes ignored only the local name is shown, namespace declarations
                // included: an attribute with _prefix xmlns and _localName p is written as p="…".
                switch (opForColor)
                {
                    case XmlDiffViewOperation.Match:
                    case XmlDiffViewOperation.Ignore:
                        rfmtText.AppendText(attr._localName + "=\"" + attr._value + "\"");
                        break;
                    default:
                        p1.AppendText(new RtfFormattedText(attr._localName + "=\"" + attr._value + "\"",
                            FontBold(opForColor), colorIndex));
                        testval = true;
                        break;
                }
            }
            return testval;
        }

        /// <summary>
        /// Walks one pane's attribute list through _nextSibbling, casting each sibling back to
        /// XmlDiffViewAttribute. A null list writes nothing.
        /// </summary>
        private static void DrawRTFAttributes(RtfParagraph p1, ref RtfFormattedText rfmtText, int paneNo, XmlDiffViewAttribute _attributes)
        {
            if (_attributes == null)
                return;
            string space = string.Empty;
            for (XmlDiffViewAttribute attr = _attributes; attr != null; )
            {
                // The same pane table used for elements decides visibility for each attribute, so
                // an attribute can appear in one pane only.
                if (XmlDiffView.HtmlWriteToPane[(int)attr._op, paneNo])
                {
                    // The first attribute is separated from the element name by one space in the
                    // running run. space is always empty, so later attributes rely on the trailing
                    // space appended at the end of the loop.
                    if (attr == _attributes)
                        rfmtText.AppendText(" ");
                    else
                        p1.AppendText(space);
                    // A changed attribute shows its own name, prefix and value in pane 0, and the
                    // _changeInfo ones in pane 1.
                    if (attr._op == XmlDiffViewOperation.Change)
                    {
                        if (paneNo == 0)
                        {
                            if (DrawRTFAttributeChange(p1, ref rfmtText, attr,
                                attr._localName, attr._prefix, attr._value))
                            {
                                // Open a fresh plain run after the coloured output so the text
                                // that follows keeps its order.
                                rfmtText = new RtfFormattedText((RtfCharacterFormatting)0, 1);
                                p1.AppendText(rfmtText);                                
                            }
                        }
                        else
                        {
                            if (DrawRTFAttributeChange(p1, ref rfmtText, attr,
                                attr._changeInfo._localName, attr._changeInfo._prefix, attr._changeInfo._value))
                            {
                                rfmtText = new RtfFormattedText((RtfCharacterFormatting)0, 1);
                                p1.AppendText(rfmtText);
                            }
                        }
                    }
                    else
                    {
                        if(DrawRTFAttribute(p1, ref rfmtText, attr, attr._op))
                        {
                            rfmtText = new RtfFormattedText((RtfCharacterFormatting)0, 1);
                            p1.AppendText(rfmtText);
                        }
                    }
                }
                else
                    rfmtText.AppendText(string.Empty);
                attr = (XmlDiffViewAttribute)attr._nextSibbling;
                // Every attribute, shown or hidden in this pane, ends with one space in the
                // current run.
                rfmtText.AppendText(" ");
            }


        }

    } // class

} // namespace

// Stand-in for the outside library Microsoft.XmlDiffPatch, which no registry serves: a small diff
// of two XML files into one merged view tree, and the panes each operation is shown in.
using System.Collections.Generic;
using System.Xml;

namespace Microsoft.XmlDiffPatch
{
    public class XmlDiffView
    {
        /// <summary>
        /// [operation, pane]: pane 0 is the source file, pane 1 the changed file.
        /// </summary>
        public static readonly bool[,] HtmlWriteToPane = {
            { true, true },   // Match
            { true, true },   // Ignore
            { false, true },  // Add
            { true, false },  // MoveFrom
            { true, false },  // Remove
            { false, true },  // MoveTo
            { true, true }    // Change
        };

        private readonly List<XmlDiffViewNode> removed = new List<XmlDiffViewNode>();
        private readonly List<XmlDiffViewNode> added = new List<XmlDiffViewNode>();

        /// <summary>
        /// Compares the source file with the changed file, both loaded without insignificant
        /// white space, and returns the merged view of the two.
        /// </summary>
        public static XmlDiffViewDocument Compare(string sourceFile, string changedFile)
        {
            XmlDocument source = new XmlDocument();
            source.Load(sourceFile);
            XmlDocument changed = new XmlDocument();
            changed.Load(changedFile);

            XmlDiffView diff = new XmlDiffView();
            XmlDiffViewDocument document = new XmlDiffViewDocument();
            document._childNodes = Link(document, diff.AlignChildren(source.ChildNodes, changed.ChildNodes));
            diff.MarkMoves();
            return document;
        }

        private static string Key(XmlNode node)
        {
            return node.NodeType + ":" + node.Name;
        }

        /// <summary>
        /// Pairs the children of two paired nodes in order by the longest common subsequence of
        /// node type and name, in which identical nodes weigh more; unpaired nodes between the same
        /// paired neighbours go to FlushGap.
        /// </summary>
        private List<XmlDiffViewNode> AlignChildren(XmlNodeList sourceNodes, XmlNodeList changedNodes)
        {
            int n = sourceNodes.Count, m = changedNodes.Count;
            int[,] best = new int[n + 1, m + 1];
            for (int i = n - 1; i >= 0; i--)
                for (int j = m - 1; j >= 0; j--)
                {
                    best[i, j] = System.Math.Max(best[i + 1, j], best[i, j + 1]);
                    int weight = Weight(sourceNodes[i], changedNodes[j]);
                    if (weight > 0 && best[i + 1, j + 1] + weight > best[i, j])
                        best[i, j] = best[i + 1, j + 1] + weight;
                }

            List<XmlDiffViewNode> view = new List<XmlDiffViewNode>();
            List<XmlNode> gapSource = new List<XmlNode>();
            List<XmlNode> gapChanged = new List<XmlNode>();
            for (int i = 0, j = 0; i < n || j < m; )
            {
                int weight = i < n && j < m ? Weight(sourceNodes[i], changedNodes[j]) : 0;
                if (weight > 0 && best[i, j] == best[i + 1, j + 1] + weight)
                {
                    FlushGap(view, gapSource, gapChanged);
                    view.Add(Pair(sourceNodes[i++], changedNodes[j++]));
                }
                else if (i < n && (j == m || best[i, j] == best[i + 1, j]))
                    gapSource.Add(sourceNodes[i++]);
                else
                    gapChanged.Add(changedNodes[j++]);
            }
            FlushGap(view, gapSource, gapChanged);
            return view;
        }

        private static int Weight(XmlNode source, XmlNode changed)
        {
            if (Key(source) != Key(changed))
                return 0;
            return source.OuterXml == changed.OuterXml ? 2 : 1;
        }

        /// <summary>
        /// A source element and a changed element of the gap with the same attributes are one
        /// renamed element; every other source node is removed and every other changed node added.
        /// </summary>
        private void FlushGap(List<XmlDiffViewNode> view, List<XmlNode> gapSource, List<XmlNode> gapChanged)
        {
            foreach (XmlNode source in gapSource)
            {
                XmlNode renamed = gapChanged.Find(changed => SameAttributes(source, changed));
                if (renamed != null)
                {
                    gapChanged.Remove(renamed);
                    XmlDiffViewNode node = Pair(source, renamed);
                    node._op = XmlDiffViewOperation.Change;
                    node._changeInfo = new XmlDiffViewNode.ChangeInfo { _localName = renamed.LocalName, _prefix = renamed.Prefix, _ns = renamed.NamespaceURI };
                    view.Add(node);
                }
                else
                {
                    removed.Add(Whole(source, XmlDiffViewOperation.Remove));
                    view.Add(removed[removed.Count - 1]);
                }
            }
            foreach (XmlNode changed in gapChanged)
            {
                added.Add(Whole(changed, XmlDiffViewOperation.Add));
                view.Add(added[added.Count - 1]);
            }
            gapSource.Clear();
            gapChanged.Clear();
        }

        private static bool SameAttributes(XmlNode source, XmlNode changed)
        {
            if (source.NodeType != XmlNodeType.Element || changed.NodeType != XmlNodeType.Element
                || source.Attributes.Count != changed.Attributes.Count)
                return false;
            foreach (XmlAttribute attr in source.Attributes)
            {
                XmlAttribute other = changed.Attributes[attr.Name];
                if (other == null || other.Value != attr.Value)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Two paired nodes: elements get their attributes paired by name and their children
        /// aligned; any other node whose value differs is a Change.
        /// </summary>
        private XmlDiffViewNode Pair(XmlNode source, XmlNode changed)
        {
            XmlDiffViewNode node = Make(source);
            XmlDiffViewElement element = node as XmlDiffViewElement;
            if (element == null)
            {
                if (source.Value != changed.Value)
                {
                    node._op = XmlDiffViewOperation.Change;
                    node._changeInfo = new XmlDiffViewNode.ChangeInfo { _value = changed.Value };
                }
                return node;
            }

            List<XmlDiffViewNode> attributes = new List<XmlDiffViewNode>();
            foreach (XmlAttribute attr in source.Attributes)
            {
                XmlAttribute other = changed.Attributes[attr.Name];
                XmlDiffViewNode viewAttr = MakeAttribute(attr, other == null ? XmlDiffViewOperation.Remove : XmlDiffViewOperation.Match);
                if (other != null && other.Value != attr.Value)
                {
                    viewAttr._op = XmlDiffViewOperation.Change;
                    viewAttr._changeInfo = new XmlDiffViewNode.ChangeInfo { _localName = other.LocalName, _prefix = other.Prefix, _ns = other.NamespaceURI, _value = other.Value };
                }
                attributes.Add(viewAttr);
            }
            foreach (XmlAttribute attr in changed.Attributes)
                if (source.Attributes[attr.Name] == null)
                    attributes.Add(MakeAttribute(attr, XmlDiffViewOperation.Add));
            element._attributes = (XmlDiffViewAttribute)Link(element, attributes);
            element._childNodes = Link(element, AlignChildren(source.ChildNodes, changed.ChildNodes));
            return node;
        }

        /// <summary>A node of one side only, with its whole subtree under one operation.</summary>
        private static XmlDiffViewNode Whole(XmlNode source, XmlDiffViewOperation op)
        {
            XmlDiffViewNode node = Make(source);
            node._op = op;
            XmlDiffViewElement element = node as XmlDiffViewElement;
            if (element != null)
            {
                List<XmlDiffViewNode> attributes = new List<XmlDiffViewNode>();
                foreach (XmlAttribute attr in source.Attributes)
                    attributes.Add(MakeAttribute(attr, op));
                element._attributes = (XmlDiffViewAttribute)Link(element, attributes);
                List<XmlDiffViewNode> children = new List<XmlDiffViewNode>();
                foreach (XmlNode child in source.ChildNodes)
                    children.Add(Whole(child, op));
                element._childNodes = Link(element, children);
            }
            return node;
        }

        private static XmlDiffViewNode Make(XmlNode source)
        {
            switch (source.NodeType)
            {
                case XmlNodeType.Element:
                    return new XmlDiffViewElement(source.LocalName, source.Prefix, source.NamespaceURI);
                case XmlNodeType.XmlDeclaration:
                    return new XmlDiffViewXmlDeclaration(source.Value);
                case XmlNodeType.ProcessingInstruction:
                    return new XmlDiffViewPI(source.Name, source.Value);
                case XmlNodeType.DocumentType:
                    XmlDocumentType docType = (XmlDocumentType)source;
                    return new XmlDiffViewDocumentType(docType.Name, docType.PublicId, docType.SystemId, docType.InternalSubset);
                default:
                    return new XmlDiffViewCharData(source.Value, source.NodeType);
            }
        }

        private static XmlDiffViewNode MakeAttribute(XmlAttribute attr, XmlDiffViewOperation op)
        {
            XmlDiffViewAttribute node = new XmlDiffViewAttribute(attr.LocalName, attr.Prefix, attr.NamespaceURI, attr.Value);
            node._op = op;
            return node;
        }

        /// <summary>Links the nodes as siblings under parent and returns the first, or null.</summary>
        private static XmlDiffViewNode Link(XmlDiffViewNode parent, List<XmlDiffViewNode> nodes)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                nodes[i]._parent = parent;
                nodes[i]._nextSibbling = i + 1 < nodes.Count ? nodes[i + 1] : null;
            }
            return nodes.Count > 0 ? nodes[0] : null;
        }

        /// <summary>
        /// A removed subtree whose XML equals an added one's is a move: both subtrees become
        /// MoveFrom and MoveTo under one shared operation id.
        /// </summary>
        private void MarkMoves()
        {
            int opid = 0;
            foreach (XmlDiffViewNode from in removed)
            {
                string xml = from.OuterXml;
                XmlDiffViewNode to = added.Find(node => node.OuterXml == xml);
                if (to == null)
                    continue;
                added.Remove(to);
                opid++;
                Mark(from, XmlDiffViewOperation.MoveFrom, opid);
                Mark(to, XmlDiffViewOperation.MoveTo, opid);
            }
        }

        private static void Mark(XmlDiffViewNode node, XmlDiffViewOperation op, int opid)
        {
            node._op = op;
            node._opid = opid;
            XmlDiffViewElement element = node as XmlDiffViewElement;
            if (element == null)
                return;
            for (XmlDiffViewNode attr = element._attributes; attr != null; attr = attr._nextSibbling)
                Mark(attr, op, opid);
            for (XmlDiffViewNode child = element._childNodes; child != null; child = child._nextSibbling)
                Mark(child, op, opid);
        }
    }
}
